/*
 * Adapts one connected smartpen, reached through the desktop SDK's Smartpen object, to a set of
 * generic pen interfaces: device status, clock, owner details, stroke pages, binary page data,
 * auto power-off and license activation. Most calls go straight to the Smartpen's Hardware,
 * property, DataGet and DataCommand methods. Stroke and binary-data methods hold a system-wide
 * named mutex for the pen while they work. Page addresses move between a packed 64-bit form and
 * dotted strings of four or five parts. A tri-state field caches whether a valid license is stored
 * on the pen, and GetPages consults it before fetching restricted pages.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Evmetix.GenericPenInterfaces;
using Quabenor.DesktopSDK.PenComm;
using Quabenor.DesktopSDK.PenComm.SmartpenExceptions;
using System.Xml;

namespace Quabenor.PenInterface
{
    /// <summary>
    /// Most methods catch SdkPenNotFound, tell the parent collection that the pen was detached, and
    /// rethrow it as a PenException with PENSDK_PENNOTCONNECTED, so callers see one error type for
    /// a lost pen.
    /// </summary>
    class QuabenorPen : IPen, IPenUserData, IPenSynchronizableSTF, IPenSynchronizable, IPenSynchronizableBinary, IPenAutoPower, IProLinkActivation
    {
        /// <summary>
        /// Per-instance logger created from the logger passed to the constructor.
        /// </summary>
        private lanmeRel.Logger log;
        Smartpen pen;
        QuabenorPens parent;

        /// <summary>
        /// Stores the owning collection and the SDK pen, then creates the cross-process lock whose
        /// name comes from the pen serial.
        /// </summary>
        public QuabenorPen(QuabenorPens parent, Smartpen pen, lanmeRel.Logger log)
        {
            this.log = log.Create(this);
            
            this.parent = parent;
            this.pen = pen;
            log.WriteLine("Created new QuabenorPen object: " + pen.PenSerial);

            // The "Global\" prefix makes the named mutex visible across sessions, so every process
            // that builds a QuabenorPen for the same serial shares one lock; it starts unowned.
            m = new System.Threading.Mutex(false, "Global\\" + pen.PenSerial + "_LK" );
        }

        /// <summary>
        /// Lifetime in seconds of the page list cached by GetPageList.
        /// </summary>
        const int CachedChangeListTime = 5;

        /// <summary>
        /// Packed page address layout: page in bits 0-11, book in bits 12-23, shelf in bits 24-39
        /// and segment in bits 40-51, matching the literal shifts and masks in fromPA, fromPA4 and
        /// toPageAddressUlong.
        /// </summary>
        const int SEGMENT_BITPOS = 40;
        const int SHELF_BITPOS = 24;
        const int BOOK_BITPOS = 12;
        const int PAGE_BITPOS = 0;
        const int SEGMENT_BITMASK = 4095;
        const int SHELF_BITMASK = 65535;
        const int BOOK_BITMASK = 4095;
        const int PAGE_BITMASK = 4095;

        #region Locking
        System.Threading.Mutex m;

        /// <summary>
        /// Blocks with no timeout until this thread owns the pen mutex; callers pair it with
        /// UnlockPen in a finally block.
        /// </summary>
        public void LockPen()
        {
            try
            {
                // An AbandonedMutexException means a previous owner ended without releasing, but
                // the wait still grants ownership, so swallowing it leaves the caller holding the
                // lock.
                m.WaitOne();
            }
            catch (System.Threading.AbandonedMutexException) {
            }
        }

        /// <summary>
        /// Mutex ownership belongs to a thread, so this must run on the thread that called LockPen.
        /// </summary>
        public void UnlockPen()
        {
            m.ReleaseMutex();
        }
        #endregion

        #region IPen
        public string GetSerial()
        {
            return pen.PenSerial;

        }

        public string GetProductName()
        {
            return "Quabenor smartpen";
        }

        /// <summary>
        /// Refreshes hardware info, parses the battery percentage and turns it into two
        /// remaining-time estimates, each split into hours and minutes.
        /// </summary>
        public BatteryStatus GetBatteryStatus()
        {
            try
            {
                pen.Hardware.Update();

                String data = pen.Hardware.BatteryLevel;

                // The level may carry a trailing percent sign, as in "75%"; everything from the
                // sign on is cut off before parsing.
                int pos = data.IndexOf('%');
                if (pos != -1)
                {
                    data = data.Substring(0, pos);
                }
                // A non-numeric level makes int.Parse throw a FormatException, which this method
                // does not catch.
                int level = int.Parse(data);

                const Int64 LifeBandLengthInMinutes = 10 * 60;
                const Int64 LifeFullLengthInMinutes = 40 * 60;

                // Both estimates scale a fixed full-charge time by the percentage: at 75, the band
                // level is 600*75/100 = 450 minutes (7 h 30 min) and the full level is 2400*75/100
                // = 1800 minutes (30 h 0 min).
                Int64 LifeBandLevel = LifeBandLengthInMinutes * level / 100;
                Int64 LifeFullLevel = LifeFullLengthInMinutes * level / 100;

                return new BatteryStatus((short)level, (short) (LifeBandLevel / 60), (short)(LifeBandLevel % 60), (short)(LifeFullLevel / 60), (short)(LifeFullLevel % 60));
            }
            catch (SdkPenNotFound e)
            {
                parent.m_Smartpens_SmartpenDetachNormalEvent(pen);
                throw new PenException(PENSDK_ERROR.PENSDK_PENNOTCONNECTED, e.Message);
            }
        }

        public MemoryStatus GetMemoryStatus()
        {
            try
            {
                pen.Hardware.Update();

                return new MemoryStatus(pen.Hardware.MemoryTotal, pen.Hardware.PenSize);
            }
            catch (SdkPenNotFound e)
            {
                parent.m_Smartpens_SmartpenDetachNormalEvent(pen);
                throw new PenException(PENSDK_ERROR.PENSDK_PENNOTCONNECTED, e.Message);
            }
        }

        /// <summary>
        /// The pen clock is read as milliseconds since 1970-01-01, and the host's current UTC
        /// offset is subtracted; SetHostSystemTime adds the same offset, so the two are inverse
        /// while the offset stays the same.
        /// </summary>
        public DateTime GetHostSystemTime()
        {
            try
            {
                pen.Hardware.Update();

                DateTime d = new DateTime(1970, 1, 1);
                d = d.AddMilliseconds(pen.UserTimeGet());

                return d.Subtract(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now));
            }
            catch (SdkPenNotFound e)
            {
                parent.m_Smartpens_SmartpenDetachNormalEvent(pen);
                throw new PenException(PENSDK_ERROR.PENSDK_PENNOTCONNECTED, e.Message);
            }
        }

        public void SetHostSystemTime(DateTime dateTime)
        {
            try
            {
                DateTime d = new DateTime(1970, 1, 1);
                // Milliseconds from 1970-01-01 to the given time, plus the host's current UTC
                // offset; a time before 1970 gives a negative span, which the cast to ulong cannot
                // hold.
                TimeSpan timeFromStartOfUnix = new TimeSpan(dateTime.Ticks - d.Ticks);
                timeFromStartOfUnix = timeFromStartOfUnix.Add(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now));
                pen.UserTimeSet((ulong)timeFromStartOfUnix.TotalMilliseconds);
            }
            catch (SdkPenNotFound e)
            {
                parent.m_Smartpens_SmartpenDetachNormalEvent(pen);
                throw new PenException(PENSDK_ERROR.PENSDK_PENNOTCONNECTED, e.Message);
            }
        }

        /// <summary>
        /// Fills the three last fields of PenRevisions with the third dash-separated part of the
        /// software revision and the first with "N/A".
        /// </summary>
        public PenRevisions GetPenRevisions()
        {
            try
            {
                pen.Hardware.Update();

                Quabenor.DesktopSDK.PenComm.Interop.PenVersionInfo pvi = pen.Hardware.Version;

                // The revision string needs at least three dash-separated parts; with fewer, s[2]
                // throws IndexOutOfRangeException, which is not caught.
                string[] s = pvi.SoftwareRev.Split('-');

                PenRevisions pr = new PenRevisions("N/A", s[2], s[2], s[2]);

                return pr;
            }
            catch (SdkPenNotFound e)
            {
                parent.m_Smartpens_SmartpenDetachNormalEvent(pen);
                throw new PenException(PENSDK_ERROR.PENSDK_PENNOTCONNECTED, e.Message);
            }
        }

        #endregion
        #region IPenSynchronizable

        public event ProgressHandler Progress;
        #endregion

        #region IPenUserData
        /// <summary>
        /// Reads a big-endian 16-bit value: bytes 0x01, 0x02 give 258. Returns 0 if either byte is
        /// past the end of the stream.
        /// </summary>
        short getShort(System.IO.Stream s)
        {
            int MSB = s.ReadByte();
            int LSB = s.ReadByte();
            if (MSB == -1 || LSB == -1)
            {
                return 0;
            }
            return (short)((MSB << 8) + (LSB));
        }

        /// <summary>
        /// Decodes one tagged property value into text: tag 6 is a length-prefixed UTF-8 string,
        /// and tag 8 is a counted array whose items are decoded in turn and joined with no
        /// separator. Any other tag, or a string with an unusable length, gives an empty string.
        /// </summary>
        string valueToString(System.IO.Stream s)
        {
            switch (s.ReadByte())
            {
                case 6: //string
                    int len = getShort(s);
                    // getShort returns a signed short, so lengths of 32768 and above come back
                    // negative and fail the len > 0 test just as zero does.
                    if (len > 0 && len < 65536)
                    {
                        byte[] nameBytes = new byte[len];
                        s.Read(nameBytes, 0, (int)len);
                        // A final zero byte is treated as a terminator and left out of the string.
                        if (nameBytes[nameBytes.Length - 1] == 0)
                        {
                            return Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length - 1);
                        }
                        else
                        {
                            return Encoding.UTF8.GetString(nameBytes);
                        }
                    }
                    break;
                // Items are decoded by recursion, so arrays may nest; a missing or zero count
                // gives an empty string.
                case 8: //array
                    int noOfItems = getShort(s);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < noOfItems; i++)
                    {
                        sb.Append(valueToString(s));
                    }
                    return sb.ToString();
            }
            return "";
        }

        /// <summary>
        /// Decodes a tag-3 value: exactly three bytes, tag first, then a big-endian 16-bit number.
        /// Any other shape gives 0.
        /// </summary>
        short valueToShort(byte[] value)
        {
            if (value.Length == 3 && value[0] == 3)
            {
                int MSB = value[1];
                int LSB = value[2];
                return (short)((MSB << 8) + (LSB));
            }
            return 0;
        }


        /// <summary>
        /// Encodes a string as tag 6, a big-endian length that counts the UTF-8 bytes without the
        /// terminator, the bytes themselves, and a trailing zero: "Ann" becomes 6, 0, 3, 'A', 'n',
        /// 'n', 0.
        /// </summary>
        byte[] toValue(string str)
        {
            int len = Encoding.UTF8.GetByteCount(str);
            byte[] value = new byte[len + 4];
            value[0] = 6;
            value[1] = (byte)(len >> 8);
            value[2] = (byte)len;
            Encoding.UTF8.GetBytes(str, 0, str.Length, value, 3);
            value[value.Length - 1] = 0;
            return value;
        }
        /// <summary>
        /// Encodes a short as tag 3 and two big-endian bytes; 1800 becomes 3, 0x07, 0x08, which
        /// valueToShort turns back into 7*256+8 = 1800.
        /// </summary>
        byte[] toValue(short value)
        {
            byte[] retValue = new byte[3];
            retValue[0] = 3;
            retValue[1] = (byte)(value >> 8);
            retValue[2] = (byte)value;
            return retValue;
        }

        /// <summary>
        /// Reads the three owner properties through one open service handle, closes it, and then
        /// decodes each raw value with valueToString.
        /// </summary>
        public UserData GetUserData()
        {
            byte[] name, email, phone;

            ServiceHandle sHandle = pen.Open();
            pen.PropertyGet(8202, out name, sHandle);
            pen.PropertyGet(8203, out email, sHandle);
            pen.PropertyGet(8204, out phone, sHandle);
            pen.Close(sHandle);

            string nameValue = valueToString(new System.IO.MemoryStream(name));
            string emailValue = valueToString(new System.IO.MemoryStream(email));
            string phoneValue = valueToString(new System.IO.MemoryStream(phone));
            return new UserData(nameValue, emailValue, phoneValue);
        }

        /// <summary>
        /// Each field is encoded with toValue(string) and written as its own property, in the same
        /// keys that GetUserData reads.
        /// </summary>
        public void SetUserData(UserData userData)
        {
            pen.PropertySet(8202, toValue(userData.Name));
            pen.PropertySet(8203, toValue(userData.Email));
            pen.PropertySet(8204, toValue(userData.Phone));
        }
        #endregion

        #region IPenSynchronizableSTF

        private string getPA4(string PA)
        {
            StringBuilder sb = new StringBuilder();

            string[] addressParts = PA.Split('.');

            int first;
            if (addressParts.Length == 4)
            {
                first = 0;
            }
            else
            { 
                first = 1;
            }

            sb.Append(addressParts[first++]);
            for (; first < addressParts.Length; first++)
            {
                sb.Append(".");
                sb.Append(addressParts[first]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Passed to DataGet by GetPages; forwards SDK progress to the Progress event with this
        /// pen's serial and returns 0 each time. The ulong counts are cast to int.
        /// </summary>
        private int ProgressCallback(PenHandle penHandle, ulong total, ulong progress, IntPtr userData)
        {
            if (Progress != null)
            {
                Progress((string)this.GetSerial(), (int)progress, (int)total);
            }
            return 0;
        }

        /// <summary>
        /// Clears the cached license state so each check rereads the license at most once, then
        /// throws at the first address whose segment is restricted.
        /// </summary>
        private void CheckRestrictePages(string[] addresses)
        {
            ResetPenLocked();

            foreach (string address in addresses)
            {
                if (IsRestrictedSegment(toPageAddressUlong(address)))
                    throw new PenException(PENSDK_ERROR.PENSDK_LICENSE_IS_REQUIRED, "Some strokes are restricted. Please activate the pen first");
            }
        }

        /// <summary>
        /// Rejects the whole request before taking the lock if any address is restricted. Then, for
        /// each address in order, it downloads the raw page data to a temporary file and passes it
        /// through the STF translator into a byte array.
        /// </summary>
        public byte[][] GetPages(string[] addresses)
        {
            //
            // NOTE Need to prevent unlocking restricted pages
            //
            CheckRestrictePages(addresses);

            try
            {
                LockPen();

                byte[][] pages = new byte[addresses.Length][];

                // The query is "pa=" plus the four-part address and an end_time bound.
                StringBuilder sbGetAFS = new StringBuilder();
                for (int n = 0; n < addresses.Length; n++)
                {
                    sbGetAFS.Length = 0;
                    sbGetAFS.Append("pa=");
                    sbGetAFS.Append(getPA4(addresses[n]));
                    sbGetAFS.Append("&end_time=18446744073709551615");

                    string tmpFile = System.IO.Path.GetTempFileName();
                    pen.DataGet("acpattern.afd", 0, tmpFile, ProgressCallback, null, sbGetAFS.ToString());

                    System.IO.Stream reader = new System.IO.FileStream(tmpFile, System.IO.FileMode.Open);
                    // The output array is as long as the raw file, and the returned array keeps
                    // that length however many bytes the translator writes into it.
                    Byte[] image = new byte[reader.Length];
                    System.IO.Stream writer = new System.IO.MemoryStream(image);

                    // The translator writes into a MemoryStream over the fixed image array, so it
                    // can fill that array but not grow it.
                    lanmeRel.STFTranslatorStream tr = new lanmeRel.STFTranslatorStream(writer, 256, 256);

                    byte[] buffer = new byte[4096];

                    int bytesRead = 0;
                    while ((bytesRead = reader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        tr.Write(buffer, 0, bytesRead);
                    }
                    reader.Close();
                    // Closing the translator flushes its output into image before the array is
                    // stored.
                    tr.Close();

                    log.WriteLine("GetPage(" + addresses[n] + ") -> " + image.Length + " bytes");
                    pages[n] = image;

                    // The temporary file is removed only after its page has been translated.
                    System.IO.File.Delete(tmpFile);
                }

                return pages;
            }
            catch (SdkPenNotFound e)
            {
                parent.m_Smartpens_SmartpenDetachNormalEvent(pen);
                throw new PenException(PENSDK_ERROR.PENSDK_PENNOTCONNECTED, e.Message);
            }
            finally {
                UnlockPen();
            }
        }

        /// <summary>
        /// Unpacks a 64-bit page address into the five-part dotted form with a leading "0.":
        /// 3&lt;&lt;40 | 70&lt;&lt;24 | 5&lt;&lt;12 | 9 gives "0.3.70.5.9".
        /// </summary>
        static string fromPA(UInt64 PA)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("0.");
            sb.Append((PA >> 40) & 0xfff);
            sb.Append(".");
            sb.Append((PA >> 24) & 0xffff);
            sb.Append(".");
            sb.Append((PA >> 12) & 0xfff);
            sb.Append(".");
            sb.Append((PA >> 0) & 0xfff);

            return sb.ToString();
        }

        static string fromPA4(UInt64 PA)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append((PA >> 40) & 0xfff);
            sb.Append(".");
            sb.Append((PA >> 24) & 0xffff);
            sb.Append(".");
            sb.Append((PA >> 12) & 0xfff);
            sb.Append(".");
            sb.Append((PA >> 0) & 0xfff);

            return sb.ToString();
        }


        static UInt64 toPageAddressUlong(string pageaddress)
        {
            string[] junk = pageaddress.Split('.');
            int index = junk.Length - 1;
            UInt64 ret = Convert.ToUInt32(junk[index--]) & 0xfff;
            ret |= (Convert.ToUInt64(junk[index--]) & 0xfff) << 12;
            ret |= (Convert.ToUInt64(junk[index--]) & 0xffff) << 24;
            ret |= (Convert.ToUInt64(junk[index--]) & 0xfff) << 40;
            return ret;
        }

        /// <summary>
        /// Page list from the last change-list read and when it was built; RemovePage resets the
        /// list to null to force a fresh read.
        /// </summary>
        private string[] cachedPageList = null;
        private DateTime cachedPageListWhen;

        public string[] GetPageList(out int TotalPageDataSize)
        {
            try
            {

                // Within five seconds of the last read, the cached list is returned, and
                // TotalPageDataSize is set only as a flag: 1 if the list has entries and 0 if not.
                if (cachedPageList != null)
                {
                    if (DateTime.Now.Subtract(cachedPageListWhen).TotalSeconds < CachedChangeListTime)
                    {
                        if (cachedPageList.Length > 0)
                            TotalPageDataSize = 1;
                        else
                            TotalPageDataSize = 0;
                        return cachedPageList;
                    }
                }

                TotalPageDataSize = 0;

                List<string> addresses = new List<string>();

                UpdateChangeList();

                // Only change items whose title starts with "AFS: " add pages. Their addresses are
                // stored in the five-part form, and the same address may appear more than once.
                foreach (ChangeItem ci in pen.ChangeList.ChangeItems)
                {
                    //This check can determine whether it is "Notes" or "NotebookNote"
                    if (ci.Title.StartsWith("AFS: "))
                    {
                        foreach (Quabenor.DesktopSDK.PenComm.Interop.PageChangeItem y in ci.Pages)
                        {
                            log.WriteLine("GetChangelist: AC: " + fromPA(y.PageAddress));
                            TotalPageDataSize = 1;
                            addresses.Add(fromPA(y.PageAddress));
                        }
                    }
                }

                // The cache timestamp is set only after a successful read, so a failed read leaves
                // the previous cache in place.
                cachedPageListWhen = DateTime.Now;
                cachedPageList = addresses.ToArray();
                log.WriteLine("Cached pagelist has now "+cachedPageList.Length+" entries");

                return addresses.ToArray();
            }
            catch (SdkPenNotFound e)
            {
                parent.m_Smartpens_SmartpenDetachNormalEvent(pen);
                throw new PenException(PENSDK_ERROR.PENSDK_PENNOTCONNECTED, e.Message);
            }

        }

        /// <summary>
        /// Cached license state: LockUnknown means the license has not been read since the last
        /// reset.
        /// </summary>
        enum PenUnlocked
        {
            Unlocked,
            LockUnknown,
            Locked
        }

        void ResetPenLocked()
        {
            penUnlocked = PenUnlocked.LockUnknown;
        }

        /// <summary>
        /// Starts unknown; CheckRestrictePages sets it back to unknown before every check, and
        /// IsRestrictedSegment moves it to Unlocked or Locked.
        /// </summary>
        PenUnlocked penUnlocked = PenUnlocked.LockUnknown;

        /// <summary>
        /// Segments listed here are never restricted, whatever the license state.
        /// </summary>
        int[] allowedSegments = { 
                                    88,
                                    89,
                                    90,
                                    93,
                                    94,
                                    144,
                                    145,
                                    146,
                                    147,
                                    150,
                                    151,
                                    152,
                                    189,
                                    190,
                                    191
        };

        /// <summary>
        /// Decides whether a page address is restricted. If the pen is unlocked or the segment is
        /// in allowedSegments, it is not. If the pen is known to be locked, it is. Otherwise the
        /// license property is read once, validated, and the result is cached for the following
        /// addresses.
        /// </summary>
        bool IsRestrictedSegment(UInt64 PA)
        {
            if(penUnlocked == PenUnlocked.Unlocked)
                return false;

            // Segment is bits 40-51 of the packed address, the same field that fromPA prints first
            // after "0.".
            int segment = (int)((PA >> 40) & 0xfff);

            foreach (int s in allowedSegments)
                if (s == segment)
                    return false;

            if (penUnlocked == PenUnlocked.Locked)
                return true;

            // This pen has been unlocked before, if so, just return false;
            byte[] license = null;
            // Property 33024 is the same key that ActivatePen writes; a failed read leaves the
            // state Locked.
            if(pen.PropertyGet((Quabenor.DesktopSDK.PenComm.Interop.PenAPI.PenPropertyKeys)33024, out license)) {
                if(ValidateLicense(license)) {
                    penUnlocked = PenUnlocked.Unlocked;
                    return false;
                }
            }

            penUnlocked = PenUnlocked.Locked;
            return true;
        }

        /// <summary>
        /// Expects a license made of one length byte n, then n bytes named hash, then the rest as
        /// message. It succeeds only when SHA-1 of the hash bytes followed by the ASCII pen serial
        /// equals the message byte for byte.
        /// </summary>
        bool ValidateLicense(byte[] license)
        {
            try
            {
                if (license == null || license.Length < 1)
                    return false;

                byte hashSize = license[0];

                // Requires at least one message byte after the hash; a match needs exactly 20, the
                // SHA-1 size, so with n = 4 the license must be 25 bytes long.
                if (license.Length < ((int)hashSize) + 2)
                    return false; 

                byte[] hash = new byte[hashSize];
                Array.Copy(license, 1, hash, 0, hashSize);

                byte[] message = new byte[license.Length - hash.Length - 1];
                Array.Copy(license, hashSize + 1, message, 0, message.Length);

                //
                // Validate the hash in the license file does correctly authenticate the
                // serial number of this pen. This guards against license distribution!
                //
                byte[] serial = null;
                try
                {
                    // If the serial cannot be read, the parent is told of the detach, but the
                    // PenException thrown here is caught by the outer catch-all and the method
                    // returns false.
                    serial = System.Text.Encoding.ASCII.GetBytes(pen.PenSerial);
                }
                catch (SdkPenNotFound e)
                {
                    parent.m_Smartpens_SmartpenDetachNormalEvent(pen);
                    throw new PenException(PENSDK_ERROR.PENSDK_PENNOTCONNECTED, e.Message);
                }

                // The hashed data is the stored hash bytes followed by the serial, so a license
                // checks out only for the pen whose serial it was built for.
                List<byte> data = new List<byte>();
                data.AddRange(hash);
                data.AddRange(serial);
                System.Security.Cryptography.SHA1Managed sha1 = new System.Security.Cryptography.SHA1Managed();
                byte[] computedHash = sha1.ComputeHash(data.ToArray());

                if (computedHash.Length != message.Length)
                    return false;

                for (int i = 0; i < computedHash.Length; i++)
                {
                    if (computedHash[i] != message[i])
                        return false;
                }
            }
            catch
            {
                return false;
            }
          return true;
        }

        /// <summary>
        /// Refreshes the pen's change list with private strokes included; callers read
        /// pen.ChangeList.ChangeItems afterwards.
        /// </summary>
        void UpdateChangeList()
        {
            pen.ChangeList.Update(0, null, IntPtr.Zero, ServiceHandle.Zero(), "include_private_strokes=1");
        }

        /// <summary>
        /// Clears the page cache before deleting, so the next GetPageList asks the pen again. The
        /// address is cut to four parts for the delete command.
        /// </summary>
        public void RemovePage(string PageAddress)
        {
            try
            {
                cachedPageList = null;
                pen.DataCommand("acpattern.afd", "deletestrokes&pa=" + getPA4(PageAddress));
            }
            catch (SdkPenNotFound e)
            {
                parent.m_Smartpens_SmartpenDetachNormalEvent(pen);
                throw new PenException(PENSDK_ERROR.PENSDK_PENNOTCONNECTED, e.Message);
            }
        }

        /// <summary>
        /// Under the pen lock, refreshes the change list, deletes the strokes of each page in the
        /// "AFS: " items, and then asks the binary-data store to delete everything. Failures of
        /// that last command are ignored.
        /// </summary>
        public void RemoveAllStrokes()
        {
            try
            {
                LockPen();
                UpdateChangeList();

                foreach (ChangeItem ci in pen.ChangeList.ChangeItems)
                {
                    //This check can determine whether it is "Notes" or "NotebookNote"
                    if (ci.Title.StartsWith("AFS: "))
                    {
                        foreach (Quabenor.DesktopSDK.PenComm.Interop.PageChangeItem y in ci.Pages)
                        {
                            pen.DataCommand("acpattern.afd", "deletestrokes&pa=" + fromPA4(y.PageAddress));
                        }
                    }
                }

                try
                {
                    pen.DataCommand("acdata.lsp", "deleteall");
                }
                catch
                {
                }

            }
            finally
            {
                UnlockPen();
            }
        }
        #endregion

        #region IPenAutoPower

        /// <summary>
        /// A missing or wrongly shaped property value decodes as 0.
        /// </summary>
        public ushort GetAutoPowerOff()
        {
            byte[] value;
            pen.PropertyGet(8234, out value);
            return (ushort)valueToShort(value);
        }

        /// <summary>
        /// The cast to short keeps the bit pattern, so large values round-trip: 40000 is sent as
        /// 0x9C, 0x40, and valueToShort gives -25536, which the ushort cast in GetAutoPowerOff
        /// turns back into 40000.
        /// </summary>
        public void SetAutoPowerOff(ushort seconds)
        {
            pen.PropertySet(8234, toValue((short)seconds));
        }

        public int[] GetSupportedValues()
        {
            // Allowed auto power-off times in seconds: 1800, 3600, 7200 and 14400.
            return new int[] { 30 * 60, 1 * 60 * 60, 2 * 60 * 60, 4 * 60 * 60 };
        }

        #endregion

        /// <summary>
        /// Reads property 32771 as a little-endian integer and subtracts the host's current UTC
        /// offset in milliseconds.
        /// </summary>
        public long GetDasDiff()
        {
            long r = 0;
            byte[] buf;
            ServiceHandle sh = pen.Open();
            pen.PropertyGet((Quabenor.DesktopSDK.PenComm.Interop.PenAPI.PenPropertyKeys)32771, out buf, sh);

            // Walking from the last byte to the first makes the last byte the most significant:
            // bytes 0x10, 0x27 give 0x27*256 + 0x10 = 10000.
            for (int i = buf.Length - 1; i >= 0; i--)
            {
                r = r * 256 + buf[i];
            }
            pen.Close(sh);

            TimeSpan timeZoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);

            return r - (long)timeZoneOffset.TotalMilliseconds;
        }

        #region IPenSynchronizableBinary Members

        /// <summary>
        /// Downloads the binary-data page list as XML to a temporary file and collects the distinct
        /// four-part address of each page element inside acdatapagelist.
        /// </summary>
        public string[] GetBinaryPages()
        {
            try
            {
                LockPen();

                List<string> addresses = new List<string>();

                string tmpFile = System.IO.Path.GetTempFileName();
                pen.DataGet("acdata.lsp", 0, tmpFile, null, null, "listall");

                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, loading the XML fetches no external entities or DTDs.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(tmpFile);

                // 0: base
                // 1: list
                // 2: page
                int state = 0;

                // The state variable tracks nesting: 0 outside the list, 1 inside acdatapagelist,
                // 2 inside a page. Elements nested in a page leave it at 2, and only the matching
                // end tags move it back.
                System.Xml.XmlNodeReader nr = new XmlNodeReader(xmlDoc);
                while (nr.Read())
                {
                    switch (nr.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (state == 0 && nr.Name == "acdatapagelist") state = 1;
                            else if (state == 1 && nr.Name == "page")
                            {
                                string pa = nr.GetAttribute("pa");
                                pa = getPA4(pa);
                                // Pages already seen are skipped, so each address appears once.
                                if (addresses.IndexOf(pa) == -1)
                                    addresses.Add(pa);
                                state = 2;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (state == 2 && nr.Name == "page") state = 1;
                            else if (state == 1 && nr.Name == "acdatapagelist") state = 0;
                            break;
                    }
                }

                System.IO.File.Delete(tmpFile);

                return addresses.ToArray();
            }
            finally
            {
                UnlockPen();
            }
        }

        /// <summary>
        /// Walks the same page list as GetBinaryPages and, for each lsp element inside a page,
        /// downloads that title's data for the current page into the given folder. It returns the
        /// paths written.
        /// </summary>
        public string[] GetBinaryData(string[] addresses, string folder)
        {
            try
            {
                // Get list, find title
                LockPen();

                string tmpFile = System.IO.Path.GetTempFileName();
                pen.DataGet("acdata.lsp", 0, tmpFile, null, null, "listall");

                List<string> savedFiles = new List<string>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(tmpFile);

                // 0: base
                // 1: list
                // 2: page
                int state = 0;
                string currentPA = "";

                System.Xml.XmlNodeReader nr = new XmlNodeReader(xmlDoc);
                while (nr.Read())
                {
                    switch (nr.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (state == 0 && nr.Name == "acdatapagelist") state = 1;
                            else if (state == 1 && nr.Name == "page")
                            {
                                currentPA = nr.GetAttribute("pa");
                                currentPA = getPA4(currentPA);
                                state = 2;
                            }
                            if (state == 2 && nr.Name == "lsp")
                            {
                                string classname = nr.GetAttribute("classname");
                                string title = nr.GetAttribute("title");

                                // Files are named "<title>-<four-part address>.zip" in the folder;
                                // an existing file with that name is overwritten.
                                string fileName = folder + System.IO.Path.DirectorySeparatorChar + title + "-" + currentPA + ".zip";
                                // The title serves as the data name and the page is chosen with
                                // "acdata=1&pa=" plus the address, as in RemoveBinaryData.
                                pen.DataGet(title, 0, fileName, null, null, "acdata=1&pa=" + currentPA);
                                savedFiles.Add(fileName);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (state == 2 && nr.Name == "page") state = 1;
                            else if (state == 1 && nr.Name == "acdatapagelist") state = 0;
                            break;
                    }
                }

                System.IO.File.Delete(tmpFile);

                return savedFiles.ToArray();
            }
            finally
            {
                UnlockPen();
            }
        }

        /// <summary>
        /// Walks the same page list and sends a deleteacbinarydata command for each lsp element on
        /// each page, holding the pen lock throughout.
        /// </summary>
        public void RemoveBinaryData(string[] addresses)
        {
            try
            {
                LockPen();
                string tmpFile = System.IO.Path.GetTempFileName();
                pen.DataGet("acdata.lsp", 0, tmpFile, null, null, "listall");

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(tmpFile);

                // 0: base
                // 1: list
                // 2: page
                int state = 0;
                string currentPA = "";

                System.Xml.XmlNodeReader nr = new XmlNodeReader(xmlDoc);
                while (nr.Read())
                {
                    switch (nr.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (state == 0 && nr.Name == "acdatapagelist") state = 1;
                            else if (state == 1 && nr.Name == "page")
                            {
                                currentPA = nr.GetAttribute("pa");
                                currentPA = getPA4(currentPA);
                                state = 2;
                            }
                            if (state == 2 && nr.Name == "lsp")
                            {
                                string classname = nr.GetAttribute("classname");
                                string title = nr.GetAttribute("title");
                                pen.DataCommand(title, "deleteacbinarydata&pa=" + currentPA);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (state == 2 && nr.Name == "page") state = 1;
                            else if (state == 1 && nr.Name == "acdatapagelist") state = 0;
                            break;
                    }
                }

                System.IO.File.Delete(tmpFile);
            }
            finally
            {
                UnlockPen();
            }
        }
        #endregion

        #region IProLinkActivation Members

        /// <summary>
        /// Writes the activation code into the property that IsRestrictedSegment later validates.
        /// Because CheckRestrictePages resets the cached state on every GetPages call, a successful
        /// activation takes effect on the next page fetch. A rejected write throws PENSDK_FAIL.
        /// </summary>
        public void ActivatePen(byte[] code)
        {
            if(pen.PropertySet((Quabenor.DesktopSDK.PenComm.Interop.PenAPI.PenPropertyKeys)33024, code))
            {
                //Succeeded to install valid license in pen
                log.WriteLine("Pen successfully activated");
                return;
            }
            log.WriteLine("Failure to install valid license in pen");
            throw new PenException(PENSDK_ERROR.PENSDK_FAIL, "Failed to activate the pen");
        }

        #endregion
    }
}
