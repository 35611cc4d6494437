namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// PAF PenNotifyCallback type
    /// </summary>
    public enum NotifyType
    {
        Sync,
        PenNotification,
        UnsupportedPenConnected,
        SendData
    }
}
