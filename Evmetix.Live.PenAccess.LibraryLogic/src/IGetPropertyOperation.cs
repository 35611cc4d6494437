using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of outhputing its property.
    /// This calls could be used to execute id, certificate and other requests to the pen.
    /// </summary>
    internal interface IGetPropertyOperation
    {
        /// <summary>
        /// Gets pen proprty.
        /// </summary>
        /// <param name="propertyId">property value to request</param>
        /// <returns>pen property</returns>
        PenProperty GetProperty(InternalPropertyID propertyId);
    }
}
