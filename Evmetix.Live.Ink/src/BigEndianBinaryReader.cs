/*
 * Reads binary data whose multi-byte numbers are stored most significant byte first. Each of the
 * eight numeric overrides fills a buffer of the value's size one byte at a time through
 * ReadExactly, reverses it, and hands it to BitConverter. ReadBytes also reverses its whole
 * result, while ReadBytesSmall returns bytes in stream order.
 */
using System;
using System.IO;

namespace Evmetix.Live.Ink
{
    class BigEndianBinaryReader : BinaryReader
    {
        public BigEndianBinaryReader(Stream stream) : base(stream)
        {
        }

        public BigEndianBinaryReader(Stream input, System.Text.Encoding encoding) : base(input, encoding)
        {
        }

        public override short ReadInt16() 
        {
            // Example: stream bytes 0x01 0x02 become 0x02 0x01 after the reversal, which
            // BitConverter on a little-endian machine reads as 0x0102, or 258.
            byte[] endian = new byte[2];
            // Reads exactly two bytes or throws, so a truncated stream never yields a half-filled
            // value.
            ReadExactly(endian);
            Array.Reverse(endian);
            return BitConverter.ToInt16(endian, 0);
        }
        public override ushort ReadUInt16()
        {
            byte[] endian = new byte[2];
            ReadExactly(endian);
            Array.Reverse(endian);
            return BitConverter.ToUInt16(endian, 0);
        }
        public override int ReadInt32()
        {
            byte[] endian = new byte[4];
            ReadExactly(endian);
            Array.Reverse(endian);
            return BitConverter.ToInt32(endian, 0);
        }
        public override uint ReadUInt32()
        {
            byte[] endian = new byte[4];
            ReadExactly(endian);
            Array.Reverse(endian);
            return BitConverter.ToUInt32(endian, 0);
        }
        public override long ReadInt64()
        {
            byte[] endian = new byte[8];
            ReadExactly(endian);
            Array.Reverse(endian);
            return BitConverter.ToInt64(endian, 0);
        }
        public override ulong ReadUInt64()
        {
            byte[] endian = new byte[8];
            ReadExactly(endian);
            Array.Reverse(endian);
            return BitConverter.ToUInt64(endian, 0);
        }
        public override float ReadSingle()
        {
            byte[] endian = new byte[4];
            ReadExactly(endian);
            Array.Reverse(endian);
            return BitConverter.ToSingle(endian, 0);
        }
        public override double ReadDouble()
        {
            byte[] endian = new byte[8];
            ReadExactly(endian);
            Array.Reverse(endian);
            return BitConverter.ToDouble(endian, 0);
        }

        /// <summary>
        /// The whole array is reversed, so a field read here comes back last byte first; use
        /// ReadBytesSmall to keep the stream's order.
        /// </summary>
        public override byte[] ReadBytes(int nbrOfBytes)
        {
            byte[] endian = new byte[nbrOfBytes];
            this.Read(endian, 0, nbrOfBytes);
            Array.Reverse(endian);
            return endian;
        }

        /// <summary>
        /// Fills the whole buffer, or throws EndOfStreamException when the stream ends first.
        /// </summary>
        private void ReadExactly(byte[] buffer)
        {
            // ReadByte throws EndOfStreamException at the end of the stream, which stops the loop
            // before a partial buffer is returned.
            for (int i = 0; i < buffer.Length; i++)
                buffer[i] = this.ReadByte();
        }

        /// <summary>
        /// Same read as ReadBytes, but without the reversal.
        /// </summary>
        public byte[] ReadBytesSmall(int nbrOfBytes)
        {
            byte[] endian = new byte[nbrOfBytes];
            this.Read(endian, 0, nbrOfBytes);
            return endian;
        }
    }
}
