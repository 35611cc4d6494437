/*
 * Declares an operation that removes strokes, taking no arguments and returning nothing.
 */
namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal interface IRemoveStrokesOperation
    {
        void RemoveStrokes();
    }
}
