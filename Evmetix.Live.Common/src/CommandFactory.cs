/*
 * Builds pen command objects over given input and output streams, and each call returns a new
 * ClientCommands.
 */
using System.IO;

namespace Evmetix.Live.Common
{
    enum CommandType
    {
        BLUETOOTH = 1,
        USB = 2
    }

    internal class CommandFactory : ICommandFactory
    {
        public IPenCommands Create(Stream inputStream, Stream outputStream)
        {
            return new Ape.ClientCommands(inputStream, outputStream);
        }
    }
}
