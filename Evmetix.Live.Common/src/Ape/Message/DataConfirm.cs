/*
 * APE message with id 6 that acknowledges data with a one-byte status. Its layout is the id, then
 * a big-endian length fixed at 1, then the status byte. A received payload is rejected unless both
 * the declared length and the array length are 1.
 */
using System;
using System.IO;
using Evmetix.Live.Common.Ape.Exceptions;
using System.Net;
using System.Threading;

namespace Evmetix.Live.Common.Ape.Message
{
  internal class DataConfirm : IMessage
  {
    public const byte Id = 6;

    private const short _size = 1;

    private readonly StatusCode _status;

    public DataConfirm(StatusCode status)
    {
      _status = status;
    }

    internal DataConfirm(short size, byte[] payload)
    {
      if (size != 1)
      {
        Logger.Warn("Invalid length of DataConfirm message.");
        throw new ProtocolException("Invalid length of DataConfirm message.");
      }
      if (payload.Length != size)
      {
        Logger.Warn("Invalid payload in DataConfirm message.");
        throw new ProtocolException("Invalid payload in DataConfirm message. Size does not macth payload.");
      }

      // No range check is made on the byte, so any byte value becomes a StatusCode.
      _status = (StatusCode) payload[0];
      ProtocolLogger.LogMessageReceived("data confirm. Status = " + _status);
    }

    #region Public methods

    public StatusCode StatusCode
    {
      get { return _status; }
    }

    #region IMessage members

    public void Serialize(Stream outputStream, WaitHandle abortEvent, int timeout)
    {
      ProtocolLogger.LogMessageStart("data confirm. Status = " + _status);

      var binaryWriter = new AbortableBinaryWriter(outputStream, abortEvent, timeout);
      binaryWriter.Write(Id);
      // Writes the size as two bytes in network order, 0x00 0x01.
      byte[] size = System.BitConverter.GetBytes(IPAddress.HostToNetworkOrder(_size));
      binaryWriter.Write(size);
      binaryWriter.Write((byte) _status);

      ProtocolLogger.LogMessageEnd("data confirm");
    }

    #endregion

    #endregion
  }
}
