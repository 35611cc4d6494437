/*
 * APE message with id 3 that carries one status byte. On the wire it is the id byte, then a
 * two-byte big-endian length that is always 1, then the status. The public constructor builds one
 * for sending, and the internal one parses a received payload for the Deserializer.
 */
using System;
using System.IO;
using Evmetix.Live.Common.Ape.Exceptions;
using System.Net;
using System.Threading;

namespace Evmetix.Live.Common.Ape.Message
{
  internal class CommandConfirm : IMessage
  {
    public const byte Id = 3;

    private const short _size = 1;

    private readonly StatusCode _status;

    public CommandConfirm(StatusCode status)
    {
      _status = status;
    }

    internal CommandConfirm(short size, byte[] payload)
    {
      // The declared length is checked before the array, so a wrong header fails with a
      // ProtocolException before any byte is read.
      if (size != 1)
      {
        Logger.Warn("Invalid length of CommandStart message.");
        throw new ProtocolException("Invalid length of CommandStart message.");
      }
      if (payload.Length != size)
      {
        Logger.Warn("Invalid payload in CommandStart message.");
        throw new ProtocolException("Invalid payload in CommandStart message. Size does not match payload.");
      }

      // The byte is cast as is, so values outside the named members survive as plain numbers.
      _status = (StatusCode) payload[0];
      ProtocolLogger.LogMessageReceived("command confirm. Status = " + _status);
    }

    #region Public methods

    public StatusCode StatusCode
    {
      get { return _status; }
    }

    #region IMessage members

    public void Serialize(Stream outputStream, WaitHandle abortEvent, int timeout)
    {
      ProtocolLogger.LogMessageStart("command confirm. Status = " + _status);

      var binaryWriter = new AbortableBinaryWriter(outputStream, abortEvent, timeout);
      binaryWriter.Write(Id);
      byte[] size = System.BitConverter.GetBytes(IPAddress.HostToNetworkOrder(_size));
      binaryWriter.Write(size);
      binaryWriter.Write((byte) _status);

      ProtocolLogger.LogMessageEnd("command confirm");
    }

    #endregion

    #endregion
  }
}
