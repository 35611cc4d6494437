/*
 * APE message with id 8 that closes a data transfer with a status byte, laid out as the id, a
 * big-endian length of 1 and the status. Its parsing constructor is public. Besides the length, it
 * checks that the byte names a defined StatusCode and throws ProtocolException without writing a
 * warning log.
 */
using System.IO;
using System.Net;
using Evmetix.Live.Common.Ape.Exceptions;

namespace Evmetix.Live.Common.Ape.Message
{
  internal class DataEnd : IMessage
  {
    public const byte Id = 8;

    private const short _size = 1;

    private readonly StatusCode _status;

    public DataEnd(StatusCode status)
    {
      _status = status;
    }

    public DataEnd(short size, byte[] payload)
    {
      // Only the declared size is compared with 1; payload[0] is read next, so this check runs
      // before any indexing.
      if (size != 1)
        throw new ProtocolException("Invalid size in data end message");
      if (!StatusCode.IsDefined(typeof (StatusCode), (int) payload[0]))
        throw new ProtocolException("Invalid status code value");
      _status = (StatusCode) payload[0];
      ProtocolLogger.LogMessageReceived("data end. Status = " + _status);
    }

    public StatusCode StatusCode
    {
      get { return _status; }
    }

    #region IMessage members

    public void Serialize(Stream outputStream, System.Threading.WaitHandle abortEvent, int timeout)
    {
      ProtocolLogger.LogMessageStart("data end. Status = " + _status);

      var binaryWriter = new AbortableBinaryWriter(outputStream, abortEvent, timeout);
      binaryWriter.Write(Id);
      byte[] size = System.BitConverter.GetBytes(IPAddress.HostToNetworkOrder(_size));
      binaryWriter.Write(size);
      binaryWriter.Write((byte)_status);

      ProtocolLogger.LogMessageEnd("data end");
    }

    #endregion
  }
}
