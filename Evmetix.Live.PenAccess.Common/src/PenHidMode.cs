/*
 * Two HID modes: Standard is zero, Vendor is one.
 */
namespace Evmetix.Live.PenAccess.Common
{
    public enum PenHidMode
    {
        Standard,
        Vendor
    }
}
