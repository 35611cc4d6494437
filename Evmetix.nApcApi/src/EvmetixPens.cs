/*
 * Starts the native SDK with two managed callbacks and turns each native attach or detach
 * notification into a Discovery raised through PenConnected or PenDisconnected. Initialize must
 * succeed before the SDK delivers callbacks. It sets initializeSucceded, which lets Exit, Dispose
 * and the finalizer call apcExit only after a successful start. Every native status goes through
 * APCException.RaiseIfNotSucceeded, so failures surface as exceptions.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evmetix.GenericPenInterfaces;

namespace Evmetix.nApcApi
{
    public class EvmetixPens : IPenSDK, IDisposable
    {
        private bool initializeSucceded;
        /// <summary>
        /// The callback delegates are kept in fields so they stay reachable while native code holds
        /// their function pointers; a collected delegate would leave the SDK calling a dead
        /// pointer.
        /// </summary>
        private ApcApiInternalCAPI.ApcAttachFunction ptrAttach;
        private ApcApiInternalCAPI.ApcDetachFunction ptrDetach;

        public EvmetixPens()
        {
            ptrAttach = AttachFunction;
            ptrDetach = DetachFunction;
        }

        ~EvmetixPens()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            try
            {
                Exit();
            }
            catch (Exception)
            {
                // Do not rethrow exceptions from a Dispose here. 
            }
        }

        public void Initialize()
        {
            APCException.RaiseIfNotSucceeded(
                ApcApiInternalCAPI.apcInitialize(ptrAttach, ptrDetach, IntPtr.Zero));

            // Set only after a success status; a failed apcInitialize throws first and leaves the
            // flag false.
            initializeSucceded = true;
        }

        public void EnumeratePens()
        {
            APCException.RaiseIfNotSucceeded(
                ApcApiInternalCAPI.apcEnumeratePens());
        }

        public string GetVersion()
        {
            IntPtr versionPtr = IntPtr.Zero;

            APCException.RaiseIfNotSucceeded(
                ApcApiInternalCAPI.apcGetApiVersion(ref versionPtr));

            // The native string is copied into a managed string before apcFreeString releases it,
            // because the pointer cannot be read after the free.
            string versionString = Marshal.PtrToStringAnsi(versionPtr);

            ApcApiInternalCAPI.apcFreeString(ref versionPtr);

            return versionString;
        }

        public string GetName()
        {
            return "APC SDK";
        }

        public void Exit()
        {
            if (initializeSucceded)
            {
                APCException.RaiseIfNotSucceeded(
                    ApcApiInternalCAPI.apcExit());
            }
        }

        private void AttachFunction(IntPtr discovery, IntPtr param)
        {
            // Each notification gets its own Discovery, which owns the native handle and frees it
            // on Dispose or finalization, so the subscribers decide how long it lives.
            Discovery penDiscovered = new Discovery(discovery);

            if (PenConnected != null)
            {
                PenConnected(penDiscovered);
            }
        }

        private void DetachFunction(IntPtr discovery, IntPtr param)
        {
            Discovery penDiscovered = new Discovery(discovery);

            if (PenDisconnected != null)
            {
                PenDisconnected(penDiscovered);
            }
        }

        public event DiscoveryHandler PenConnected;
        public event DiscoveryHandler PenDisconnected;
        
    }
}
