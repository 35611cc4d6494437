/*
 * Declares an operation that removes strokes for the pages named in an array.
 */
namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal interface IRemoveStrokesPagesOperation
    {
        void RemoveStrokesPages(string[] pages);
    }
}
