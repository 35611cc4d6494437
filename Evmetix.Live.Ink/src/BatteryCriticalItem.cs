using Evmetix.Live.Ink.DocumentModel;

namespace Evmetix.Live.Ink
{
    /// <summary>
    /// Base class for storing ink data in a hierarchical order. There are many levels of possible ink data items but to be able to view each "page(note/picture)" separately they are divided
    /// in a page level.
    /// </summary>
    public abstract partial class InkItem
    {
        #region fields

        protected InkData _owner;

        #endregion fields
        #region construction

        #endregion construction
    }




    /// <summary>
    /// Represent BatteryCritical ink data.
    /// </summary>
    public class BatteryCriticalItem : InkItem
    {
        /// <summary>
        /// Time when battery critical message was received.
        /// </summary>
        public ulong Time { get; set; }

        /// <summary>
        /// Constructor with default values (time=0).
        /// </summary>
        public BatteryCriticalItem()
            : this(null)
        {
        }

        /// <summary>
        /// Constructor with reference to current ink data.
        /// </summary>
        public BatteryCriticalItem(InkData owner) : base(owner)
        {
        }
    }


}
