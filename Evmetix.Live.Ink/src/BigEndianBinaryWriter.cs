/*
 * Writes binary data with multi-byte numbers stored most significant byte first. Each of the eight
 * numeric overrides takes the value's bytes from BitConverter, reverses them in place and writes
 * the array through the base byte-array writer. Types without an override here keep the base
 * BinaryWriter encoding.
 */
using System;
using System.IO;

namespace Evmetix.Live.Ink
{
    class BigEndianBinaryWriter : BinaryWriter
    {
        public BigEndianBinaryWriter()
            : base()
        {

        }
        public BigEndianBinaryWriter(Stream output)
            : base(output)
        {

        }
        public BigEndianBinaryWriter(Stream output, System.Text.Encoding encoding)
            : base(output, encoding)
        {

        }
        public override void Write(short value)
        {
            // GetBytes returns exactly as many bytes as the type's size, so the reversal range
            // below covers the whole array.
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes, 0, 2);
            // base.Write(byte[]) writes the array as it is; it does not route back through these
            // numeric overrides.
            base.Write(bytes);
        }
        public override void Write(ushort value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes, 0, 2);
            base.Write(bytes);
        }
        public override void Write(int value)
        {
            // Example: the value 1 comes from GetBytes as 01 00 00 00 on a little-endian machine
            // and is written as 00 00 00 01.
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes, 0, 4);
            base.Write(bytes);
        }
        public override void Write(uint value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes, 0, 4);
            base.Write(bytes);
        }
        public override void Write(long value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes, 0, 8);
            base.Write(bytes);
        }
        public override void Write(ulong value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes, 0, 8);
            base.Write(bytes);
        }
        public override void Write(float value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes, 0, 4);
            base.Write(bytes);
        }
        public override void Write(double value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes, 0, 8);
            base.Write(bytes);
        }
    }
}
