/*
 * Declares the cdecl functions exported by ApcApi.dll and the delegate types that native code
 * calls back through, giving EvmetixPen and EvmetixPens their route to the pen hardware. Every
 * pen call takes an opaque IntPtr handle, and those handles first arrive through the callbacks
 * registered by apcInitialize. The int-returning calls hand back a status that the wrappers pass
 * to APCException.RaiseIfNotSucceeded. Text goes in as NUL-terminated UTF-8 byte arrays from
 * UtfConvert.StringToUtf8, and comes out as native pointers that the wrappers copy with
 * UtfConvert.GetUtf8String and then release with the matching apcFree function. apcExit closes the
 * session that apcInitialize opened.
 */
using System;
using System.Runtime.InteropServices;

namespace Evmetix.nApcApi
{
    /// <summary>
    /// APC Api C-style method definitions
    /// </summary>
    /// ----------------------------------------------------------------------------
    internal static partial class ApcApiInternalCAPI
    {
        #region Common
        [StructLayout(LayoutKind.Sequential, Size = 2)]
        private struct ApcDfuFileInfo
        {
            public ushort Version;
            public ushort VendorId;
            public ushort ProductId;
        }

        /// <summary>
        /// Shared shape for the connect, disconnect, power-down, memory-full and clock-sync
        /// notifications: resourceHandle names the discovery or pen, and param carries the value
        /// given to apcInitialize, which EvmetixPens sets to IntPtr.Zero. The cdecl convention
        /// must match the native prototype. A delegate passed as this type has to stay referenced
        /// from managed code for as long as native code may call it, because the garbage collector
        /// does not see native references.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void PenCallback(IntPtr resourceHandle, IntPtr param);
        #endregion

        #region Pen API
        /// <summary>
        /// The five callbacks are matched to native slots by position: connected, disconnected,
        /// powered down, memory full, clock synchronized. Reordering these parameters would route
        /// notifications to the wrong handlers. EvmetixPens passes a null delegate for the
        /// memory-full slot, which marshals as a null function pointer.
        /// </summary>
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcInitialize")]
        public static extern int apcInitialize(
            PenCallback penConnectedCallback,
            PenCallback penDisconnectedCallback,
            PenCallback penPoweredDownCallback,
            PenCallback penMemoryFullCallback,
            PenCallback penClockSynchronizePerformedCallback,
            IntPtr param);

        // Note that the resourceHandle is treated as either a pen or discovery depending on the function called.
        // They are equal for all purposes, and we need one function for both (when not ORing the Pen Handles).
        [DllImportAttribute("ApcApi.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "apcFreeResource")]
        public static extern int apcFreeResource(ref IntPtr resourceHandle);


        /// <summary>
        /// Both callback shapes carry a pen serial, a native pointer and its size in bytes. Like
        /// the other delegates, they use cdecl and the default ANSI string marshalling.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ApcHandleInputDataCallback(string penSerial, IntPtr pInput_Data, int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ApcHandleNoteDataCallback(string penSerial, IntPtr pBuffer, int size);

        #region Pen Wakeup
        #endregion
        #region Bluetooth
        #endregion

        #region Synchronizable
        #endregion
        #region Pen Security

        #region Certification
        #endregion

        #region Authentication
        #endregion

        #endregion
        #endregion
    }
}
