using System;
using System.Linq;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// Use PageAddress class to parse the address of Evmetix surface into its parts.
    /// Address can be in one of the following format:
    ///   - encrypted
    ///   - segment.shelf.book.page
    ///   - section.segment.shelf.book.page
    /// </summary>
    /// <remarks>
    /// Use * to get all shelfs on a segment, all books on a shelf, etc.
    /// </remarks>
    public class PageAddress
    {
        internal static readonly int AllId = -1;
        internal static readonly string EncryptedId = "encrypted";
        internal static readonly string Asterisk = "*";

        protected readonly int EvmetixBook = 1;
        protected readonly int EvmetixShelf = 2;
        protected readonly int EvmetixSegment = 3;
        protected readonly int EvmetixSection = 4;
        protected readonly int EvmetixPage = 0;

        int[] _ap = { -1, -1, -1, -1, 0 };

        bool _encrypted = false;
        bool _useSection = false;


        /// <summary>
        /// Constructor. Parses address string.
        /// </summary>
        /// <param name="addresses">Address string</param>
        public PageAddress(string addresses)
        {
            Parse(addresses);
        }

        private PageAddress()
        {
        }

        /// <summary>
        /// Address that includes all regular addresses
        /// </summary>
        public static PageAddress AllRegularAddress
        {
            get { return new PageAddress(); }
        }

        /// <summary>
        /// Address that includes enrypted addresses
        /// </summary>
        public static PageAddress AllEncryptedAddress
        {
            get { return new PageAddress() { _encrypted = true }; }
        }

        /// <summary>
        /// Section part of the address (or 0 if not present)
        /// </summary>
        public int Section
        {
            get { return _ap[EvmetixSection]; }
            set { _ap[EvmetixSection] = value; }
        }

        /// <summary>
        /// Segment part of the address (or -1 if not present)
        /// </summary>
        public int Segment
        {
            get { return _ap[EvmetixSegment]; }
            set { _ap[EvmetixSegment] = value; }
        }

        /// <summary>
        /// Shelf part of the address (or -1 if not present)
        /// </summary>
        public int Shelf
        {
            get { return _ap[EvmetixShelf]; }
            set { _ap[EvmetixShelf] = value; }
        }

        /// <summary>
        /// Book part of the address (or -1 if not present)
        /// </summary>
        public int Book
        {
            get { return _ap[EvmetixBook]; }
            set { _ap[EvmetixBook] = value; }
        }

        /// <summary>
        /// Page part of the address (or -1 if not present)
        /// </summary>
        public int Page
        {
            get { return _ap[EvmetixPage]; }
            set { _ap[EvmetixPage] = value; }
        }

        /// <summary>
        /// Indicates if Page address contains Section part (is 5 number address).
        /// </summary>
        public bool UseSection
        {
            get { return _useSection; }
            set { _useSection = value; }
        }

        /// <summary>
        /// Returns string representation of the address.
        /// </summary>
        /// <returns>String representation of the address</returns>
        public override string ToString()
        {
            // encrypted
            if (_encrypted == true)
            {
                return EncryptedId;
            }
            
            string result = string.Format("{0}.{1}.{2}.{3}",
                _ap[EvmetixSegment], _ap[EvmetixShelf], _ap[EvmetixBook],
             _ap[EvmetixPage]);

            if (UseSection)
            {
                result = string.Format("{0}.{1}", _ap[EvmetixSection], result);
            }

            result = result.Replace("-1", "*");
            return result;
        }

        /// <summary>
        /// Check if this address includes another address.
        /// It is used for matching pen requests against surface requests:
        /// pen request address can include surface request address.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public bool Includes(PageAddress address)
        {
            if (_encrypted != address._encrypted)
                return false;
            for (int i = EvmetixSection; i >= 0; i--)
            {
                if (_ap[i] != address._ap[i] && _ap[i] != AllId)
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsEqual(PageAddress address)
        {
            if (_encrypted == address._encrypted && _encrypted == true)
                return true;
            if (_encrypted != address._encrypted)
                return false;
            if (_ap[EvmetixSection] == address._ap[EvmetixSection] &&
                _ap[EvmetixSegment] == address._ap[EvmetixSegment] &&
                _ap[EvmetixShelf] == address._ap[EvmetixShelf] &&
                _ap[EvmetixBook] == address._ap[EvmetixBook] &&
                _ap[EvmetixPage] == address._ap[EvmetixPage])
                    return true;

            return false;
        }

        private void Parse(string address)
        {
            if (address == EncryptedId)
            {
                _encrypted = true;
                return;
            }

            string[] ap = address.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            int length = ap.Length;
            if (length != 5 && length != 4)
            {
                throw new FormatException("Format of address is not correct");
            }

            _useSection = length == 5;
            ap = ap.Reverse().ToArray();
            for (int i = 0; i < length; i++)
            {
                try
                {
                    _ap[i] = int.Parse(ap[i]);
                    if (_ap[i] < 0)
                    {
                        throw new FormatException("Format of address is not correct.");
                    }
                }
                catch (Exception)
                {
                    if (ap[i] != Asterisk)
                    {
                        throw;
                    }
                    _ap[i] = AllId;
                }
            }

            bool allFound = false;
            for (int i = EvmetixSection; i >= 0; i--)
            {
                if (allFound && _ap[i] != AllId)
                {
                    throw new FormatException("Format of address is not correct.");
                }
                if (_ap[i] == AllId)
                {
                    allFound = true;
                }
            }
        }
    }
}
