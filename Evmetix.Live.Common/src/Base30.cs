/*
 * Converts between an unsigned 64-bit number and a base-30 string. The alphabet has capital
 * letters and the digits 2 to 9, leaving out I, L, O, V, 0 and 1. The value is fixed at
 * construction from either form and read back through ToString or ToNumber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Evmetix.Live.Common
{
    class Base30
    {
        /// <summary>
        /// A character's position in this list is its digit value, so 'A' is 0, 'Z' is 21 and '9'
        /// is 29.
        /// </summary>
        static private readonly List<char> Base30Chars = new List<char>(new char[]{ 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'J', 'K', 'M', 'N', 'P', 'Q', 'R', 'S', 'T', 'U', 'W', 'X', 'Y', 'Z', '2', '3', '4', '5', '6', '7', '8', '9' });
        private const int Base = 30;
        private readonly UInt64 _numericValue;

        public Base30(UInt64 value)
        {
            _numericValue = value;
        }

        public Base30(string value)
        {
            UInt64 num = 0;

            // The leftmost character is the most significant: "BA" gives 1*30^1 + 0*30^0 = 30.
            // Lookup is case-sensitive, so lowercase letters are rejected, and leading 'A's add
            // nothing.
            int exponent = value.Length - 1;

            if (0 == value.Length)
            {
                Logger.Warn("Invalid Base30 format of string.");
                throw (new ArgumentOutOfRangeException(String.Format("Invalid Base30 format of string.")));
            }

            foreach (var nValue in value.Select(c => Base30Chars.IndexOf(c)))
            {
                if (-1 == nValue)
                {
                    Logger.Warn("Invalid Base30 format of string.");
                    throw (new ArgumentOutOfRangeException(String.Format("Invalid Base30 format of string.")));
                }
                try
                {
                    // The checked block makes a sum past UInt64.MaxValue throw instead of
                    // wrapping, and that overflow becomes an ArgumentOutOfRangeException.
                    num = checked(num + ((UInt64) nValue*(UInt64) Math.Pow(Base, exponent)));
                }
                catch (OverflowException)
                {
                    Logger.Warn("Invalid Base30 format of string.");
                    throw (new ArgumentOutOfRangeException(String.Format("Base30 string value too large.")));
                }
                exponent--;
            }
            _numericValue = num;
        }

        public override string ToString()
        {
            var stringRet = new StringBuilder();
            
            UInt64 quotinent = _numericValue;
            // Digits come out least significant first and are inserted at the front: 30 gives
            // remainder 0 ('A'), then quotient 1 gives 'B', so "BA". Zero yields "A", never an
            // empty string.
            while (quotinent >= Base)
            {
                var nRem = (int) (quotinent%Base);
                stringRet.Insert(0, Base30Chars[nRem]);
                quotinent /= Base;
            }
            stringRet.Insert(0, Base30Chars[(int) quotinent]);

            return stringRet.ToString();
        }

        public UInt64 ToNumber()
        {
            return _numericValue;
        }
    }
}
