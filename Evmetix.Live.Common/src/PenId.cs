/*
 * Holds a pen serial as one 64-bit number: the upper 32 bits are the manufacturer part and the
 * lower 32 bits are the sequence part. It converts to and from a text form of four dash-separated
 * segments (3-3-3-2 characters) through Base30. Parsing text builds the number, computes a
 * checksum as that number modulo 877 and compares it with the last segment. Wrong lengths or a
 * wrong checksum only clear IsValid, while a wrong segment count or oversized parts throw.
 * Formatting always recomputes the checksum, and equality and hashing look at the number alone, so
 * IsValid never affects them.
 */
using System;
using System.Text;

namespace Evmetix.Live.Common
{
    /// <summary>
    /// Makes easier operating with pen ids
    /// </summary>
    public class PenId
    {
        public static readonly PenId Undefined = new PenId(0);
        public static readonly PenId Invalid = new PenId(115960551024703);
        private const ulong MaxNumericValue = 115960551024703;

        private const ulong ManufacturerMax = 26999;
        private const ulong SequenceMax = 728999999;
        private const ulong ChecksumMod = 877;
        /// <summary>
        /// The only state that is compared, hashed or formatted; each constructor sets it once.
        /// </summary>
        private readonly ulong _numericValue;

        private const int NoOfSerialParts = 4;
        private const int ManufacturerIndex = 0;
        private const int Sequence1Index = 1;
        private const int Sequence2Index = 2;
        private const int ChecksumIndex = 3;
        private const int ManufacturerStringLength = 3;
        private const int SequenceStringLength = 3;
        private const int ChecksumStringLength = 2;

        /// <summary>
        /// Is a value set indicating whether or not this instance of PenId is valid,
        /// </summary>
        /// <remarks>
        /// Note:
        /// IsValid can only be based on information created and distributed by Evmetix.
        /// This means that luck of checksum does not mean the PenId is invalid. At least
        /// not unless some verification service has delivered that information.
        /// </remarks>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Set the pen Id using a string representation
        /// </summary>
        /// <param name="penSerial">A string containing the pen id to assign</param>
        public PenId(string penSerial)
        {
            try
            {
                // Later steps can only clear IsValid; the two fatal cases throw instead of
                // clearing it.
                IsValid = true; // Assume the PenId is valid until proven otherwise
                string[] serialParts = penSerial.Split(new[] {'-'});

                // A missing or extra dash throws because the parts can no longer be mapped to
                // their indexes; for example "AB-CDE-FGH" splits into three parts.
                if (serialParts.Length != NoOfSerialParts)
                {
                    Logger.Warn(String.Format("Invalid pen serial number. penSerial={0}, SerialParts expected={1}, SerialParts actual={2}", penSerial, NoOfSerialParts.ToString(), serialParts.Length.ToString()));
                    throw new ArgumentException(String.Format("Invalid pen serial number. penSerial={0}, SerialParts expected={1}, SerialParts actual={2}", penSerial, NoOfSerialParts.ToString(), serialParts.Length.ToString()));
                }

                // for Pens with normal behavior serial numbers shpould have "correct" length
                var validManufacturerLength = serialParts[ManufacturerIndex].Length == ManufacturerStringLength;
                var validSequence1Length = serialParts[Sequence1Index].Length == SequenceStringLength;
                var validSequence2Length = serialParts[Sequence2Index].Length == SequenceStringLength;
                var validChecksumLength = serialParts[ChecksumIndex].Length == ChecksumStringLength;

                // Wrong lengths are logged and flagged, but parsing continues, so the numeric
                // value is still built.
                if (!validManufacturerLength || !validSequence1Length || !validSequence2Length || !validChecksumLength)
                {
                    Logger.Warn(String.Format("Invalid pen serial number. penSerial={0}, validManufacturerLength={1},validSequence1Length={2},validSequence2Length={3},validChecksumLength={4}", penSerial, validManufacturerLength.ToString(), validSequence1Length.ToString(), validSequence2Length.ToString(), validChecksumLength.ToString()));
                    IsValid = false;
                }

                var manufacturer = new Base30(serialParts[ManufacturerIndex]);
                // The two sequence segments are joined before conversion, and ToString reverses
                // this by splitting the padded six-character text after its third character.
                var sequence = new Base30(serialParts[Sequence1Index] + serialParts[Sequence2Index]);
                var checksum = new Base30(serialParts[ChecksumIndex]);

                // Make sure we don't exceed the maximum 
                if (manufacturer.ToNumber() > uint.MaxValue || sequence.ToNumber() > uint.MaxValue)
                {
                    Logger.Error(String.Format("Invalid pen serial number. Can't convert this pen serial number to numeric representation. Throwing exception. penSerial={0}",penSerial));
                    throw new ArgumentException(String.Format("Invalid pen serial number. Can't convert this pen serial number to numeric representation. penSerial={0}",penSerial));
                }

                // Convert the string representation into a numeric value
                _numericValue = (manufacturer.ToNumber() << 32) + sequence.ToNumber();
                // Worked example: manufacturer 5 and sequence 10 give 5 × 4294967296 + 10 =
                // 21474836490, and 21474836490 mod 877 = 590, which must equal the value of the
                // checksum segment.
                var calculatedChecksum = (ulong)CalculateChecksum(_numericValue);
                // validate checksum
                if (calculatedChecksum != checksum.ToNumber())
                {
                    Logger.Warn("Invalid checksum.");
                    IsValid = false;
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Any ArgumentOutOfRangeException raised while reading or converting the parts is
                // logged and rethrown as ArgumentException, with the original exception kept as
                // the inner exception.
                Logger.Warn("Invalid pen serial number.",ex);
                throw new ArgumentException("Invalid pen serial number.",ex);
            }

        }

        /// <summary>
        /// Set the PenId using a numeric value
        /// </summary>
        /// <param name="penId">A positive number</param>
        public PenId(ulong penId)
        {
            // Values above the limit are kept as given and only flagged invalid, not rejected.
            if (penId > MaxNumericValue)
            {
                Logger.Warn("The penId value is too high.");
                IsValid = false;
            }
            else
            {
                IsValid = true;
            }

            _numericValue = penId;
        }

        /// <summary>
        /// Get a string representation of the current PenId
        /// </summary>
        public override string ToString()
        {
            // Reverses the packing in the string constructor: 21474836490 shifts down to
            // manufacturer 5 and masks to sequence 10.
            var manufacturer = _numericValue >> 32;
            var sequence = _numericValue & uint.MaxValue;
            // The checksum is recomputed from the number, so a serial parsed with a wrong checksum
            // is written back with the computed one.
            var checksum = (ulong)CalculateChecksum(_numericValue);

            var manufacturerString = new Base30(manufacturer).ToString();
            var sequenceString = new Base30(sequence).ToString();
            var checksumString = new Base30(checksum).ToString();

            // Each part is left-padded with 'A' up to its fixed width; a longer part is left as it
            // is, so its segment comes out longer than expected.
            manufacturerString = PadString(manufacturerString, ManufacturerStringLength);
            sequenceString = PadString(sequenceString, SequenceStringLength+ SequenceStringLength);
            checksumString = PadString(checksumString, ChecksumStringLength);

            sequenceString = sequenceString.Insert(3, "-");

            var vendorString = manufacturerString + "-" + sequenceString + "-" + checksumString;
            return vendorString;
        }


        /// <summary>
        /// Get a numeric representation of the current PenId
        /// </summary>
        public ulong ToNumber()
        {
            return _numericValue;
        }


        /// <summary>
        /// Compares whether two pen ids is the same
        /// </summary>
        public override bool Equals(object other)
        {
            var otherPenId = other as PenId;

            if (otherPenId == null)
            {
                return false;
            }

            // Only the number is compared, so two ids with the same value but different IsValid
            // are equal.
            return _numericValue.Equals(otherPenId._numericValue);
        }

        /// <summary>
        /// Compares whether two pen ids is the same
        /// </summary>
        public static bool operator ==(PenId x, PenId y)
        {
            // The ReferenceEquals check makes two nulls equal, and the object casts in the next
            // check avoid calling this operator recursively.
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if ((object)x == null || (object)y == null)
            {
                return false;
            }

            return x._numericValue == y._numericValue;
        }

        /// <summary>
        /// Compares whether two pen ids is the NOT same
        /// </summary>
        public static bool operator !=(PenId x, PenId y)
        {
            return !(x == y);
        }

        public override int GetHashCode()
        {
            // Takes the low 32 bits of the value, so equal values always give equal hashes, as
            // Equals requires.
            return unchecked((int)_numericValue);
        }
        private static int CalculateChecksum(ulong id)
        {
            // The result lies in 0..876, so the cast to int cannot overflow.
            return (int)(id%ChecksumMod);
        }
        private string PadString(string base30String, int length)
        {
            var stringBuilder = new StringBuilder(base30String);
            while (stringBuilder.Length < length)
            {
                stringBuilder.Insert(0, 'A');
            }
            return stringBuilder.ToString();
        }
    }
}
