/*
 * Declares a contract for writing a message to a stream, given an abort handle and a timeout.
 */
using System.IO;
using System.Threading;

namespace Evmetix.Live.Common.Ape.Message
{
    interface IMessage
    {
        void Serialize(Stream outputStream, WaitHandle abortEvent, int timeout);
    }
}
