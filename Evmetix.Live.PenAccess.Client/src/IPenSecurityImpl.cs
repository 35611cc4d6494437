using System;
using System.Runtime.InteropServices;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    internal class IPenSecurityImpl : IPenSecurity
    {
        private IPenIdentity _identity;
        private readonly object _eventLock = new object();
        private bool? _lastLockedStatus;
        private bool _raiseLockedEvent;
        private PenManager _penManager;

        public IPenSecurityImpl(IPenIdentity identity)
        {
            _identity = identity;
            _raiseLockedEvent = false;
        }

        ~IPenSecurityImpl()
        {
            if (_raiseLockedEvent)
            { 
                UnsubscribeFromLockedEvent();
            }
        }

        // PenSecurity Interface methods: IsLocked, IsPasswordSet, Unlock, GetPasswordHint, SetPassword, RemovePassword

        /// <summary>
        /// Check with the pen whether it is locked or not. 
        /// </summary>
        /// <returns>Returns True if the pen is locked</returns>
        /// <exception cref="PenException">Thrown when PEN library returns failure</exception>
        public bool IsLocked()
        {
            bool isLocked;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenProtectionIsLocked(_identity.GetNativeHandle(), out isLocked));
            _lastLockedStatus = isLocked;
            return isLocked;
        }

        /// <summary>
        /// Get information about whether pen has password set.
        /// </summary>
        /// <returns>Returns True if password is set</returns>
        /// <exception cref="PenException">Thrown when PEN library returns failure</exception>
        public bool IsPasswordSet()
        {
            bool isSet;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenProtectionIsEnabled(_identity.GetNativeHandle(), out isSet));
            return isSet;
        }

        /// <summary>
        /// Unlock the pen with the given password.
        /// </summary>
        /// <param name="password">string containing password</param>
        /// <exception cref="PenException">Thrown when PEN library returns failure</exception>
        public void Unlock(string password)
        {
            IntPtr tempPtr = IntPtr.Zero;
            try
            {
                tempPtr = Util.StringToUtf8Native(password);
                PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenProtectionUnlock(_identity.GetNativeHandle(), tempPtr));
            }
            finally
            {
                if (tempPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(tempPtr);
                }
            }
        }

        /// <summary>
        /// Fetch password hint from pen.
        /// </summary>
        /// <returns>returns string with password hint</returns>
        /// <exception cref="PenException">Thrown when PEN library returns failure</exception>
        public string GetPasswordHint()
        {
            IntPtr tempPtr;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenProtectionGetPasswordHint(_identity.GetNativeHandle(), out tempPtr));
            return Util.ExtractString(tempPtr);
        }

        /// <summary>
        /// Set pen password. 
        /// If there is no password set on the pen from before then old password is ignored.
        /// </summary>
        /// <param name="oldPassword">String containing old password. May not be null</param>
        /// <param name="newPassword">String containing new password. May not be null</param>
        /// <param name="newPasswordHint">String containing new password hint. May not be null</param>
        /// <exception cref="PenException">Thrown when PEN library returns failure</exception>
        public void SetPassword(string oldPassword, string newPassword, string newPasswordHint)
        {
            if (oldPassword == null || newPassword == null || newPasswordHint == null)
            {
                throw new PenException(PEN_ERROR.PAF_INVALIDPARAMETER);
            }

            IntPtr newPasswordPtr = IntPtr.Zero;
            IntPtr oldPasswordPtr = IntPtr.Zero;
            IntPtr hintPtr = IntPtr.Zero;
            try
            {
                newPasswordPtr = Util.StringToUtf8Native(newPassword);
                hintPtr = Util.StringToUtf8Native(newPasswordHint);
                if (IsPasswordSet() == false)
                {
                    PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenProtectionSetPassword(_identity.GetNativeHandle(), newPasswordPtr, hintPtr));
                    return;
                }

                oldPasswordPtr = Util.StringToUtf8Native(oldPassword);
                PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenProtectionChangePassword(_identity.GetNativeHandle(), oldPasswordPtr, newPasswordPtr, hintPtr));
            }
            finally
            {
                if (newPasswordPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(newPasswordPtr);
                }

                if (oldPasswordPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(oldPasswordPtr);
                }

                if (hintPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(hintPtr);
                }
            }
        }

        /// <summary>
        /// Remove pen password.
        /// </summary>
        /// <param name="password">String containing password</param>
        /// <exception cref="PenException">Thrown when PEN library returns failure</exception>
        public void RemovePassword(string password)
        {
            IntPtr tempPtr = IntPtr.Zero;
            try
            {
                tempPtr = Util.StringToUtf8Native(password);
                PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenProtectionClearPassword(_identity.GetNativeHandle(), tempPtr));
            }
            finally
            {
                if (tempPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(tempPtr);
                }
            }
        }

        #region Unlocked-related event functions
        event PenUnlockedDelegate _unlokedEvent;

        /// <summary>
        /// A pen emits an Unlocked event when it is being unlocked.
        /// Only works if there is a pen protection enabled for the pen.
        /// </summary>
        public event PenUnlockedDelegate Unlocked
        {
            add
            {
                if (!_lastLockedStatus.HasValue)
                {
                    try
                    {
                        if (!IsLocked())
                        {
                            // If the pen is not locked, the unlocked event makes no sense so we don't add it.
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        PAFLogger.Error("Failed to check lock status.", ex);
                    }
                }

                if (_lastLockedStatus.HasValue && _lastLockedStatus == false)
                {
                    // If the pen is unlocked already, the unlock event makes no sense so we don't add it.
                    return;
                }

                lock (_eventLock)
                {
                    bool mustSubscribe = true;
                    if (_unlokedEvent != null && _unlokedEvent.GetInvocationList().Length > 0)
                    {
                        mustSubscribe = false;
                    }
                    _unlokedEvent += value;
                    if (mustSubscribe)
                    {
                        SubscribeForLockedEvent();
                    }
                }
            }

            remove
            {
                lock (_eventLock)
                {
                    _unlokedEvent -= value;
                    var mustUnsubscribe = true;
                    if (_unlokedEvent != null && _unlokedEvent.GetInvocationList().Length > 0)
                    {
                        mustUnsubscribe = false;
                    }
                    if (mustUnsubscribe)
                    {
                        UnsubscribeFromLockedEvent();
                    }
                }
            }
        }

        private void SubscribeForLockedEvent()
        {
            _raiseLockedEvent = true;
            _penManager = new PenManager();
            _penManager.PenUpdated += penManager_PenUpdated;
        }

        private void penManager_PenUpdated(IPen pen)
        {
            try
            {
                if (_penManager == null)
                {
                    return;
                }

                IPen penBackedWithIdentity = _penManager.GetPen(_identity);
                if (pen.GetId() == penBackedWithIdentity.GetId()) 
                {
                    if (!IsLocked())
                    {
                        UnsubscribeFromLockedEvent();
                        PenUnlockedDelegate threadSafeUnlocked = _unlokedEvent; 

                        if (threadSafeUnlocked != null)
                        {
                            PAFLogger.Info("[Unlock] penManager_PenUpdated is calling client event handler");
                            EventSynchronizer.SendOtherEvent(() => threadSafeUnlocked(pen));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PAFLogger.Error("Failed to check locked status.", ex);
            }
        }

        private void UnsubscribeFromLockedEvent()
        {
            _raiseLockedEvent = false;
            if (_penManager != null)
            {
                try
                {
                    _penManager.PenUpdated -= penManager_PenUpdated;
                    _penManager.Dispose();
                }
                catch(Exception ex)
                {
                    PAFLogger.Error("Failed to stop unlock event listening.", ex);
                }
            }
        }
        #endregion Unlocked-related event functions
    }
}
