/*
 * Four flags in native order, each marshalled as one byte rather than a four-byte BOOL, so the
 * struct is four bytes.
 */
using System.Runtime.InteropServices;

namespace Evmetix.Live.PenAccess.Common
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct PenStreamWithFeatureInfo
    {
        [MarshalAs(UnmanagedType.U1)]
        public bool enabled;
        [MarshalAs(UnmanagedType.U1)]
        public bool hover;
        [MarshalAs(UnmanagedType.U1)]
        public bool time;
        [MarshalAs(UnmanagedType.U1)]
        public bool store;
    }
}
