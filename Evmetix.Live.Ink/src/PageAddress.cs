/*
 * Stores a page address as one 64-bit value split into five bit fields: section (bits 52-63),
 * segment (40-51), shelf (24-39), book (12-23) and page (0-11). The Value setter unpacks the
 * fields, so the cached ints follow every assignment to Value. The string constructor parses a
 * dotted form with four or five parts, packs it with toPageAddressUlong, and lets the fields be
 * read back from the packed value. ToString writes all five fields out, and equality compares only
 * Value. AllPageAddress sets every field below the section to its maximum and prints as wildcards.
 */
using System;
using System.Globalization;

namespace Evmetix.Live.Ink
{
    public class PageAddress
    {
        #region Constants
        /// <summary>
        /// Each constant is the position of a field's lowest bit. A field's width is the gap up to
        /// the next position, and the section takes the top 12 bits.
        /// </summary>
        private const int _seriesBitPos = 52;
        private const int _segmentBitPos = 40;
        private const int _shelfBitPos = 24;
        private const int _bookBitPos = 12;

        /// <summary>
        /// These masks match the shifts above: 12 bits each for series/section, segment, book and
        /// page, and 16 bits for shelf.
        /// </summary>
        private const UInt64 _maskSeries = 0xFFF0000000000000;
        private const UInt64 _maskSegment = 0x000FFF0000000000;
        private const UInt64 _maskShelf = 0x000000FFFF000000;
        private const UInt64 _maskBook = 0x0000000000FFF000;
        private const UInt64 _maskPage = 0x0000000000000FFF;

        /// <summary>
        /// These width limits are applied to each number before it is shifted in
        /// toPageAddressUlong. A part larger than its field keeps only its low bits; for example,
        /// page 4097 becomes 1 (4097 &amp; 4095).
        /// </summary>
        private const int SEGMENT_BITMASK = 4095;
        private const int SHELF_BITMASK = 65535;
        private const int BOOK_BITMASK = 4095;
        private const int PAGE_BITMASK = 4095;
        #endregion Constants

        #region Properties
        private int _section;
        private int _segment;
        private int _shelf;
        private int _book;
        private int _page;
        private ulong _value;
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the PageAddress class using an empty value.
        /// </summary>
        public PageAddress()
        {
            Value = 0;
        }

        /// <summary>
        /// Initializes a new instance of the PageAddress class using a string format of a page address.
        /// </summary>
        /// <param name="pageAddress"></param>
        public PageAddress(String pageAddress)
        {
            // bValid becomes true only when the string has four or five parts that all parse as
            // non-negative ints. Any other input ends in a FormatException.
            bool bValid = false;
            char[] splitter = { '.' };
            string[] pageAddrArr = pageAddress.Split(splitter);

            #region Integrity Check from string argument
            try
            {
                if (pageAddrArr.Length == 4 || pageAddrArr.Length == 5)
                {
                    int count = 0;
                    if (pageAddrArr.Length == 5)
                    {
                        _section = Int32.Parse(pageAddrArr[0]);
                        count++;
                    }
                    else
                        _section = 0;

                    _segment = Int32.Parse(pageAddrArr[count]);
                    _shelf = Int32.Parse(pageAddrArr[count + 1]);
                    _book = Int32.Parse(pageAddrArr[count + 2]);
                    _page = Int32.Parse(pageAddrArr[count + 3]);

                    if (_section >= 0 && _segment >= 0 && _shelf >= 0 && _book >= 0 && _page >= 0)
                        bValid = true;

                    Value = toPageAddressUlong(pageAddress);

                    _section = (int)((Value & _maskSeries) >> _seriesBitPos);
                    _segment = (int)((Value & _maskSegment) >> _segmentBitPos);
                    _shelf = (int)((Value & _maskShelf) >> _shelfBitPos);
                    _book = (int)((Value & _maskBook) >> _bookBitPos);
                    _page = (int)((Value & _maskPage));
                }
                #endregion Integrity Check from string argument
            }
            catch (Exception)
            {
                // Every parse error, including overflow or negative text rejected by Int32.Parse
                // or Convert, is reported as the same FormatException.
                throw new FormatException("Incorrect page address format.");
            }
            if (!bValid)
                throw new FormatException("Incorrect page address format.");
        }
        #endregion Constructors

        /// <summary>
        /// Returns true when the segment field is zero, whatever the other fields hold.
        /// </summary>
        public bool IsStyle()
        {
            return _segment == 0;
        }

        /// <summary>
        /// Reads the parts from the end, so page, book, shelf and segment always come from the last
        /// four. A fifth part is placed in the top 12 bits only when one remains. Convert.ToUInt32
        /// and ToUInt64 throw on negative text, and the caller turns that into a FormatException.
        /// </summary>
        private ulong toPageAddressUlong(String pageaddress)
        {
            char[] splitter = { '.' };
            string[] all = pageaddress.Split(splitter);
            int i = all.Length - 1;
            UInt64 ret = Convert.ToUInt32(all[i--]) & PAGE_BITMASK;
            ret |= (Convert.ToUInt64(all[i--]) & BOOK_BITMASK) << _bookBitPos;
            ret |= (Convert.ToUInt64(all[i--]) & SHELF_BITMASK) << _shelfBitPos;
            ret |= (Convert.ToUInt64(all[i--]) & SEGMENT_BITMASK) << _segmentBitPos;
            if (i >= 0)
                ret |= (Convert.ToUInt64(all[i]) & SEGMENT_BITMASK) << _seriesBitPos;
            return ret;
        }

        #region Accessors
        public ulong Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Every assignment re-derives all five fields, so setting Value alone is enough to
                // change the whole address.
                _value = value;
                _section = (int)((Value & _maskSeries) >> _seriesBitPos);
                _segment = (int)((Value & _maskSegment) >> _segmentBitPos);
                _shelf = (int)((Value & _maskShelf) >> _shelfBitPos);
                _book = (int)((Value & _maskBook) >> _bookBitPos);
                _page = (int)((Value & _maskPage));
            }
        }

        internal int Segment
        {
            get { return _segment; }
        }

        internal int Shelf
        {
            get { return _shelf; }
        }

        internal int Book
        {
            get { return _book; }
        }

        internal int Page
        {
            get { return _page; }
        }
        #endregion Accessors

        public override String ToString()
        {
            return _section.ToString(CultureInfo.InvariantCulture) + "." + _segment.ToString(CultureInfo.InvariantCulture)
                + "." + _shelf.ToString(CultureInfo.InvariantCulture) + "." + _book.ToString(CultureInfo.InvariantCulture) + "." + _page.ToString(CultureInfo.InvariantCulture);
        }

        public static bool operator !=(PageAddress x, PageAddress y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Two nulls or the same instance are equal, and a null is never equal to a non-null
        /// address. Otherwise, two addresses are equal when their packed Value matches.
        /// </summary>
        public static bool operator ==(PageAddress x, PageAddress y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return false;
            return (x.Value == y.Value);
        }
    }

    public class AllPageAddress : PageAddress
    {
        public AllPageAddress()
            : base()
        {
            // Leaves the section at 0 and sets segment to 4095, shelf to 65535, book to 4095 and
            // page to 4095.
            Value = 0x000FFFFFFFFFFFFF; // Maximum value for all using 52 bits.
        }

        /// <summary>
        /// Prints four wildcard parts instead of the base class's numeric five-part form.
        /// </summary>
        public override String ToString()
        {
            return "*.*.*.*";
        }
    }
}
