/*
 * APE message with id 7 that announces an object's total size as a four-byte big-endian integer.
 * Serialize writes the id, a length of 4 and the value. The internal constructor requires exactly
 * four declared bytes and four actual bytes.
 */
using System;
using System.IO;
using Evmetix.Live.Common.Ape.Exceptions;
using System.Net;
using System.Threading;

namespace Evmetix.Live.Common.Ape.Message
{
  internal class SizeHint : IMessage
  {
    public const byte Id = 7;

    private const short _size = sizeof (Int32);
    private readonly int _objectSize;

    public SizeHint(int objectSize)
    {
      _objectSize = objectSize;
    }

    internal SizeHint(short size, byte[] payload)
    {
      if (size != _size)
      {
        Logger.Warn("Invalid length of SizeHint message.");
        throw new ProtocolException("Invalid length of SizeHint message.");
      }
      if (payload.Length != size)
      {
        Logger.Warn("Invalid payload in SizeHint message.");
        throw new ProtocolException("Invalid payload in SizeHint message. Size does not macth payload.");
      }

      // BitConverter reads in host order, and HostToNetworkOrder then swaps on little-endian
      // hosts, the same swap that NetworkToHostOrder makes: the bytes 0x00 0x00 0x04 0x00 give
      // 1024.
      _objectSize = IPAddress.HostToNetworkOrder(BitConverter.ToInt32(payload, 0));
      ProtocolLogger.LogMessageReceived("size hint. Object size = " + _objectSize);
    }

    #region Public methods

    public int Size
    {
      get { return _objectSize; }
    }

    #region IMessage members

    public void Serialize(Stream outputStream, WaitHandle abortEvent, int timeout)
    {
      ProtocolLogger.LogMessageStart("size hint. Object size = " + _objectSize);

      var binaryWriter = new AbortableBinaryWriter(outputStream, abortEvent, timeout);
      binaryWriter.Write(Id);
      byte[] size = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(_size));
      binaryWriter.Write(size);
      // The int overload of HostToNetworkOrder keeps all four bytes, so 1024 goes out as 0x00 0x00
      // 0x04 0x00.
      byte[] objectSize = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(_objectSize));
      binaryWriter.Write(objectSize);

      ProtocolLogger.LogMessageEnd("size hint");
    }

    #endregion

    #endregion
  }
}
