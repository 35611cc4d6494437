/*
 * Notification payload kinds, Any, Json and Binary, as zero to two; the callback delegate receives
 * one.
 */
namespace Evmetix.Live.PenAccess.Common
{
    public enum PenNotificationType
    {
        Any,
        Json,
        Binary
    }
}
