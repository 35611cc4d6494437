using System.Runtime.InteropServices;

namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// PenArchiveInfo event arguments
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct PenArchiveInfoEvent
    {
        /// <summary>
        /// 20-character ASCII string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string docId;

        /// <summary>
        /// Copy field.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint copy;

        /// <summary>
        /// Counter field.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint counter;

        /// <summary>
        /// Time as UTC-based date and time.
        /// </summary>
        [MarshalAs(UnmanagedType.U8)]
        public ulong time;
    }
}
