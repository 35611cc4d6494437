/*
 * Keeps only the object id from the CommandStart it is built from.
 */
using Evmetix.Live.Common.Ape.Message;

namespace Evmetix.Live.Common.Ape
{
  internal class PutRequest
  {
    public PutRequest(CommandStart commandToProcess)
    {
      ObjectId = commandToProcess.ObjectId;
    }

    public string ObjectId { get; private set; }
  }
}
