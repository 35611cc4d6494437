/*
 * Native-layout firmware record: 32-bit vendor and product ids, a one-byte compatibility flag,
 * then an inline version of at most 30 characters.
 */
using System.Runtime.InteropServices;

namespace Evmetix.Live.PenAccess.Common
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct PenFirmwareInfo
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint vid;

        [MarshalAs(UnmanagedType.U4)]
        public uint pid;

        [MarshalAs(UnmanagedType.U1)]
        public bool compatible;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
        public string version;
    }
}
