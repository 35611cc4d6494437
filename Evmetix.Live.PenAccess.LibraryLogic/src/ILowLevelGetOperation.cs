using System.IO;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of getting an arbitrary data from the user. 
    /// </summary>
    internal interface ILowLevelGetOperation
    {
        /// <summary>
        /// Gets generic data.
        /// </summary>
        /// <param name="id">the id of the data to get</param>
        /// <returns>data stream</returns>
        Stream Get(string id);
    }
}
