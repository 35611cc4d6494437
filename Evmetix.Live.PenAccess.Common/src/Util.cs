/*
 * Helpers for moving data across the native boundary. Incoming strings are read byte by byte up to
 * the first zero and decoded as UTF-8. ExtractString then hands the pointer to
 * PenLibraryFreeString, while ExtractStringWithoutFree leaves freeing to the caller. Outgoing
 * strings become UTF-8 with a trailing zero, optionally copied into unmanaged memory. Strokes are
 * copied into a managed array, and property values pass through a temporary buffer that is always
 * released.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;

namespace Evmetix.Live.PenAccess.Common
{
    internal class Util
    {
        internal static string ExtractString(IntPtr ptrStr)
        {
            string result = GetUtf8String(ptrStr);
            InternalCAPI.PenLibraryFreeString(ptrStr);
            return result;
        }

        internal static string ExtractStringWithoutFree(IntPtr ptrStr)
        {
            return GetUtf8String(ptrStr);
        }

        public static string GetUtf8String(IntPtr StrToGet)
        {
            // A null pointer yields "" rather than null, and ExtractString still passes it to the
            // free call.
            if (StrToGet.Equals(IntPtr.Zero))
                return "";

            List<byte> lst = new List<byte>();
            byte chunk;
            int offset = 0;
            while (true)
            {
                chunk = Marshal.ReadByte(StrToGet, offset);

                // The pointer must reference a zero-terminated buffer; collecting all bytes before
                // decoding keeps multibyte characters intact.
                if (chunk == 0)
                    break;
                lst.Add(chunk);
                ++offset;
            }

            return Encoding.UTF8.GetString(lst.ToArray());
        }

        public static byte[] StringToUtf8(string StrToConvert)
        {
            byte[] arr = Encoding.UTF8.GetBytes(StrToConvert);
            // The resize appends one zero terminator: "abc" becomes 4 bytes, "é" becomes 3.
            Array.Resize(ref arr, arr.Length + 1);
            arr[arr.Length - 1] = 0;
            return arr;
        }

        public static IntPtr StringToUtf8Native(string StrToConvert)
        {
            byte[] arr = StringToUtf8(StrToConvert);
            // The caller owns this allocation and must release it with Marshal.FreeHGlobal.
            IntPtr native_utf8 = Marshal.AllocHGlobal(arr.Length);
            Marshal.Copy(arr, 0, native_utf8, arr.Length);
            return native_utf8;
        }

        internal static void RemoveTempFolder(string folder)
        {
            if (System.IO.Directory.Exists(folder))
                System.IO.Directory.Delete(folder, true);
        }

        internal static bool IsDefaultId(string id)
        {
            return id == "AAA-AAA-AAA-AA";
        }

        internal static byte[] GetStrokeAsBytes(int strokeDataHandle)
        {
            IntPtr ptr;
            uint arrSize;
            // A failed native call returns null instead of throwing; on success arrSize bytes are
            // copied and the native pointer is not freed here.
            if ((int)InternalCAPI.PenLibraryGetStrokeData(strokeDataHandle, out ptr, out arrSize) != (int)NativePAFError.PENLIBRARY_API_OK)
            {
                return null;
            }
            byte[] stroke = new byte[arrSize];
            Marshal.Copy(ptr, stroke, 0, (int)arrSize);
            return stroke;
        }

        internal static PropertyUnion ExtractUnion(int nativeHandle, PenPropertyNative property)
        {
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PropertyUnion)));
            try
            {
                // Throws PenException when the getter fails; the finally block frees the buffer on
                // both paths.
                PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetProperty(nativeHandle, property, buffer));
                return (PropertyUnion)Marshal.PtrToStructure(buffer, typeof(PropertyUnion));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
