/*
 * Declares an operation that unlocks, given a password as a string.
 */
namespace Evmetix.Live.PenAccess.LibraryLogic
{
    using Evmetix.Live.PenAccess.Common;

    internal interface IUnlockOperation
    {
        void Unlock(string password);
    }
}
