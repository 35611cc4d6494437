/*
 * Converts between .NET strings and the NUL-terminated UTF-8 byte strings that ApcApi.dll reads
 * and returns. StringToUtf8 builds input buffers for native calls. GetUtf8String copies native
 * output strings into managed memory before their owner frees them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;


namespace Evmetix.nApcApi
{
    /// <summary>
    /// UtfConvert provides utf8/ascii conversions
    /// </summary>
    /// ----------------------------------------------------------------------------
    internal static class UtfConvert
    {
        /// <summary>
        /// Converts nullterminated string to UTF8 bytes
        /// </summary>
        /// ----------------------------------------------------------------------------
        public static byte[] StringToUtf8(string StrToConvert)
        {
            // A null string makes GetBytes throw ArgumentNullException. "Ab" gives two bytes that
            // grow to three with the final 0, and a character such as é takes two bytes, so the
            // array length counts bytes, not characters.
            Byte[] output = Encoding.UTF8.GetBytes(StrToConvert);

            //! This is to make Null Terminated Strings
            Array.Resize(ref output, (output.Length + 1));

            //! Null Terminate
            output[(output.Length - 1)] = 0;

            return output;
        }

        /// <summary>
        /// Converts utf8 zero terminated string memory to string. 
        /// </summary>
        /// ----------------------------------------------------------------------------
        public static string GetUtf8String(IntPtr StrToGet)
        {
            // A zero pointer yields an empty string without reading memory, so callers can pass
            // through outputs the native side left unset.
            if (StrToGet.Equals(IntPtr.Zero))
                return "";
            
            List<byte> strArray = new List<byte>();
            
            int i = 0;
            byte oneChar;

     
            
            // Reads one byte at a time up to the first 0, so the native memory must be terminated.
            // Multi-byte characters are collected whole and decoded together at the end.
            while((oneChar=Marshal.ReadByte(StrToGet, i)) != 0)
            {
                strArray.Add(oneChar);
                ++i;
            }

            return Encoding.UTF8.GetString(strArray.ToArray());
        }
    }
}
