/*
 * Base for the library's exceptions; its constructors are reachable only inside the assembly.
 * GetExceptionMessage builds "<error text> : <details>" from two native calls. Its text comes from
 * the native library's error state at the moment of the call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Evmetix.Live.PenAccess.Common
{
    public class PafException : Exception
    {
        internal PafException(string message, Exception innerException) : base(message, innerException) { }

        internal PafException(string message) : base(message) { }

        internal static string GetExceptionMessage(NativePAFError errorCode)
        {
            StringBuilder exceptionMsg = new StringBuilder(Marshal.PtrToStringAnsi(InternalCAPI.PenLibraryErrorToString()));
            exceptionMsg.AppendFormat(" : {0}", Marshal.PtrToStringAnsi(InternalCAPI.PenLibraryGetLastErrorDetails()));
            return exceptionMsg.ToString();
        }
    }
}
