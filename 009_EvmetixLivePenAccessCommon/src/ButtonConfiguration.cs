namespace Evmetix.Live.PenAccess.Common
{
    public enum ButtonConfiguration
    {
        Barrel,
        Erase,
        Notify
    }
}
