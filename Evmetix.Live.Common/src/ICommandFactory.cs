using System.IO;

namespace Evmetix.Live.Common
{
    /// <summary>
    /// Creates pen command objects working on the given streams.
    /// </summary>
    internal interface ICommandFactory
    {
        /// <summary>
        /// Creates a pen command object.
        /// </summary>
        /// <param name="inputStream">Stream to read from</param>
        /// <param name="outputStream">Stream to write to</param>
        /// <returns>An IPenCommands object</returns>
        IPenCommands Create(Stream inputStream, Stream outputStream);
    }
}
