using System.IO;

namespace Evmetix.Live.Ink
{
    /// <summary>
    /// ErrorItem represents an error record with its trace data.
    /// </summary>
    public class ErrorItem : InkItem
    {
        /// <summary>
        /// Constructor with empty parameter list.
        /// </summary>
        public ErrorItem()
        {
        }
        /// <summary>
        /// Constructor with creator specified.
        /// </summary>
        /// <param name="owner">Error item creator.</param>
        public ErrorItem(InkData owner)
            : base (owner)
        {
        }
        /// <summary>
        /// The binary trace data.
        /// </summary>
        public MemoryStream TraceBinData { get; set; }
        /// <summary>
        /// The error mask.
        /// </summary>
        public int ErrorMask { get; set; }
        /// <summary>
        /// The link register.
        /// </summary>
        public int LinkRegister { get; set; }
        /// <summary>
        /// The firmware version.
        /// </summary>
        public int FwVersion { get; set; }
    }
}
