/*
 * APE message with id 0 that opens a handshake; its payload is just the four-byte magic constant
 * and carries no other data. Serialize writes the id, a big-endian length of 4 and the magic.
 */
using System.IO;
using Evmetix.Live.Common.Ape.Exceptions;
using System.Linq;
using System.Net;
using System.Threading;

namespace Evmetix.Live.Common.Ape.Message
{
  internal class HandshakeStart : IMessage
  {
    public const byte Id = 0;
    private readonly byte[] _magic = new byte[] {0xFA, (byte) 'W', (byte) 'Z', 0xAB};

    public HandshakeStart()
    {}

    internal HandshakeStart(short size, byte[] payload)
    {
      // The declared size must be 4 before the payload is compared.
      if (size != _magic.Length)
      {
        Logger.Warn("Invalid length of handshake message.");
        throw new ProtocolException("Invalid length of handshake message.");
      }

      // SequenceEqual compares the whole array, so extra or missing bytes also fail the check.
      if (!payload.SequenceEqual(_magic))
      {
        Logger.Warn("Invalid magic in handshake message.");
        throw new ProtocolException("Invalid magic in handshake message.");
      }
      ProtocolLogger.LogMessageReceived("handshake start");
    }

    #region IMessage members

    public void Serialize(Stream outputStream, WaitHandle abortEvent, int timeout)
    {
      ProtocolLogger.LogMessageStart("handshake start");

      var binaryWriter = new AbortableBinaryWriter(outputStream, abortEvent, timeout);
      binaryWriter.Write(Id);
      // The int length is cast to short to match the 16-bit header field.
      byte[] size = System.BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short) _magic.Length));
      binaryWriter.Write(size);
      binaryWriter.Write(_magic);

      ProtocolLogger.LogMessageEnd("handshake start");
    }

    #endregion
  }
}
