/*
 * Starts, stops and queries audio playback and recording on a pen through the native library,
 * using the pen's native handle for every call. File names are handed over as UTF-8 strings in
 * unmanaged memory, which each start method releases itself.
 */
using Evmetix.Live.PenAccess.Common;
using System;

namespace Evmetix.Live.PenAccess.Client
{
    class IPenAudioImpl : IPenAudio
    {
        public IPenAudioImpl(IPenIdentity identity)
        {
            _identity = identity;
        }

        public bool IsAudioPlaybackStarted()
        {
            Boolean result;
            // The flag comes back only through the out parameter, and the call status goes to
            // PenException.RaiseIfNotSucceeded before the flag is returned.
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenAudioPlaybackIsStarted(
                            _identity.GetNativeHandle(),
                            out result));
            return result;


        }

        public bool IsAudioRecordingStarted()
        {
            Boolean result;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenAudioRecordingIsStarted(
                            _identity.GetNativeHandle(),
                            out result));
            return result;
        }

        public void StartAudioPlayback(string filename, UInt32 offset)
        {
            // The pointer starts at zero so the finally block frees only a buffer that was
            // created. If conversion throws, nothing is freed, and after a failed native call the
            // buffer is still released.
            IntPtr utf8Filename = IntPtr.Zero;
            try
            {
                utf8Filename = Util.StringToUtf8Native(filename);
                // The offset is passed through unchanged, with no range check here.
                PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenAudioPlaybackStart(
                            _identity.GetNativeHandle(),
                            utf8Filename,
                            offset));
            }
            finally
            {
                if (utf8Filename != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(utf8Filename);
                }
            }
        }

        public void StartAudioRecording(string filename)
        {
            // Uses the same pattern as playback to allocate the name, call the library and release
            // the buffer, without an offset.
            IntPtr utf8Filename = IntPtr.Zero;
            try
            {
                utf8Filename = Util.StringToUtf8Native(filename);
                PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenAudioRecordingStart(
                            _identity.GetNativeHandle(),
                            utf8Filename));
            }
            finally
            {
                if (utf8Filename != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(utf8Filename);
                }
            }
        }

        public void StopAudioPlayback()
        {
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenAudioPlaybackStop(
                            _identity.GetNativeHandle()));
        }

        public void StopAudioRecording()
        {
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenAudioRecordingStop(
                            _identity.GetNativeHandle()));
        }

        private IPenIdentity _identity;
    }
}
