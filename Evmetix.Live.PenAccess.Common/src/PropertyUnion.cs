/*
 * Mirrors a native union: all four fields start at offset zero, so only the field matching the
 * property's type is meaningful, and the struct spans eight bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Evmetix.Live.PenAccess.Common
{
    [StructLayout(LayoutKind.Explicit)]
    internal struct PropertyUnion
    {
        [FieldOffset(0)]
        [MarshalAs(UnmanagedType.U1)]
        public bool BoolVal;
        [FieldOffset(0)]
        public IntPtr StrVal;
        [FieldOffset(0)]
        public int NumVal;
        [FieldOffset(0)]
        public long BigNumVal;
    };
}
