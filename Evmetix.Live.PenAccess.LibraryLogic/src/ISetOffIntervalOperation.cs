/*
 * Declares an operation that sets an off interval given in seconds.
 */
namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal interface ISetOffIntervalOperation
    {
        void SetOffInterval(int seconds);
    }
}
