/*
 * APE handshake reply with id 1, whose six-byte payload is a four-byte magic constant followed by
 * the major and minor version bytes. Serialize writes the id, a big-endian length of 6 and those
 * bytes. The internal constructor checks the declared length and the magic before it reads the
 * versions.
 */
using System.IO;
using Evmetix.Live.Common.Ape.Exceptions;
using System.Linq;
using System.Net;
using System.Threading;

namespace Evmetix.Live.Common.Ape.Message
{
  internal class HandshakeEnd : IMessage
  {
    public const byte Id = 1;

    /// <summary>
    /// Four magic bytes plus one byte each for the major and minor version.
    /// </summary>
    private const short _messageSize = 6;

    private readonly byte _minorVersion;
    private readonly byte[] _magic = new byte[] {0xFA, (byte) 'W', (byte) 'Z', 0xAB};
    /// <summary>
    /// The initial value 1 is replaced in both constructors.
    /// </summary>
    private readonly byte _majorVersion = 1;

    public HandshakeEnd(byte majorVersion, byte minorVersion)
    {
      _majorVersion = majorVersion;
      _minorVersion = minorVersion;
    }

    internal HandshakeEnd(short size, byte[] payload)
    {
      if (size != _messageSize)
      {
        Logger.Warn("Invalid length of handshake message.");
        throw new ProtocolException("Invalid length of handshake message.");
      }

      // The BinaryReader walks the payload in order: bytes 0 to 3 are the magic, byte 4 is the
      // major version and byte 5 is the minor version.
      var payloadReader = new BinaryReader(new MemoryStream(payload));
      byte[] magic = payloadReader.ReadBytes(_magic.Length);
      // A mismatch in any of the four bytes fails the handshake with a ProtocolException.
      if (!magic.SequenceEqual(_magic))
      {
        Logger.Warn("Invalid magic in handshake message.");
        throw new ProtocolException("Invalid magic in handshake message.");
      }
      _majorVersion = payloadReader.ReadByte();
      _minorVersion = payloadReader.ReadByte();
      ProtocolLogger.LogMessageReceived("handshake end. Major version = " + _majorVersion + " Minor version = " +
                                        _minorVersion);
    }

    public byte MajorVersion
    {
      get { return _majorVersion; }
    }

    public byte MinorVersion
    {
      get { return _minorVersion; }
    }

    #region IMessage members

    public void Serialize(Stream outputStream, WaitHandle abortEvent, int timeout)
    {
      ProtocolLogger.LogMessageStart("handshake end. Major version = " + _majorVersion + " Minor version = " +
                                     _minorVersion);

      var binaryWriter = new AbortableBinaryWriter(outputStream, abortEvent, timeout);
      binaryWriter.Write(Id);
      byte[] size = System.BitConverter.GetBytes(IPAddress.HostToNetworkOrder(_messageSize));
      binaryWriter.Write(size);
      binaryWriter.Write(_magic);
      binaryWriter.Write(_majorVersion);
      binaryWriter.Write(_minorVersion);

      ProtocolLogger.LogMessageEnd("handshake end");
    }

    #endregion
  }
}
