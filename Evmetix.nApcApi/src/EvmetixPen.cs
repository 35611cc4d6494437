/*
 * Represents one connected pen through its native handle and exposes every feature the generic pen
 * interfaces require: identity, stored pages, battery and memory, owner details, password lock,
 * time, power-off and wake-up, Bluetooth, encrypted data and security keys. Each method converts
 * its arguments (strings to NUL-terminated UTF-8, DateTime to epoch milliseconds), calls the
 * matching ApcApiInternalCAPI function and passes the status to APCException.RaiseIfNotSucceeded.
 * Native strings and buffers that come back are copied into managed values and then released with
 * the matching apcFree function. Transfers report progress through ProgressFunction to the
 * Progress event, and disposal disconnects the pen.
 */
using System;
using Evmetix.GenericPenInterfaces;

namespace Evmetix.nApcApi
{
    /// <summary>
    /// APC Api wrapper enabling usage of multiple Evmetix SDKs
    /// </summary>
    /// ----------------------------------------------------------------------------
    public class EvmetixPen : EvmetixResource,
        IPen, IPenAutoPower, IPenBluetooth, IPenEncryption, 
        IPenPassword, IPenWakeUpTime, IPenSynchronizablePGC, 
        IPenSynchronizable, IPenSynchronizableEncrypted,
        IPenUserData, IPenSecurity

    {
        //Private event used to trigger progress function
        private event ProgressHandler FProgress = null;


        /// <summary>
        /// EvmetixPen constructor
        /// </summary>
        /// ----------------------------------------------------------------------------
        public EvmetixPen(IntPtr penHandle)
        {
            // From here on this object owns the handle: Dispose passes it to apcDisconnectPen.
            _resourceHandle = penHandle;
        }

        /// <summary>
        /// Gets the pens serial number
        /// </summary>
        /// ----------------------------------------------------------------------------
        public string GetSerial()
        {
            // If the native call fails, RaiseIfNotSucceeded throws before the pointer is read or
            // freed.
            IntPtr nSerial = IntPtr.Zero;
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetPenSerial(_resourceHandle, ref nSerial));
            string serial = UtfConvert.GetUtf8String(nSerial);
            // Freed only after GetUtf8String has copied the bytes into a managed string.
            ApcApiInternalCAPI.apcFreeString(ref nSerial);

            return serial;
        }

        /// <summary>
        /// Gets the product name of the pen
        /// </summary>
        /// ----------------------------------------------------------------------------
        public string GetProductName()
        { 
            IntPtr nProductName = IntPtr.Zero;
            // Same read-then-free sequence as GetSerial; a failed status throws before anything is
            // read.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetPenProductName(_resourceHandle, ref nProductName));
            string sProductName =  UtfConvert.GetUtf8String(nProductName);
            ApcApiInternalCAPI.apcFreeString(ref nProductName);

            return sProductName;
        }

        /// <summary>
        /// Gets a list of all pages available in the pen
        /// </summary>
        /// ----------------------------------------------------------------------------
        public string[] GetPageList(out int TotalPageDataSize)
        {
            IntPtr nPages = IntPtr.Zero;
            // The out parameter is assigned first because it is passed by ref, and a ref argument
            // must be definitely assigned.
            TotalPageDataSize = 0;
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetPageList(_resourceHandle, ref nPages, ref TotalPageDataSize));


            string pageInfo = UtfConvert.GetUtf8String(nPages);

            // The list pointer is released only after it has been decoded into pageInfo.
            ApcApiInternalCAPI.apcFreePageList(ref nPages);

            // The list is split on semicolons, and RemoveEmptyEntries drops gaps. "A;B;" gives [A,
            // B], and an empty list or a zero pointer gives an empty array.
            return pageInfo.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Reads strokes from the pen for all pages specified in addresses
        /// </summary> 
        /// ----------------------------------------------------------------------------
        public byte[] GetPages(string[] addresses)
        {
            //Create a buffer reference for the data transfer
            IntPtr dataBuffer = IntPtr.Zero;

            int dataSize = 0;
            byte[] dataResult = null;

            //Convert page addresses into null terminated UTF-8
            byte[] bAddresses = UtfConvert.StringToUtf8(string.Join(";", addresses));
            dataSize = 0;
            // Addresses are joined with ';', the same separator GetPageList splits on, so
            // ["A","B"] travels as the UTF-8 bytes of A;B followed by a 0. A null addresses array
            // throws from string.Join before the pen is contacted.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetPages(_resourceHandle, bAddresses, ProgressFunction, IntPtr.Zero, ref dataBuffer, ref dataSize));

            // With no data the method returns null rather than an empty array. Otherwise the
            // dataSize bytes are copied once and the native buffer is released.
            if (dataSize > 0)
            {
                dataResult = new byte[dataSize];
                System.Runtime.InteropServices.Marshal.Copy(dataBuffer, dataResult, 0, dataSize);
                ApcApiInternalCAPI.apcFreePageData(ref dataBuffer);
            }

            return dataResult;
        }

        /// <summary>
        /// Reads strokes from the pen for all pages available
        /// </summary>
        /// ----------------------------------------------------------------------------
        public byte[] GetAllPages()
        {
            //Create a buffer reference for the data transfer
            IntPtr dataBuffer = IntPtr.Zero;

            int dataSize = 0;
            // Same transfer and copy sequence as GetPages, but without an address list; progress
            // goes through the same ProgressFunction.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetAllPages(_resourceHandle, ProgressFunction, IntPtr.Zero, ref dataBuffer, ref dataSize));

            byte[] dataResult = null;

            // As in GetPages, zero bytes produce a null result instead of an empty array.
            if (dataSize > 0)
            {
                dataResult = new byte[dataSize];
                System.Runtime.InteropServices.Marshal.Copy(dataBuffer, dataResult, 0, dataSize);
                ApcApiInternalCAPI.apcFreePageData(ref dataBuffer);
            }

            return dataResult;
        }
        
        /// <summary>
        /// Deletes a single page of locally stored page data in the pen
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void RemovePage(string PageAddress)
        {
            //Convert page address into null terminated UTF-8
            byte[] buffer = UtfConvert.StringToUtf8(PageAddress);

            // The address is sent as NUL-terminated UTF-8, in the same form in which GetPageList
            // returns each address. A null address throws before the native call.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcRemovePage(_resourceHandle, buffer));
        }

        /// <summary>
        /// Clears all locally stored page data in the pen
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void RemoveAllStrokes()
        {
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcRemoveAllStrokes(_resourceHandle));
        }
        
        /// <summary>
        /// Gets a boolean state of the pen's secure delete enabled
        /// </summary>
        /// ----------------------------------------------------------------------------
        public bool GetSecureDeleteEnabled()
        {
            bool secDelEnabled = false;
            // The flag is filled through a four-byte BOOL by default marshalling and stays false
            // unless the native call sets it.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetSecureDeleteEnabled(_resourceHandle, ref secDelEnabled));

            return secDelEnabled;
        }
        /// <summary>
        /// Gets the current battery status
        /// </summary>
        /// ----------------------------------------------------------------------------
        public BatteryStatus GetBatteryStatus()
        {
            short rbp = 0, nrbp = 0, wtp = 0, brt = 0, bnrt = 0;
            // The five shorts arrive in order: rechargeable level, non-rechargeable level, writing
            // time, and the two battery-type flags. They are passed to BatteryStatus in that same
            // order.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetBatteryStatus(_resourceHandle,
                ref rbp,
                ref nrbp,
                ref wtp,
                ref brt,
                ref bnrt));

            return new BatteryStatus(rbp, nrbp, wtp, brt, bnrt);
        }

        /// <summary>
        /// Gets a struct with the amount of free and total pen memory
        /// </summary>
        /// ----------------------------------------------------------------------------
        public MemoryStatus GetMemoryStatus()
        {
            long freeMem = 0, usedMem = 0;

            // usedMem receives the value of the native PenTotalMemory parameter, so MemoryStatus
            // gets free bytes first and total bytes second.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetMemoryStatus(_resourceHandle, ref freeMem, ref usedMem));

            return new MemoryStatus(freeMem, usedMem);
        }

        /// <summary>
        /// Gets user information from the pen
        /// </summary>
        /// ----------------------------------------------------------------------------
        public UserData GetUserData()
        {
            IntPtr nName, nEmail, nPhone;
            nName = nEmail = nPhone = IntPtr.Zero;

            // All three pointers are read before any of them is freed. If the call fails, the
            // exception leaves them unread.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetUserData(_resourceHandle,
                                             ref nName,
                                             ref nEmail,
                                             ref nPhone));

            string name, email, phone;
            name = UtfConvert.GetUtf8String(nName);
            email = UtfConvert.GetUtf8String(nEmail);
            phone = UtfConvert.GetUtf8String(nPhone);

            // Each field is released separately; apcFreeString is called with the same pointers
            // GetUtf8String just copied.
            ApcApiInternalCAPI.apcFreeString(ref nName);
            ApcApiInternalCAPI.apcFreeString(ref nEmail);
            ApcApiInternalCAPI.apcFreeString(ref nPhone);

            return new UserData(name, email, phone);
        }

        /// <summary>
        /// Sets user information in the pen
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void SetUserData(UserData userData)
        {
            // A null Name, Email or Phone throws ArgumentNullException from StringToUtf8 before
            // anything reaches the pen.
            byte[] bEmail = UtfConvert.StringToUtf8(userData.Email);
            byte[] bName = UtfConvert.StringToUtf8(userData.Name);
            byte[] bPhone = UtfConvert.StringToUtf8(userData.Phone);

            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcSetUserData(_resourceHandle, bName, bEmail, bPhone));
        }

        /// <summary>
        /// Gets the lock status of the pen
        /// </summary>
        /// ----------------------------------------------------------------------------
        public bool IsLocked()
        {
            bool passwordLocked = false;
            // Only queries the pen's state; nothing on the pen is changed.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetPenLockedStatus(_resourceHandle, ref passwordLocked));
            return passwordLocked;
        }


        /// <summary>
        /// Returns true is a password is set
        /// </summary>
        /// ----------------------------------------------------------------------------
        public bool IsPasswordSet()
        {
            bool passwordSet = false;
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcIsPenPasswordSet(_resourceHandle, ref passwordSet));
            return passwordSet;
        }

        /// <summary>
        /// Unlocks the pen
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void Unlock(string password)
        {
            //convert string into null terminated UTF-8
            byte[] ASCIIpassword = UtfConvert.StringToUtf8(password);

            // The password is sent as NUL-terminated UTF-8; a null password throws before the
            // native call.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcUnlockPen(_resourceHandle, ASCIIpassword));
        }

        /// <summary>
        /// Gets password hint
        /// </summary>
        /// ----------------------------------------------------------------------------
        public string GetPasswordHint()
        {
            IntPtr nPasswordHint = IntPtr.Zero;

            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetPasswordHint(_resourceHandle, ref nPasswordHint));

            // An unset hint pointer reads as an empty string.
            string passwordHint = UtfConvert.GetUtf8String(nPasswordHint);
            ApcApiInternalCAPI.apcFreeString(ref nPasswordHint);

            return passwordHint;
        }

        /// <summary>
        /// Sets the data of the password
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void SetPasswordData(string oldPassword, string newPassword, string newPasswordHint)
        {
            //convert strings into null terminated UTF-8
            byte[] bOldPassword = UtfConvert.StringToUtf8(oldPassword);
            byte[] bNewPassword = UtfConvert.StringToUtf8(newPassword);
            byte[] bNewPasswordHint = UtfConvert.StringToUtf8(newPasswordHint);

            // All three strings are encoded before the call, so a null in any of them throws
            // ArgumentNullException and nothing is sent.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcSetPasswordData(_resourceHandle, bOldPassword, bNewPassword, bNewPasswordHint));
        }

        /// <summary>
        /// Deletes a password
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void RemovePasswordData(string password)
        {
            // The current password is encoded the same way as in Unlock and sent with the pen
            // handle.
            byte[] bPassword = UtfConvert.StringToUtf8(password);

            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcRemovePasswordData(_resourceHandle, bPassword));
        }


        /// <summary>
        /// Gets the time from the host system
        /// </summary>
        /// ----------------------------------------------------------------------------
        public DateTime GetHostSystemTime()
        {
            long hostEpoch = 0, penEpoch = 0;

            // apcGetTime fills both timestamps. Only the host value is converted and returned, and
            // the pen clock value is discarded.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetTime(_resourceHandle, ref hostEpoch, ref penEpoch));

            return DateConvert.MsToDateTime(hostEpoch);
        }

        /// <summary>
        /// Sets the time from the host system 
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void SetHostSystemTime(DateTime dateTime)
        {
            // Times before the Unix epoch throw ArgumentException here, before anything is sent to
            // the pen.
            long epochMs = DateConvert.DateTimeToMs(dateTime);
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcSetTime(_resourceHandle, epochMs));
        }

        /// <summary>
        /// Returns a PenRevisions struct
        /// </summary>
        /// ----------------------------------------------------------------------------
        public PenRevisions GetPenRevisions()
        {
            IntPtr nSerial, nProtocol, nHostProtocol, nFirmware;

            // All four out pointers start at zero. After reading, each of the four strings is
            // freed on its own.
            nSerial = nProtocol = nHostProtocol = nFirmware = IntPtr.Zero;

            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetPenRevisions(_resourceHandle,
                                                                                   ref nSerial,
                                                                                   ref nProtocol,
                                                                                   ref nHostProtocol,
                                                                                   ref nFirmware));

            string serial, protocol, hostProtocol, firmware;

            serial = UtfConvert.GetUtf8String(nSerial);
            protocol = UtfConvert.GetUtf8String(nProtocol);
            hostProtocol = UtfConvert.GetUtf8String(nHostProtocol);
            firmware = UtfConvert.GetUtf8String(nFirmware);

            ApcApiInternalCAPI.apcFreeString(ref nSerial);
            ApcApiInternalCAPI.apcFreeString(ref nProtocol);
            ApcApiInternalCAPI.apcFreeString(ref nHostProtocol);
            ApcApiInternalCAPI.apcFreeString(ref nFirmware);

            return new PenRevisions(serial, protocol, hostProtocol, firmware);
        }
        
        /// <summary>
        /// Gets auto power off time
        /// </summary>
        /// ----------------------------------------------------------------------------
        public UInt16 GetAutoPowerOff()
        {
            UInt16 seconds = 0;
            // The seconds value is returned exactly as the native call wrote it.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetAutoPowerOff(_resourceHandle, ref seconds));
            return seconds;
        }

        /// <summary>
        /// Sets auto power off time
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void SetAutoPowerOff(UInt16 seconds)
        {
            // There is no range check here; acceptance is decided only by the status returned from
            // the native call.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcSetAutoPowerOff(_resourceHandle, seconds));
        }

        /// <summary>
        /// Gets the supported interval values in seconds
        /// </summary>
        /// ----------------------------------------------------------------------------
        public int[] GetSupportedValues()
        {
            // The list is constant and is not read from the pen. Values are in seconds, from 900
            // (15 minutes) up to 28800 (8 hours), and from 1800 on each value doubles the one
            // before.
            return new int[] { 0, 900, 1800, 3600, 7200, 14400, 28800 };
        }

        /// <summary>
        /// Gets Wake up time on pen
        /// </summary>
        /// ----------------------------------------------------------------------------
        public int GetWakeUpTime()
        {
            int interval = 0;
            // The interval is returned exactly as the native call wrote it.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetWakeUpTime(_resourceHandle, ref interval));
            return interval;
        }

        /// <summary>
        /// Sets Wake up time on pen
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void SetWakeUpTime(int interval)
        {
            // The interval is passed to the pen unchanged; a rejected value surfaces as an
            // APCException.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcSetWakeUpTime(_resourceHandle, interval));
        }

        /// <summary>
        /// Gets the Bluetooth state
        /// </summary>
        /// ----------------------------------------------------------------------------
        public bool GetBluetoothEnabled()
        {
            bool enabled = false;
            // The state is filled through a four-byte BOOL by default marshalling.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetBluetoothEnabled(_resourceHandle, ref enabled));
            return enabled;
        }

        /// <summary>
        /// Sets the Bluetooth state
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void SetBluetoothEnabled(bool enabled)
        {
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcSetBluetoothEnabled(_resourceHandle, enabled));
        }

        /// <summary>
        /// Gets the Bluetooth passcode
        /// </summary>
        /// ----------------------------------------------------------------------------
        public string GetBluetoothPin()
        {
            IntPtr nPin = IntPtr.Zero;
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetBluetoothPin(_resourceHandle, ref nPin));
            // The PIN string is copied before its native pointer is released.
            string pin = UtfConvert.GetUtf8String(nPin);
            ApcApiInternalCAPI.apcFreeString(ref nPin);
            
            return pin;
        }

        /// <summary>
        /// Sets the Bluetooth passcode
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void SetBluetoothPin(string pinCode)
        {
            // A four-digit PIN becomes a five-byte array: four UTF-8 bytes plus the terminating 0.
            byte[] pin = UtfConvert.StringToUtf8(pinCode);
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcSetBluetoothPin(_resourceHandle, pin));
        }

        /// <summary>
        /// Gets the Bluetooth Discoverable state
        /// </summary>
        /// ----------------------------------------------------------------------------
        public bool GetBluetoothDiscoverableAllowed()
        {
            bool discoverable = false;
            // The flag is filled through a four-byte BOOL by default marshalling.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetBluetoothDiscoverableAllowed(_resourceHandle, ref discoverable));
            return discoverable;
        }

        /// <summary>
        /// Sets the Pen Bluetooth Discoverable state
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void SetBluetoothDiscoverableAllowed(bool discoverableAllowed)
        {
            // The bool marshals as a four-byte BOOL holding 0 or 1.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcSetBluetoothDiscoverableAllowed(_resourceHandle, discoverableAllowed));
        }

        /// <summary>
        /// Checks if there is any encrypted pages available on the pen
        /// </summary>
        /// ----------------------------------------------------------------------------
        public int HasEncryptedData()
        {
            int result = 0;
            // Returns the int that the native call writes to its encryptedDataSize parameter,
            // unchanged.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcHasEncryptedData(_resourceHandle, ref result));
            return result;
        }

        /// <summary>
        /// Gets all encrypted pages 
        /// </summary>
        /// ----------------------------------------------------------------------------
        public byte[] GetEncryptedData()
        {
            //Create a buffer reference for the data transfer
            IntPtr dataBuffer = IntPtr.Zero;
            int dataSize = 0;
            // Unlike GetPages, this builds an array of exactly dataSize bytes instead of returning
            // null, then frees the native buffer.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetEncryptedData(_resourceHandle, ProgressFunction, IntPtr.Zero, ref dataBuffer, ref dataSize));

            byte[] encryptedByteset = new byte[dataSize];
            System.Runtime.InteropServices.Marshal.Copy(dataBuffer, encryptedByteset, 0, dataSize);
            ApcApiInternalCAPI.apcFreePageData(ref dataBuffer);
            return encryptedByteset;
        }

        /// <summary>
        /// Clears the fontent of encrypted pages
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void ClearEncryptedData()
        {
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcClearEncryptedData(_resourceHandle));
        }

        /// <summary>
        /// Installs certificate
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void InstallCertificate(CertificateInfo info, byte[] RSA_Exponent_Buffer, byte[] RSA_Modulus_Buffer, byte[] Digital_Signature)
        {
            // The certificate name goes as NUL-terminated UTF-8. Each key buffer is paired with
            // its length, and a null buffer is sent as a null pointer with length 0.
            byte[] nameAsBytes = UtfConvert.StringToUtf8(info.Name);
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcInstallCertificate(
                _resourceHandle,
                info.FormatVersion,
                nameAsBytes,
                info.SerialNumber,
                RSA_Exponent_Buffer,
                ((RSA_Exponent_Buffer != null) ? RSA_Exponent_Buffer.Length : 0),
                RSA_Modulus_Buffer,
                ((RSA_Modulus_Buffer != null) ? RSA_Modulus_Buffer.Length : 0),
                Digital_Signature,
                ((Digital_Signature != null) ? Digital_Signature.Length : 0)));

        }

        /// <summary>
        /// Gets certificate information
        /// </summary>
        /// ----------------------------------------------------------------------------
        public CertificateInfo GetCertificateInfo()
        {
            short formatVersion = 0;
            IntPtr nName = IntPtr.Zero;
            long serialNumber = 0;
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetCertificateInfo(
                    _resourceHandle, ref formatVersion, ref nName, ref serialNumber));
            string name = UtfConvert.GetUtf8String(nName);
            // Freed only when the native call returned a pointer; a zero pointer has already
            // produced an empty name.
            if (nName != IntPtr.Zero)
            {
                ApcApiInternalCAPI.apcFreeString(ref nName);
            }
            CertificateInfo certificateInfo = new CertificateInfo(formatVersion, name, serialNumber);
            return certificateInfo;
        }

        /// <summary>
        /// Clear pen certificate
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void ClearCertificate()
        {
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcClearCertificate(_resourceHandle));
        }

        /// <summary>
        /// Check pen for signing key (used for provision of signed data)
        /// </summary>
        /// ----------------------------------------------------------------------------
        public bool HasSigningKey()
        {
            bool fASignetKeyIsInstalled = false;
            // The flag is filled through a four-byte BOOL by default marshalling and stays false
            // unless set.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcHasSigningKey(_resourceHandle, ref fASignetKeyIsInstalled));
            return fASignetKeyIsInstalled;
        }

        /// <summary>
        /// Install signing key (used for provision of signed data)
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void InstallSigningKey(Int16 formatVersion, byte[] RSA_Exponent_Buffer, byte[] RSA_Modulus_Buffer, byte[] RSA_D_Buffer, byte[] RSA_P_Buffer, byte[] RSA_Q_Buffer, byte[] RSA_DMP1_Buffer, byte[] RSA_DMQ1_Buffer, byte[] RSA_IQMP_Buffer)
        {
            // Eight buffers, each followed by its length or by 0 when the buffer is null, in the
            // order the native prototype declares them.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcInstallSigningKey(
                _resourceHandle,
                formatVersion,
                RSA_Exponent_Buffer,
                ((RSA_Exponent_Buffer != null) ? RSA_Exponent_Buffer.Length : 0),
                RSA_Modulus_Buffer,
                ((RSA_Modulus_Buffer != null) ? RSA_Modulus_Buffer.Length : 0),
                RSA_D_Buffer,
                ((RSA_D_Buffer != null) ? RSA_D_Buffer.Length : 0),
                RSA_P_Buffer,
                ((RSA_P_Buffer != null) ? RSA_P_Buffer.Length : 0),
                RSA_Q_Buffer,
                ((RSA_Q_Buffer != null) ? RSA_Q_Buffer.Length : 0),
                RSA_DMP1_Buffer,
                ((RSA_DMP1_Buffer != null) ? RSA_DMP1_Buffer.Length : 0),
                RSA_DMQ1_Buffer,
                ((RSA_DMQ1_Buffer != null) ? RSA_DMQ1_Buffer.Length : 0),
                RSA_IQMP_Buffer,
                ((RSA_IQMP_Buffer != null) ? RSA_IQMP_Buffer.Length : 0)));
        }

        /// <summary>
        /// Clear pen signing key (used for provision of signed data)
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void ClearSigningKey()
        {
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcClearSigningKey(_resourceHandle));
        }

        /// <summary>
        /// Check if pen has certificate authenticator installed (purpose of the authenticator is to protect locking and unlocking penapp from unauthorized access)
        /// </summary>
        /// ----------------------------------------------------------------------------
        public bool HasCertificateAuthenticator()
        {
            bool fCertificateAuthenticatorIsInstalled = false;
            // The flag is filled through a four-byte BOOL by default marshalling and stays false
            // unless set.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcHasCertificateAuthenticator(_resourceHandle, ref fCertificateAuthenticatorIsInstalled));
            return fCertificateAuthenticatorIsInstalled;
        }

        /// <summary>
        /// Install certificate authenticater (purpose of authenticator is to protect locking and unlocking penapp from unauthorized access)
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void InstallCertificateAuthenticator(byte[] OldCertificateAuthenticator, byte[] NewCertificateAuthenticator)
        {
            // The currently installed authenticator is sent first and the replacement second, each
            // with its length or 0 when it is null.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcInstallCertificateAuthenticator(_resourceHandle,
                OldCertificateAuthenticator,
                OldCertificateAuthenticator != null ? OldCertificateAuthenticator.Length : 0,
                NewCertificateAuthenticator,
                NewCertificateAuthenticator != null ? NewCertificateAuthenticator.Length : 0
                ));
        }

        ~EvmetixPen()
        {
            // Finalization releases the native connection as well, through the same Dispose
            // override.
            Dispose(false);
        }


        /// <summary>
        /// Releases the pen
        /// </summary>
        /// ----------------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            // The zero check makes every call after the first successful release do nothing.
            if (_resourceHandle != IntPtr.Zero)
            {
                try
                {
                    // The field itself is passed by reference and then zeroed. Any exception from
                    // the native call is swallowed so that disposal and finalization do not throw.
                    ApcApiInternalCAPI.apcDisconnectPen(ref _resourceHandle);
                    _resourceHandle = IntPtr.Zero;
                }
                catch { }
            }
            
            // The base version only clears the handle.
            base.Dispose(disposing);
        }

        /// <summary>
        /// The function prototype of the callback when receiving page data
        /// </summary>
        /// ----------------------------------------------------------------------------
        private void ProgressFunction(string penSerial, int receivedBytes, int totalBytes,
                                      IntPtr pParam)
        {
            // Reports are dropped when no one has subscribed, and pParam is ignored.
            if (FProgress != null)
                FProgress(penSerial, receivedBytes, totalBytes);
        }

        /// <summary>
        /// Registers the progress function callback
        /// </summary>
        /// <remarks>
        /// void ApcGetPagesProgress(string penSerial, int receivedBytes, int totalBytes, void *pParam)
        /// peSerial Serial number of the Pen Id
        /// receivedBytes The data  bytes received so far
        /// totalBytes The total bytes
        /// pParam User parameter given in the apcGetPageData request
        /// returns nothing
        /// </remarks>
        /// ----------------------------------------------------------------------------
        public event ProgressHandler Progress
        {
            add
            {
                // Locking on the instance serializes adds and removes of progress handlers.
                lock (this)
                {
                    FProgress += value;
                }
            }
            remove
            {
                lock (this)
                {
                    FProgress -= value;
                }
            }
        }
    }
}
