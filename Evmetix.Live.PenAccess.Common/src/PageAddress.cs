using System;
using System.Linq;

namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// Structure holding attributes that identifies a page.
    /// </summary>
    public class PageAddress
    {
        internal static readonly int AllId = -1;
        internal static readonly string EncryptedId = "encrypted";
        internal static readonly string Asterisk = "*";
        protected readonly int EvmetixBook = 1;
        protected readonly int EvmetixPage;
        protected readonly int EvmetixSection = 4;
        protected readonly int EvmetixSegment = 3;
        protected readonly int EvmetixShelf = 2;
        private bool _encrypted;
        private int[] _ap = new int[5] { -1, -1, -1, -1, 0 };
        private bool _useSection;

        /// <summary>
        /// Constructs a completely initiated instance.
        /// </summary>
        /// <param name="addresses"> Page represented represented in a string on the form Section.Segment.Shelf.Book.Page where all members are integers.</param>
        public PageAddress(string addresses)
        {
            Parse(addresses);
        }

        private PageAddress()
        {
        }

        /// <summary>
        /// Construct instance that identifies all pages.
        /// </summary>
        public static PageAddress AllRegularAddress
        {
            get
            {
                var returnValue = new PageAddress();
                return returnValue;
            }
        }

        /// <summary>
        /// Constructs an instance that identifies all encrypted pages.
        /// </summary>
        public static PageAddress AllEncryptedAddress
        {
            get
            {
                var returnValue = new PageAddress();
                returnValue._encrypted = true;
                return returnValue;
            }
        }

        /// <summary>
        /// Returns or sets the section of the instance.
        /// </summary>
        public int Section
        {
            get
            {
                return _ap[EvmetixSection];
            }
            set
            {
                _ap[EvmetixSection] = value;
            }
        }

        /// <summary>
        /// Returns or sets the segment of the instance.
        /// </summary>
        public int Segment
        {
            get
            {
                return _ap[EvmetixSegment];
            }
            set
            {
                _ap[EvmetixSegment] = value;
            }
        }

        /// <summary>
        /// Returns or sets the shelf of the instance.
        /// </summary>
        public int Shelf
        {
            get
            {
                return _ap[EvmetixShelf];
            }
            set
            {
                _ap[EvmetixShelf] = value;
            }
        }

        /// <summary>
        /// Returns or sets the book of the instance.
        /// </summary>
        public int Book
        {
            get
            {
                return _ap[EvmetixBook];
            }
            set
            {
                _ap[EvmetixBook] = value;
            }
        }

        /// <summary>
        /// Returns or sets the page of the instance.
        /// </summary>
        public int Page
        {
            get
            {
                return _ap[EvmetixPage];
            }
            set
            {
                _ap[EvmetixPage] = value;
            }
        }

        /// <summary>
        /// Returns or sets if the section is used in the toString or not.
        /// </summary>
        public bool UseSection
        {
            get
            {
                return _useSection;
            }
            set
            {
                _useSection = value;
            }
        }

        /// <summary>
        /// A string representation of the instance.
        /// </summary>
        /// <returns>An address represented in a string on the form Section.Segment.Shelf.Book.Page where all members are integers.</returns>
        public override string ToString()
        {
            if (_encrypted)
            {
                return EncryptedId;
            }
            else
            {
                var returnValue = String.Format("{0}.{1}.{2}.{3}", _ap[EvmetixSegment], _ap[EvmetixShelf], _ap[EvmetixBook], _ap[EvmetixPage]);

                if (UseSection)
                {
                    returnValue = String.Format("{0}.{1}", _ap[EvmetixSection], returnValue);
                }

                returnValue = returnValue.Replace("-1", "*");

                return returnValue;
            }
        }

        /// <summary>
        /// Check if a given instance is included in the current. Including means that the same page number is on the same position in the book and so on if all "levels" are the same or on a higher level
        /// set to *. For example1 2.3.4.5 includes 2.3.5 and *. Any page inside a section is then included. A subset to section includes the page.
        /// </summary>
        public bool Includes(PageAddress address)
        {
            if (this._encrypted != address._encrypted)
                return false;
            for (int i = 4; i >= 0; i--)
            {
                if (this._ap[i] != address._ap[i])
                {
                    if (this._ap[i] != PageAddress.AllId)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Check if two address refer to the same pages.
        /// </summary>
        public bool IsEqual(PageAddress address)
        {
            return this._encrypted == address._encrypted && (this._encrypted || (this._ap[EvmetixSection] == address._ap[EvmetixSection] && this._ap[EvmetixSegment] == address._ap[EvmetixSegment] && this._ap[EvmetixShelf] == address._ap[EvmetixShelf] && this._ap[EvmetixBook] == address._ap[EvmetixBook] && this._ap[EvmetixPage] == address._ap[EvmetixPage]));
        }

        /// <summary>
        /// Filles the instance with members from the inparameter address.
        /// </summary>
        /// <param name="address"></param>
        private void Parse(string address)
        {
            if (address == EncryptedId)
            {
                _encrypted = true;
                return;
            }
            var addresses = address.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            var length = addresses.Length;

            if (length != 5 && length != 4)
            {
                throw new FormatException("Format of address is not correct");
            }

            _useSection = length == 5;
            addresses = addresses.Reverse().ToArray();

            for (int i = 0; i < length; i++)
            {
                try
                {
                    _ap[i] = (Int32.Parse(addresses[i]));
                    if (_ap[i] < 0)
                    {
                        throw new FormatException("Format of address is not correct.");
                    }
                }
                catch (Exception)
                {
                    if (addresses[i] == Asterisk)
                    {
                        _ap[i] = AllId;
                        continue;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            bool setFlag = false;
            for (int i = 4; i >= 0; i--)
            {
                if (setFlag && _ap[i] != AllId)
                {
                    throw new FormatException("Format of address is not correct.");
                }
                if (_ap[i] == AllId)
                {
                    setFlag = true;
                }
            }
        }
    }
}
