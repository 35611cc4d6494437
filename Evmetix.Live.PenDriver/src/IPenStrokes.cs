using System.IO;

namespace Evmetix.Live.PenDriver
{
    /// <summary>
    /// Interface for pens stroke methods
    /// </summary>
    public interface IPenStrokes
    {
        /// <summary>
        /// Returns inmemory stream with stroke data 
        /// </summary>
        /// <returns>MemoryStream object</returns>
        MemoryStream GetStrokes();

        /// <summary>
        /// Removes all strokes.
        /// </summary>
        /// <remarks>After calling this the memory count should be zero</remarks>
        void RemoveStrokes();
    }
}
