using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of adding native strokes. 
    /// </summary>
    internal interface IAddStrokesOperation
    {
        /// <summary>
        /// Stores native strokes. 
        /// Pen will appear as a disk.
        /// </summary>
        /// <param name="strokes">native stroke data</param>        
        void AddStrokes(InternalPenData strokes);
    }
}
