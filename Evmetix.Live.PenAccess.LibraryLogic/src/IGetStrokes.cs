using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of outputing stored strokes.
    /// </summary>
    internal interface IGetStrokesOperation
    {
        /// <summary>
        /// Gets stored native strokes for each page.
        /// </summary>        
        InternalPenData[] GetStrokes();
    }

    /// <summary>
    /// Pen is capable of outputing stored strokes for the given page list.
    /// </summary>
    internal interface IGetStrokesPagesOperation
    {
        /// <summary>
        /// Gets only a subset of native strokes.
        /// </summary>        
        InternalPenData[] GetStrokesPages(string[] pages);
    }
}
