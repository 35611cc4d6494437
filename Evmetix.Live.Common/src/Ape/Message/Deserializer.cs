/*
 * Reads one framed APE message at a time from a stream and builds the matching message object.
 * Each frame is an id byte, a big-endian 16-bit payload length and that many payload bytes. The id
 * picks the parsing constructor, which validates the payload and throws ProtocolException on bad
 * data; an unknown id throws the same exception.
 */
using System.IO;
using Evmetix.Live.Common.Ape.Exceptions;
using System.Net;
using System.Threading;

namespace Evmetix.Live.Common.Ape.Message
{
  internal class Deserializer
  {
    private readonly WaitHandle _abortEvent;
    private readonly Stream _inputStream;

    public Deserializer(Stream inputStream, WaitHandle abortEvent)
    {
      _inputStream = inputStream;
      _abortEvent = abortEvent;
    }

    public IMessage NextMessage()
    {
      return NextMessage(-1);
    }

    public IMessage NextMessage(int timeout)
    {
      IMessage message = null;
      // A fresh reader is built on each call over the shared stream and abort handle, so the only
      // state kept between calls is the stream position.
      var binaryReader = new AbortableBinaryReader(_inputStream, _abortEvent, timeout);
      byte messageId = binaryReader.ReadByte();
      short size = IPAddress.NetworkToHostOrder(binaryReader.ReadInt16());
      // The whole payload is read before the id is checked, so its bytes are already consumed when
      // an unknown id throws.
      byte[] payload = binaryReader.ReadBytes(size);

      switch (messageId)
      {
        case HandshakeStart.Id:
          message = new HandshakeStart(size, payload);
          break;
        case HandshakeEnd.Id:
          message = new HandshakeEnd(size, payload);
          break;
        case CommandStart.Id:
          message = new CommandStart(size, payload);
          break;
        case CommandConfirm.Id:
          message = new CommandConfirm(size, payload);
          break;
        case CommandEnd.Id:
          message = new CommandEnd(size, payload);
          break;
        case DataPackage.Id:
          message = new DataPackage(size, payload);
          break;
        case DataConfirm.Id:
          message = new DataConfirm(size, payload);
          break;
        case SizeHint.Id:
          message = new SizeHint(size, payload);
          break;
        case DataEnd.Id:
          message = new DataEnd(size, payload);
          break;
        case Notification.Id:
          message = new Notification(size, payload);
          break;
        default:
          Logger.Warn("Unknown APE message id: " + messageId);
          throw new ProtocolException("Unknown APE message id: " + messageId);
      }

      return message;
    }
  }
}
