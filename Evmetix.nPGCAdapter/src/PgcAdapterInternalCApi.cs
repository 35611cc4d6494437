/*
 * Declares the P/Invoke entry points into the native PGCAdapter library that the Pgc and PenStroke
 * wrappers call. Each function returning int hands back a status code that callers pass to
 * PgcAdapterException.RaiseIfNotSucceeded, where zero means success. Native objects come back
 * through ref IntPtr and are released with their matching Free function. byte[] text arguments are
 * built by UtfConvert.StringToUtf8 as zero-terminated UTF-8.
 */
using System;
using System.Runtime.InteropServices;

namespace Evmetix.nPGCAdapter
{
    /// <summary>
    /// Public native API.
    /// </summary>
    internal static class PgcAdapterInternalCApi
    {
        /// <summary>
        /// Library name without an extension, so the runtime loader resolves the platform-specific
        /// file name from it.
        /// </summary>
        private const string dllName = "PGCAdapter";

        /// <summary>
        /// On success writes the new document handle into pgcHandle, which the Pgc finalizer later
        /// releases through FreePGCHandle.
        /// </summary>
        [DllImport(dllName, EntryPoint = "CreatePGC")]
        internal static extern int CreatePgcHandle(
            [In, MarshalAs(UnmanagedType.LPArray)] byte[] penSerial,
            int swVersion,
            Int64 creationTime,
            [In, MarshalAs(UnmanagedType.LPArray)] byte[] penBrand,
            ref IntPtr pgcHandle);

        /// <summary>
        /// The property bytes are passed as given, so the byte[] overload of Pgc.SetProperty adds
        /// no terminator, while the string overload does.
        /// </summary>
        [DllImport(dllName, EntryPoint = "SetStringProperty")]
        internal static extern int SetStringProperty(
            IntPtr pgcHnadle,
            int propertyId,
            [In, MarshalAs(UnmanagedType.LPArray)] byte[] property);

        [DllImport(dllName, EntryPoint = "SetLong64Property")]
        internal static extern int SetLong64Property(
            IntPtr pgcHnadle,
            int propertyId,
            Int64 value);

        [DllImport(dllName, EntryPoint = "AddStroke")]
        internal static extern int AddStroke(
            IntPtr pgcHnadle,
            IntPtr strokeToAdd);
            
        [DllImport(dllName, EntryPoint = "AddPageStrokes")]
        internal static extern int AddPageStrokes(
            IntPtr pgcHnadle,
            IntPtr pageStrokes);

        [DllImport(dllName, EntryPoint = "SetTriggerPidget")]
        internal static extern int SetTriggerPidget(
            IntPtr pgcHnadle,
            [In, MarshalAs(UnmanagedType.LPArray)] byte[] pidgetAddress,
            Int16 id);

        /// <summary>
        /// Returns a natively allocated buffer and its length in bytes. The caller copies
        /// bufferSize bytes out and then releases the buffer with FreeByteBuffer.
        /// </summary>
        [DllImport(dllName, EntryPoint = "GetPGC")]
        internal static extern int GetPGC(IntPtr pgcHandle,
            ref IntPtr pgcDataBuffer,
            ref int bufferSize);

        [DllImport(dllName, EntryPoint = "FreePGCHandle")]
        internal static extern void FreePGCHandle(ref IntPtr pgcHandle);

        [DllImport(dllName, EntryPoint = "CreateStroke")]
        internal static extern int CreateStroke(ref IntPtr newStroke);


        [DllImport(dllName, EntryPoint = "PushApplicationCoord")]
        internal static extern int PushApplicationCoord(IntPtr handle,
            Int64 time,
            [In, MarshalAs(UnmanagedType.LPArray)] byte[] pageAddress,
            int x,
            int y,
            byte force);


        [DllImport(dllName, EntryPoint = "FreeStrokeHandle")]
        internal static extern void FreeStrokeHandle(ref IntPtr strokeHandle);



        /// <summary>
        /// Parses bufferSize bytes of STF samples for one page into a native handle. Pgc.AddStrokes
        /// frees that handle with FreePageStfStrokes in a finally block, so it is released whether
        /// or not the add succeeds.
        /// </summary>
        [DllImport(dllName, EntryPoint = "CreatePageStfStrokes")]
        internal static extern int CreatePageStfStrokes(
            ref IntPtr strokeHandle,
            [In, MarshalAs(UnmanagedType.LPArray)] byte[] pageAddress,
            [In, MarshalAs(UnmanagedType.LPArray)] byte[] stfDataBuffer,
            int bufferSize);

        [DllImport(dllName, EntryPoint = "FreePageStfStrokes")]
        internal static extern void FreePageStfStrokes(ref IntPtr strokeHandle);

        // Free the buffer returned from GetPGCBuffer function.
        [DllImport(dllName, EntryPoint = "FreeByteBuffer")]
        internal static extern void FreeByteBuffer(ref IntPtr bufferToFree);

        // Returns version number of the sdk.
        [DllImport(dllName, EntryPoint = "GetApiVersion")]
        internal static extern void GetApiVersion(ref IntPtr version);
    }
}
