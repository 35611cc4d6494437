/*
 * Sets which notification types the pen posts and whether posting is enabled, as two separate
 * native calls on the shared identity handle. Each status is checked by
 * PenException.RaiseIfNotSucceeded.
 */
namespace Evmetix.Live.PenAccess.Client
{
	using Evmetix.Live.PenAccess.Common;

	class IPenNotificationsImpl : IPenNotifications
	{
		private IPenIdentity _identity;

		public IPenNotificationsImpl(IPenIdentity identity)
		{
			_identity = identity;
		}

		public void SetNotificationsFilter(PenNotificationType type)
		{
			PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenNotificationsPostingSetFilter(_identity.GetNativeHandle(), type));
		}

		public void SetNotificationsEnabled(bool enabled)
		{
			PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenNotificationsPostingSetEnabled(_identity.GetNativeHandle(), enabled));
		}
	}
}
