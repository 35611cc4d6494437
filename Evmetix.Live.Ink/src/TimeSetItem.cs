using System;

namespace Evmetix.Live.Ink
{
    /// <summary>
    /// TimeSetItem represents time stamp set (or reset) event.
    /// </summary>
    public class TimeSetItem : InkItem
    {
        /// <summary>
        /// Stores recorded time before time set event.
        /// </summary>
        public UInt64 PreviousTime { get; set; }
        /// <summary>
        /// Time value written in to the pen.
        /// </summary>
        public UInt64 NewTime { get; set; }

        /// <summary>
        /// Constructor with empty parameter list.
        /// </summary>
        public TimeSetItem()
        {
        }
        /// <summary>
        /// Constructor with creator specified.
        /// </summary>
        /// <param name="owner">TimeSetItem creator.</param>
        public TimeSetItem(InkData owner)
            : base (owner)
        {
        }
        #region internal properties
        /// <summary>
        /// The value of time adjustment, that has to be taken into consideration, when rendering the time stamp.
        /// </summary>
        internal UInt64 AdjustmentTime { get; set; }
        #endregion
    }
}
