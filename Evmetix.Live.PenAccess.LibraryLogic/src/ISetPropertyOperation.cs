/*
 * Declares an operation that sets a PenProperty under an InternalPropertyID.
 */
namespace Evmetix.Live.PenAccess.LibraryLogic
{
    using Evmetix.Live.PenAccess.Common;

    internal interface ISetPropertyOperation
    {
        void SetProperty(InternalPropertyID propertyId, PenProperty property);
    }
}
