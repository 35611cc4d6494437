/*
 * APE message with id 4 that reports the final status of a command as a single byte. Serialize
 * writes the id, a big-endian length and the status. The internal constructor accepts only a
 * declared length of 1 that is backed by a one-byte payload.
 */
using System;
using System.IO;
using Evmetix.Live.Common.Ape.Exceptions;
using System.Net;
using System.Threading;

namespace Evmetix.Live.Common.Ape.Message
{
  internal class CommandEnd : IMessage
  {
    public const byte Id = 4;

    private const short _size = 1;

    private readonly StatusCode _status;

    public CommandEnd(StatusCode status)
    {
      _status = status;
    }

    internal CommandEnd(short size, byte[] payload)
    {
      if (size != 1)
      {
        Logger.Warn("Invalid length of CommandEnd message.");
        throw new ProtocolException("Invalid length of CommandEnd message.");
      }
      if (payload.Length != size)
      {
        Logger.Warn("Invalid payload in CommandEnd message.");
        throw new ProtocolException("Invalid payload in CommandEnd message. Size does not macth payload.");
      }

      // Any byte value is accepted here, including values that have no named StatusCode member.
      _status = (StatusCode) payload[0];
      ProtocolLogger.LogMessageReceived("command end. Status = " + _status);
    }

    #region Public methods

    public StatusCode StatusCode
    {
      get { return _status; }
    }

    #region IMessage members

    public void Serialize(Stream outputStream, WaitHandle abortEvent, int timeout)
    {
      ProtocolLogger.LogMessageStart("command end. Status = " + _status);

      var binaryWriter = new AbortableBinaryWriter(outputStream, abortEvent, timeout);
      binaryWriter.Write(Id);
      // HostToNetworkOrder makes the length big-endian, so the constant 1 is written as the bytes
      // 0x00 0x01 on any host.
      byte[] size = System.BitConverter.GetBytes(IPAddress.HostToNetworkOrder(_size));
      binaryWriter.Write(size);
      binaryWriter.Write((byte) _status);

      ProtocolLogger.LogMessageEnd("command end");
    }

    #endregion

    #endregion
  }
}
