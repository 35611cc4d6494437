/*
 * Native-layout record: an ANSI name held inline in 248 bytes, so at most 247 characters, then a
 * 64-bit serial.
 */
using System.Runtime.InteropServices;

namespace Evmetix.Live.PenAccess.Common
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct PenEncryptionInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 248)]
        public string name;

        [MarshalAs(UnmanagedType.U8)]
        public ulong serial;
    }
}
