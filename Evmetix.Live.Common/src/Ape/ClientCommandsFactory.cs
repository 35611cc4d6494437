/*
 * Builds ClientCommands on the two-stream constructor, so the instances have no abort handle.
 */
using System.IO;

namespace Evmetix.Live.Common.Ape
{
    internal class ClientCommandsFactory : ICommandFactory
    {
        public IPenCommands Create(Stream inputStream, Stream outputStream)
        {
            return new ClientCommands(inputStream, outputStream);
        }
    }
}
