namespace Evmetix.Live.Common
{
    // don't change order
    /// <summary>
    /// Represents the type of connection interface to the pen
    /// </summary>
    public enum ConnectionType
    {
        USBPEN = 0,
        BLUETOOTHPEN
    }
}
