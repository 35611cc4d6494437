/*
 * Holds the object id taken from a Delete CommandStart message, set once in the constructor.
 */
using Evmetix.Live.Common.Ape.Message;

namespace Evmetix.Live.Common.Ape
{
    internal class DeleteRequest
    {
        public string ObjectId { get; private set; }

        public DeleteRequest(CommandStart commandToProcess)
        {
            this.ObjectId = commandToProcess.ObjectId;
        }
    }
}
