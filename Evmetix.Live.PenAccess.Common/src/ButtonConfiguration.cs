/*
 * Lists four button configuration values, numbered zero to three in declared order.
 */
namespace Evmetix.Live.PenAccess.Common
{
    public enum ButtonConfiguration
    {
        Barrel,
        Erase,
        Notify,
        FEATURE_ON_NOT_PRESSED_DOWN
    }
}
