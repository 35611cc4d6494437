using System;

namespace Evmetix.Live.Ink
{
    /// <summary>
    /// This BitArray class should be used when as an IND file section consists of many bit-coded
    /// values within several bytes.
    /// </summary>
    class BitArray
    {
        private ulong fValue;

        /// <summary>
        /// Constructor for BitArray
        /// </summary>
        /// <param name="fValue">Raw value containing bit-coded values e.g. read from file</param>
        internal BitArray(ulong fValue)
        {
            this.fValue = fValue;
        }

        /// <summary>
        /// Constructor for BitArray
        /// </summary>
        /// <param name="fValue">Raw value containing bit-coded values e.g. read from file</param>
        internal BitArray(uint fValue)
        {
            this.fValue = (ulong)fValue;
        }

        /// <summary>
        /// Complete fValue member
        /// </summary>
        internal ulong Value
        {
            get { return fValue; }
        }

        /// <summary>
        /// Set bit values for given bit-range
        /// </summary>
        /// <param name="startBit">Start of bit-range, starting with bit number 0</param>
        /// <param name="stopBit">Stop of bit-range, should be greater than startBit</param>
        /// <param name="bitValue">Bit value</param>
        internal void SetBits(int startBit, int stopBit, ulong bitValue)
        {
            if (bitValue != ~0UL && bitValue != (bitValue & ((i64 << ((stopBit - startBit + 1) & 0x3F)) - 1)))
            {
                throw new ArgumentException("BitArray - bit value overflow");
            }

            if (startBit > stopBit || startBit > 63 || stopBit > 63)
            {
                throw new ArgumentException("BitArray - Invalid bit number");
            }

            ulong value = bitValue;
            ulong mask = ~(((i64 << ((stopBit - startBit + 1) & 0x3F)) - 1) << startBit);

            value <<= startBit;
            value &= ~mask;

            fValue &= mask;
            fValue |= value;
        }

        /// <summary>
        /// Get bit value for given bit-range
        /// </summary>
        /// <param name="startBit">Start of bit-range, starting with bit number 0</param>
        /// <param name="stopBit">Stop of bit value, should be greater than startBit</param>
        internal uint GetBits(int startBit, int stopBit)
        {
            if (stopBit - startBit > 32)
            {
                throw new ArgumentException("Start bit and end bit will not create UInt32");
            }

            if (startBit > stopBit || startBit > 63 || stopBit > 63)
            {
                throw new ArgumentException("Start bit and end bit will not create UInt32");
            }

            ulong mask =  ((i64 << ((stopBit - startBit + 1) & 0x3F)) - 1) << startBit;
            ulong value = (fValue & mask);

            return (uint)(value >> startBit);
        }

        static private ulong i64 = 1;
    }
}
