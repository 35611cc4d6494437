/*
 * Declares an operation that sets a PIN code passed as a string.
 */
namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal interface ISetPinOperation
    {
        void SetPin(string pinCode);
    }
}
