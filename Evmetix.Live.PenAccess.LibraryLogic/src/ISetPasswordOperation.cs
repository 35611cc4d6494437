/*
 * Declares an operation that takes the old password, a new password and a hint.
 */
namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal interface ISetPasswordOperation
    {
        void SetPassword(string oldPassword, string newPassword, string newPasswordHint);
    }
}
