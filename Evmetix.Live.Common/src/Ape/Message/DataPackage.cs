/*
 * APE message with id 5 that carries up to 1024 raw data bytes. The payload follows the id and a
 * big-endian length equal to the byte count. The public constructor wraps data to send, and the
 * internal one validates a received payload before keeping it.
 */
using System;
using System.IO;
using Evmetix.Live.Common.Ape.Exceptions;
using System.Net;
using System.Threading;

namespace Evmetix.Live.Common.Ape.Message
{
  internal class DataPackage : IMessage
  {
    public const byte Id = 5;

    /// <summary>
    /// Both constructors apply this limit, and it also keeps the length within the range of a
    /// short.
    /// </summary>
    public const int MaximumPackageSize = 1024;

    private readonly byte[] _payload;

    private readonly short _size = 1;

    public DataPackage(byte[] payload)
    {
      if (payload.Length > MaximumPackageSize)
      {
        Logger.Warn("Invalid payload size DataPackage message.");
        throw new ProtocolException(
          "Invalid payload size DataPackage message. Size is greater than maximum allowed packet size.");
      }

      // The cast cannot overflow because the length is at most 1024 here.
      _size = (short) payload.Length;
      // The caller's array is stored, not copied, so changing it afterwards changes what Serialize
      // writes.
      _payload = payload;
    }

    internal DataPackage(short size, byte[] payload)
    {
      // A received package must hold at least one byte and at most MaximumPackageSize bytes, and
      // the array length must equal the declared size.
      if (size < 1)
      {
        Logger.Warn("Invalid length of DataPackage message.");
        throw new ProtocolException("Invalid length of DataPackage message.");
      }
      if (payload.Length != size)
      {
        Logger.Warn("Invalid payload in DataPackage message.");
        throw new ProtocolException("Invalid payload in DataPackage message. Size does not match payload.");
      }
      if (payload.Length > MaximumPackageSize)
      {
        Logger.Warn("Invalid payload size DataPackage message.");
        throw new ProtocolException(
          "Invalid payload size DataPackage message. Size is greater than maximum allowed packet size.");
      }

      _size = size;
      _payload = payload;
      ProtocolLogger.LogMessageReceived("data package. Size = " + _size);
    }

    #region Public methods

    public byte[] PayLoad
    {
      get { return _payload; }
    }

    public short Size
    {
      get { return _size; }
    }

    #region IMessage members

    public void Serialize(Stream outputStream, WaitHandle abortEvent, int timeout)
    {
      ProtocolLogger.LogMessageStart("data package. Size = " + _size);

      var binaryWriter = new AbortableBinaryWriter(outputStream, abortEvent, timeout);
      binaryWriter.Write(Id);
      byte[] size = System.BitConverter.GetBytes(IPAddress.HostToNetworkOrder(_size));
      binaryWriter.Write(size);
      binaryWriter.Write(_payload);

      ProtocolLogger.LogMessageEnd("data package");
    }

    #endregion

    #endregion
  }
}
