using System.IO;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of storing an arbitrary data from the user. 
    /// </summary>
    internal interface ILowLevelSetOperation
    {
        /// <summary>
        /// Stores generic data.
        /// </summary>
        /// <param name="id">the id of the data</param>
        /// <param name="data">the data stream</param>
        void Set(string id, Stream data);
    }
}
