/*
 * Wraps a native pen manager handle. The constructor creates it, initializes it and subscribes it
 * for events in that order, stopping at the first failure and keeping the result for callers to
 * read. Native callbacks go to private handlers, which forward them to the public events only when
 * handlers are attached. Notification payloads are first copied into managed byte arrays. Pen ids
 * are copied out of a native array, which is then released.
 */
using System;
using System.Runtime.InteropServices;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;

namespace Evmetix.Live.PenAccess.Client {
    internal class PenEvents {
        /// <summary>
        /// Native handle filled by the create call and passed to every later native call, including
        /// enumeration.
        /// </summary>
        private int _penManager;
        private InternalCAPI.PenConnectedCallback connectNative;
        private InternalCAPI.PenDisconnectedCallback disconnectNative;
        private InternalCAPI.PenUpdateCallback penUpdateNative;
        private InternalCAPI.PenNotificationCallback penNotificationNative;
        /// <summary>
        /// Ends as PENLIBRARY_API_OK only when all three construction steps returned OK; otherwise
        /// it holds the first failing code.
        /// </summary>
        private Evmetix.Live.PenAccess.Common.NativePAFError _state;

        public PenEvents() {
            // Each step runs only if the one before returned OK, so a create failure skips init
            // and subscription entirely.
            _state = InternalCAPI.PenLibraryCreatePenManager (out _penManager);
            if (_state == NativePAFError.PENLIBRARY_API_OK) {
                _state = InternalCAPI.PenLibraryInitPenManager(_penManager);
                if (_state == NativePAFError.PENLIBRARY_API_OK) {
                    // Keep a reference to the delegates to prevent garbage collection.
                    connectNative = new InternalCAPI.PenConnectedCallback(this.PenConnectedNative);
                    disconnectNative = new InternalCAPI.PenDisconnectedCallback(this.PenDisconnectedNative);
                    penUpdateNative = new InternalCAPI.PenUpdateCallback(this.PenUpdateNative);
                    penNotificationNative = new InternalCAPI.PenNotificationCallback(this.PenNotificationNative);

                    _state = InternalCAPI.PenLibrarySubscribeForEvents(_penManager,
                        connectNative,
                        disconnectNative,
                        penNotificationNative,
                        penUpdateNative,
                        IntPtr.Zero);

                    if (_state != NativePAFError.PENLIBRARY_API_OK) {
                        PAFLogger.Error("Failed to subscribe for pen events, error code: " + _state);
                    }
                } else {
                    PAFLogger.Error("Failed to initialize pen manager (service might be stopped...), error code: " + _state);
                }
            } else {
                PAFLogger.Error("Failed to create pen manager, error code: " + _state);
            }

        }

        /// <summary>
        /// The constructor logs failures instead of throwing, so callers must check this value
        /// before expecting events.
        /// </summary>
        public NativePAFError InitState{
            get{ return _state; }

        }

        public int[] EnumeratePens() {
            IntPtr outPens;
            int outNoPens;
            Evmetix.Live.PenAccess.Common.LibraryException.RaiseIfNotSucceeded(
            InternalCAPI.PenLibraryEnumeratePens(_penManager, out outPens, out outNoPens));
            int[] pens = new int[outNoPens];
            // When zero pens are reported the copy is skipped, but the native array is still
            // freed; with three pens, three ints are copied.
            if (pens.Length > 0) 
                Marshal.Copy(outPens, pens, 0, outNoPens);
            InternalCAPI.PenLibraryFreeArray(outPens);
            return pens;
        }
        public event InternalCAPI.PenConnectedCallback PenConnected;
        public event InternalCAPI.PenDisconnectedCallback PenDisconnected;
        public event InternalCAPI.PenUpdateCallback PenUpdated;
        public event PenEventsPenNotificationCallback PenNotification;
        internal int NativePenManager { get { return _penManager; } }

        private void PenConnectedNative(int device, IntPtr sender) {
            // With no handler attached, the native callback is dropped.
            if (PenConnected != null) {
                PenConnected(device, sender);
            }
        }

        private void PenDisconnectedNative(int device, IntPtr sender) {
            if (PenDisconnected != null) {
                PenDisconnected(device, sender);
            }
        }

        private void PenUpdateNative(int device, IntPtr sender) {
            if (PenUpdated != null) {
                PenUpdated(device, sender);
            }
        }

        private void PenNotificationNative(int device, PenNotificationType type, IntPtr data, uint len, IntPtr param) {
            if (PenNotification != null) {
                // The payload is copied into managed memory only when a handler exists; len bytes
                // are read from data, and len is cast to int first.
                byte[] bytes = new byte[(int)len];
                Marshal.Copy(data, bytes, 0, (int)len);
                PenNotification(device, type, bytes, param);
            }
        }


    }
}
