namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// Pas Pen Connection Type
    /// </summary>
    public enum ConnectionType
    {
        Usb,
        Bluetooth
    }
}
