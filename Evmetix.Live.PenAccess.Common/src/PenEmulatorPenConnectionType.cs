/*
 * Emulated pen connection kinds: Usb is zero, Bluetooth is one.
 */
namespace Evmetix.Live.PenAccess.Common
{
    public enum PenEmulatorPenConnectionType
    {
        Usb,
        Bluetooth
    }
}
