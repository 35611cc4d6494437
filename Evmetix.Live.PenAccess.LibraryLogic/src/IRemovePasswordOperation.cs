/*
 * Declares an operation that removes a password, given that password as a string.
 */
namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal interface IRemovePasswordOperation
    {
        void RemovePassword(string password);
    }
}
