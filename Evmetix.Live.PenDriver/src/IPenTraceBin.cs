using System.IO;

namespace Evmetix.Live.PenDriver
{
    /// <summary>
    /// Pen traceBin Interface
    /// </summary>
    public interface IPenTraceBin
    {
        /// <summary>
        /// Returns trace.bin 
        /// </summary>
        /// <returns></returns>
        MemoryStream GetTraceBinData();
    }
}
