/*
 * APE message with id 2 that opens a Get, Delete or Put command on a named object. The payload is
 * the command byte, then the object id in UTF-8, then a zero terminator. _size always holds that
 * payload length, so Serialize can write it in the big-endian header. The public constructor
 * computes the size from the id, and the internal one checks a received payload and decodes it.
 */
using System;
using System.IO;
using System.Net;
using Evmetix.Live.Common.Ape.Exceptions;
using System.Threading;

namespace Evmetix.Live.Common.Ape.Message
{
  internal class CommandStart : IMessage
  {
    public const byte Id = 2;

    private const short _apeCommandIdSize = sizeof (byte);
    private const short _apeNullTerminatorSize = sizeof (byte);
    /// <summary>
    /// One command byte, at least one object id byte and the terminator.
    /// </summary>
    private const short _apeMinimalCommandStartMessageSize = 3;

    public readonly CommandId _commandId;
    private readonly string _objectId = "";
    private readonly short _size;

    public CommandStart(CommandId commandId, string objectId)
    {
      // Empty ids are refused, which keeps the sent size at 3 or more, the minimum that the
      // parsing constructor accepts.
      if (objectId.Length < 1)
      {
        Logger.Warn("Invalid objectId in CommandStart message.");
        throw new ProtocolException("Invalid objectId in CommandStart message. Object id cannot be empty.");
      }

      _size = _apeCommandIdSize;
      // This is a UTF-8 byte count, not a character count: for "abc" the size becomes 1 + 3 + 1 =
      // 5, and each non-ASCII character adds more than one byte.
      _size += (short) new System.Text.UTF8Encoding().GetByteCount(objectId);
      _size += _apeNullTerminatorSize;
      _commandId = commandId;
      _objectId = objectId;
    }

    internal CommandStart(short size, byte[] payload)
    {
      if (size < _apeMinimalCommandStartMessageSize)
      {
        Logger.Warn("Invalid length of CommandStart message.");
        throw new ProtocolException("Invalid length of CommandStart message.");
      }

      if (payload.Length != size)
      {
        Logger.Warn("Invalid payload in CommandStart message.");
        throw new ProtocolException("Invalid payload in CommandStart message. Size does not macth payload.");
      }

      // The last byte must be the terminator; it is not part of the decoded id.
      if (payload[size - 1] != 0)
      {
        Logger.Warn("Invalid payload in CommandStart message.");
        throw new ProtocolException("Invalid payload in CommandStart message. object is not null terminated.");
      }

      bool valid;
      switch (payload[0])
      {
        case (byte) CommandId.Get:
        case (byte) CommandId.Delete:
        case (byte) CommandId.Put:
          valid = true;
          break;
        default:
          valid = false;
          break;
      }

      if (!valid)
      {
        Logger.Warn("Invalid command id in CommandStart message.");
        throw new ProtocolException("Invalid command id in CommandStart message.");
      }
      _size = size;
      _commandId = (CommandId) payload[0];
      // The id is every byte between the command byte and the terminator, so a size of 5 yields
      // the three bytes at offsets 1 to 3.
      byte[] objectIdBytes = new byte[size - (_apeCommandIdSize + _apeNullTerminatorSize)];
      Buffer.BlockCopy(payload, 1, objectIdBytes, 0, size - (_apeCommandIdSize + _apeNullTerminatorSize));
      var textDecoder = new System.Text.UTF8Encoding();
      string objectId = textDecoder.GetString(objectIdBytes);
      _objectId = objectId;
      ProtocolLogger.LogMessageReceived("command start. Command Id = " + _commandId + " Object Id = " + _objectId);
    }

    #region Public methods

    public CommandId CommandId
    {
      get { return _commandId; }
    }

    public string ObjectId
    {
      get { return _objectId; }
    }

    #region IMessage members

    public void Serialize(Stream outputStream, WaitHandle abortEvent, int timeout)
    {
      ProtocolLogger.LogMessageStart("command start. Command Id = " + _commandId + " Object Id = " + _objectId);

      var binaryWriter = new AbortableBinaryWriter(outputStream, abortEvent, timeout);
      binaryWriter.Write(Id);
      byte[] size = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(_size));
      binaryWriter.Write(size);
      binaryWriter.Write((byte) _commandId);

      var textEncoder = new System.Text.UTF8Encoding();
      byte[] objectIdBytes = textEncoder.GetBytes(_objectId);
      binaryWriter.Write(objectIdBytes);
      // The terminator is written after the id bytes, so the bytes that follow the header add up
      // to _size.
      binaryWriter.Write((byte) 0);

      ProtocolLogger.LogMessageEnd("command start");
    }

    #endregion

    #endregion
  }
}
