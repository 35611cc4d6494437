namespace Evmetix.Live.PenDriver
{
    /// <summary>
    /// Event handler for Bluetooth events.
    /// </summary>
    public delegate void BluetoothEventHandler();
}
