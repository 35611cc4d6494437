namespace Evmetix.Live.Ink {
    /// <summary>
    /// An ink item is an element that can be part of an InkData object.
    /// The different ink items are all implemented types of sample (eg Stroke, TimeSetItem, ...) 
    /// and is never used directly.
    /// </summary>
    abstract public partial class InkItem {

        /// <summary>
        /// Constructor for InkItem. 
        /// </summary>
        public InkItem() {}

        /// <summary>
        /// Constructor for InkItem. 
        /// </summary>
        /// <param name="owner">Parent InkData object.</param>
        public InkItem( InkData owner ) {
            Owner = owner;
        }

        /// <summary>
        /// The InkData object that contains this ink item.
        /// </summary>
        public InkData Owner { get; set; }
    }
}
