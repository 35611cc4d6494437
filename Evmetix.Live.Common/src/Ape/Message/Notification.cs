/*
 * APE message with id 9 whose size and payload are kept exactly as received, without checks, and
 * exposed through read-only properties; only the internal constructor that the Deserializer uses
 * creates it.
 */
using System.IO;
using System.Threading;

namespace Evmetix.Live.Common.Ape.Message
{
  internal class Notification : IMessage
  {
    public const byte Id = 9;

    private short size;
    private byte[] payload;

    internal Notification(short size, byte[] payload)
    {
      this.size = size;
      this.payload = payload;
    }

    public short Size
    {
      get { return size; }
    }

    public byte[] Payload
    {
      get { return payload; }
    }

    #region IMessage members

    public void Serialize(Stream outputStream, WaitHandle abortEvent, int timeout)
    {}

    #endregion
  }
}
