namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// PAF Pen data type
    /// </summary>
    public enum PenDataType
    {
        /// <summary>
        /// PAF Pen Data Type PGC 1.x
        /// </summary>
        Pgc1x,

        /// <summary>
        /// PAF Pen Data Type PGC Version 2.0
        /// </summary>
        Pgc20,

        /// <summary>
        /// PAF Pen Data Type Stroke
        /// </summary>
        Stf2x,

        /// <summary>
        /// PAF Pen Data Type Encrypted Strokes (STF Version 2.x)
        /// </summary>
        EncryptedStf2x,

        /// <summary>
        /// PAF Pen Data Type Binary
        /// </summary>
        Binary,
        PageData,
        Unknown
    }
}
