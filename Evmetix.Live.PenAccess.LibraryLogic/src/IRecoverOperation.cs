/*
 * Declares a recover operation that reports its outcome as a PEN_ERROR.
 */
namespace Evmetix.Live.PenAccess.LibraryLogic
{
    using Evmetix.Live.PenAccess.Common;

    internal interface IRecoverOperation
    {
        PEN_ERROR Recover();
    }
}
