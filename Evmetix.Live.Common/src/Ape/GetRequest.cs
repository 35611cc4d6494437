/*
 * Holds the object id taken from a Get CommandStart message, set once in the constructor.
 */
using Evmetix.Live.Common.Ape.Message;

namespace Evmetix.Live.Common.Ape
{
    internal class GetRequest
    {
        public GetRequest(CommandStart commandToProcess)
        {
            this.ObjectId = commandToProcess.ObjectId;
        }

        public string ObjectId { get; private set; }
    }
}
