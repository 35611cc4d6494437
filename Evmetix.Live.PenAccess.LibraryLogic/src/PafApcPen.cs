/*
 * Adds APC-specific operations on top of GenericPen: stroke download as PGC plus encrypted data,
 * password lock handling, Bluetooth PIN, certificates and signing keys, firmware upgrade, and USB
 * port and hub lookup. The lock state is cached in _locked and read through Locked, which
 * CheckIfLocked uses, so most operations fault with access denied until the device reports itself
 * unlocked. Stroke downloads set InProgress for their duration, while most other operations call
 * ThrowErrorIfInProgress first. Encrypted strokes are addressed by the single AllEncryptedAddress.
 * The get and remove methods separate it from regular addresses and handle it through the
 * IPenSynchronizableEncrypted calls.
 */
using System;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;
using Evmetix.GenericPenInterfaces;
using Evmetix.nApcApi;
using System.Collections.Generic;
using System.Text;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Concrete APC pen. The port and hub lookups expect the driver to be a PafApcPenDriver that
    /// can find a DFU pen with the same serial.
    /// </summary>
    internal class PafApcPen : GenericPen,
        IGetStrokesOperation,
        IGetStrokesPagesOperation,
        IGetPinOperation,
        ISetPinOperation,
        IIsLockedOperation,
        IIsPasswordSetOperation,
        IUnlockOperation,
        IGetPasswordHintOperation,
        ISetPasswordOperation,
        IRemovePasswordOperation,
        IInstallCertificateOperation,
        IGetCertificateInfoOperation,
        IClearCertificateOperation,
        IHasSigningKeyOperation,
        IInstallSigningKeyOperation,
        IClearSigningKeyOperation,
        IHasCertificateAuthenticatorOperation,
        IInstallCertificateAuthenticatorOperation,
        IUpgradeOperation,
        IGetPortOperation,
        IGetHubOperation
    {

        /// <summary>
        /// Starts true, so the first Locked read asks the device. This class never sets it back to
        /// true once it becomes false.
        /// </summary>
        bool _locked = true;

        public PafApcPen(IPen pen, string serial, IPenDriver penDriver,long vid,long pid)
            : base(InternalPenType.ApcPen, pen, serial, penDriver,vid,pid)
        {
        }

        /// <summary>
        /// Caches only the unlocked state. While _locked is true, every read calls
        /// IPenPassword.IsLocked, and after a false answer later reads return false without a
        /// device call. On a pen without IPenPassword every read throws an unsupported-operation
        /// fault, so CheckIfLocked blocks all guarded operations on such pens.
        /// </summary>
        private bool Locked
        {
            get
            {
                if (!_locked)
                    return _locked;

                if (!(_nativePen is IPenPassword))
                {
                    PAFLogger.Error("ApcPen.Locked: IPenPassword not implemented");
                    throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
                }

                _locked = ((IPenPassword)_nativePen).IsLocked();
                return _locked;
            }
        }

        #region IGetStrokesOperation Members

        /// <summary>
        /// Downloads all regular pages as one PGC buffer tagged with AllRegularAddress, then
        /// appends the encrypted block if there is one. InProgress is set here instead of checked,
        /// and the finally clears it even when the download throws.
        /// </summary>
        public InternalPenData[] GetStrokes()
        {
            InProgress = true;
            try
            {
                CheckIfLocked();
                List<InternalPenData> strokes = new List<InternalPenData>();
                if (!(_nativePen is IPenSynchronizablePGC))
                {
                    PAFLogger.Error("ApcPen.GetStrokes: IPenSynchronizablePGC not implemented");
                    throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
                }

                byte[] buffer = ((IPenSynchronizablePGC)_nativePen).GetAllPages();
                if (buffer != null)
                {
                    strokes.Add(new InternalPenData() { Type = InternalPenDataType.Pgc1x, Data = buffer, PageAddresses = new string[] { PageAddress.AllRegularAddress.ToString() } });
                }

                //Support encrypted data
                InternalPenData encryptedData = GetEncryptedStrokes();
                if (encryptedData != null)
                {
                    encryptedData.PageAddresses = new string[] { PageAddress.AllEncryptedAddress.ToString() };
                    strokes.Add(encryptedData);
                }

                return strokes.ToArray();
            }
            finally
            {
                InProgress = false;
            }
        }

        #endregion

        #region IGetStrokesPagesOperation Members

        /// <summary>
        /// Separates the encrypted marker from the regular addresses. For example, {p1, p2,
        /// AllEncrypted} fetches p1 and p2 as PGC and then, because the marker was present, the
        /// encrypted block.
        /// </summary>
        public InternalPenData[] GetStrokesPages(string[] pages)
        {
            InProgress = true;
            try
            {
                CheckIfLocked();
                List<string> addresses = new List<string>();
                bool encrypted = false;
                foreach (string 
                    address in pages)
                {
                    PageAddress addr = new PageAddress(address);
                    if (addr.IsEqual(PageAddress.AllEncryptedAddress))
                    {
                        encrypted = true;
                    }
                    else
                    {
                        addresses.Add(address);
                    }
                }

                List<InternalPenData> strokes = new List<InternalPenData>();
                if (!(_nativePen is IPenSynchronizablePGC))
                {
                    PAFLogger.Error("ApcPen.GetStrokes: IPenSynchronizablePGC not implemented");
                    throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
                }

                byte[] buffer = ((IPenSynchronizablePGC)_nativePen).GetPages(addresses.ToArray());
                if (buffer != null)
                {
                    // The PGC entry is tagged with a copy of the full request, encrypted marker
                    // included, not only the regular addresses that were fetched.
                    strokes.Add(new InternalPenData() { Type = InternalPenDataType.Pgc1x, Data = buffer, PageAddresses = (string[])pages.Clone() });
                }

                //Support encrypted data
                if (encrypted)
                {
                    // Encrypted data is fetched only when asked for, so a pen without the
                    // encrypted capability can still use this call for regular pages.
                    InternalPenData encryptedData = GetEncryptedStrokes();
                    if (encryptedData != null)
                    {
                        encryptedData.PageAddresses = new string[] { PageAddress.AllEncryptedAddress.ToString() };
                        strokes.Add(encryptedData);
                    }
                }
                

                return strokes.ToArray();
            }
            finally
            {
                InProgress = false;
            }
        }



        #endregion

        /// <summary>
        /// The base clears regular strokes first, with its in-progress and lock checks. Encrypted
        /// data is then cleared if present; a pen without that capability only gets an error
        /// logged.
        /// </summary>
        public override void RemoveStrokes()
        {
            base.RemoveStrokes();
            RemoveEncryptedStrokes();
        }

        /// <summary>
        /// The base removes the regular pages and skips the encrypted marker. This loop clears the
        /// encrypted data once, at the first marker found, and then stops.
        /// </summary>
        public override void RemoveStrokesPages(string[] pages)
        {
            base.RemoveStrokesPages(pages);
            PageAddress pg;
            foreach (string address in pages)
            {
                pg = new PageAddress(address);
                if (pg.IsEqual(PageAddress.AllEncryptedAddress))
                {
                    RemoveEncryptedStrokes();
                    return;
                }
            }
        }

        
        #region IGetPinOperation Members

        /// <summary>
        /// Needs an unlocked pen that implements IPenBluetooth.
        /// </summary>
        public string GetPin()
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            IPenBluetooth bt = _nativePen as IPenBluetooth;
            if (bt == null)
            {
                PAFLogger.Error("ApcPen.GetPin: IPenBluetooth not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            return bt.GetBluetoothPin();
        }

        #endregion

        #region ISetPinOperation Members

        /// <summary>
        /// The PIN string goes to the device as given, with no format check here.
        /// </summary>
        public void SetPin(string pinCode)
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            IPenBluetooth bt = _nativePen as IPenBluetooth;
            if (bt == null)
            {
                PAFLogger.Error("ApcPen.SetPin: IPenBluetooth not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            bt.SetBluetoothPin(pinCode);
        }

        #endregion

        #region IGetPasswordOperation Members

        /// <summary>
        /// Makes no CheckIfLocked call because it reports the lock state itself; see Locked for how
        /// the answer is cached.
        /// </summary>
        public bool IsLocked()
        {
            ThrowErrorIfInProgress();
            return Locked;
        }

        /// <summary>
        /// Can be called while locked, and always asks the device, unlike the cached Locked.
        /// </summary>
        public bool IsPasswordSet()
        {
            ThrowErrorIfInProgress();
            IPenPassword pw = _nativePen as IPenPassword;
            if (pw == null)
            {
                PAFLogger.Error("ApcPen.IsPasswordSet: IPenPassword not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            return pw.IsPasswordSet();
        }

        #endregion

        #region IUnlockPenOperation Members

        /// <summary>
        /// Returns at once when the pen is already unlocked. After the native Unlock, _locked is
        /// still true, so the next Locked read asks the device and only then records the unlocked
        /// state.
        /// </summary>
        public void Unlock(string password)
        {
            ThrowErrorIfInProgress();
            if (!Locked)
                return;

            IPenPassword pw = _nativePen as IPenPassword;
            if (pw == null)
            {
                PAFLogger.Error("ApcPen.Unlock: IPenPassword not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }
            pw.Unlock(password);
        }

        #endregion

        #region ISetPenPasswordOperation Members

        public string GetPasswordHint()
        {
            ThrowErrorIfInProgress();
            IPenPassword pw = _nativePen as IPenPassword;
            if (pw == null)
            {
                PAFLogger.Error("ApcPen.GetPasswordHint: IPenPassword not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            return pw.GetPasswordHint();
        }

        /// <summary>
        /// Checks the new password's UTF-8 length before calling the device, with 31 bytes as the
        /// maximum. So 31 ASCII characters pass, but 16 two-byte characters (32 bytes) are
        /// rejected. The old password and the hint are not checked here, and no lock check is made.
        /// </summary>
        public void SetPassword(string oldPassword, string newPassword, string newPasswordHint)
        {
            ThrowErrorIfInProgress();
            IPenPassword pw = _nativePen as IPenPassword;

            if (pw == null)
            {
                PAFLogger.Error("ApcPen.SetPassword: IPenPassword not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            Encoding enc = System.Text.Encoding.UTF8;
            if (enc.GetByteCount(newPassword) > 31)
            {
                throw new System.ArgumentException("Password format is wrong, password length should be less than 32 bytes.");
            }
            //Changing a password will not change or remove the password already encrypted strokes.
            pw.SetPasswordData(oldPassword, newPassword, newPasswordHint);
        }

        #endregion

        #region IRemovePenPasswordOperation Members

        /// <summary>
        /// The current password goes to the device to clear the password. There is no CheckIfLocked
        /// call, so this works on a locked pen.
        /// </summary>
        public void RemovePassword(string password)
        {
            ThrowErrorIfInProgress();
            IPenPassword pw = _nativePen as IPenPassword;

            if (pw == null)
            {
                PAFLogger.Error("ApcPen.RemovePassword: IPenPassword not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }
            //Changing a password will not change or remove the password already encrypted strokes.
            pw.RemovePasswordData(password);
        }

        #endregion

        #region IInstallCertificateOperation Members

        /// <summary>
        /// Copies the three CertificateInformation fields into a native CertificateInfo and passes
        /// the RSA exponent, modulus and signature bytes on unchanged.
        /// </summary>
        public void InstallCertificate(CertificateInformation info, byte[] rsaExponentBuffer, byte[] rsaModulusBuffer, byte[] digitalSignature)
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            IPenEncryption penEncryption = _nativePen as IPenEncryption;

            if (penEncryption == null)
            {
                PAFLogger.Error("ApcPen.InstallCertificate: IPenEncryption not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            penEncryption.InstallCertificate(new CertificateInfo(info.FormatVersion, info.Name, info.SerialNumber), rsaExponentBuffer, rsaModulusBuffer, digitalSignature);
        }

        #endregion

        #region IGetCertificateInfoOperation Members

        /// <summary>
        /// Converts the other way, returning a new CertificateInformation with the same three
        /// fields.
        /// </summary>
        public CertificateInformation GetCertificateInfo()
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            IPenEncryption penEncryption = _nativePen as IPenEncryption;

            if (penEncryption == null)
            {
                PAFLogger.Error("ApcPen.GetCertificateInfo: IPenEncryption not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }
            CertificateInfo info = penEncryption.GetCertificateInfo();
            return new CertificateInformation(info.FormatVersion, info.Name, info.SerialNumber);
        }

        #endregion

        #region IClearCertificateOperation Members

        public void ClearCertificate()
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            IPenEncryption penEncryption = _nativePen as IPenEncryption;

            if (penEncryption == null)
            {
                PAFLogger.Error("ApcPen.ClearCertificate: IPenEncryption not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            penEncryption.ClearCertificate();
        }

        #endregion

        #region IHasSigningKeyOperation Members

        public bool HasSigningKey()
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            IPenEncryption penEncryption = _nativePen as IPenEncryption;

            if (penEncryption == null)
            {
                PAFLogger.Error("ApcPen.HasSigningKey: IPenEncryption not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            return penEncryption.HasSigningKey();
        }

        #endregion

        #region IInstallSigningKeyOperation Members

        /// <summary>
        /// Passes every part of the RSA key holder to the device, private parts included.
        /// </summary>
        public void InstallSigningKey(RSAParametersHolder key)
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            IPenEncryption penEncryption = _nativePen as IPenEncryption;

            if (penEncryption == null)
            {
                PAFLogger.Error("ApcPen.InstallSigningKey: IPenEncryption not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            penEncryption.InstallSigningKey(1, key.Exponent, key.Modulus, key.D, key.P, key.Q, key.DP, key.DQ, key.InverseQ);
        }

        #endregion

        #region IClearSigningKeyOperation Members

        public void ClearSigningKey()
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            IPenEncryption penEncryption = _nativePen as IPenEncryption;

            if (penEncryption == null)
            {
                PAFLogger.Error("ApcPen.ClearSigningKey: IPenEncryption not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            penEncryption.ClearSigningKey();
        }

        #endregion

        #region IHasCertificateAuthenticatorOperation Members

        public bool HasCertificateAuthenticator()
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            IPenEncryption penEncryption = _nativePen as IPenEncryption;

            if (penEncryption == null)
            {
                PAFLogger.Error("ApcPen.HasCertificateAuthenticator: IPenEncryption not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            return penEncryption.HasCertificateAuthenticator();
        }

        #endregion

        #region IInstallCertificateAuthenticatorOperation Members

        /// <summary>
        /// Sends both the old and the new authenticator bytes to the device unchanged.
        /// </summary>
        public void InstallCertificateAuthenticator(byte[] oldCertificateAuthenticator, byte[] newCertificateAuthenticator)
        {
            ThrowErrorIfInProgress();
            CheckIfLocked();
            IPenEncryption penEncryption = _nativePen as IPenEncryption;

            if (penEncryption == null)
            {
                PAFLogger.Error("ApcPen.InstallCertificateAuthenticator: IPenEncryption not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            penEncryption.InstallCertificateAuthenticator(oldCertificateAuthenticator, newCertificateAuthenticator);
        }

        #endregion

        #region IUpgradeOperation Members

        /// <summary>
        /// The upgrader is bound to this pen's driver, and no progress or lock check is made.
        /// </summary>
        public IPenUpgrader CreateUpgrader()
        {
            return new PafApcPenUpgraderImpl(GetPenDriver());
        }

        #endregion


        #region IGetPortOperation Members

        /// <summary>
        /// Asks the matching DFU device for its location and returns only the port. GetHub repeats
        /// the same lookup for the hub, so each call searches the driver again.
        /// </summary>
        public uint GetPort()
        {
            DfuDiscovery dfu = FindDfuPen();
            UInt32 port, hub;
            dfu.GetDeviceLocation(out port, out hub);
            return port;
        }

        #endregion

        #region IGetHubOperation Members

        public uint GetHub()
        {
            DfuDiscovery dfu = FindDfuPen();
            UInt32 port, hub;
            dfu.GetDeviceLocation(out port, out hub);
            return hub;
        }

        #endregion

        public override object GetNativePen()
        {
            return _nativePen;
        }

        /// <summary>
        /// A locked pen gets an access-denied fault. A pen without IPenPassword gets the
        /// unsupported-operation fault thrown inside Locked.
        /// </summary>
        protected override void CheckIfLocked()
        {
            if (Locked)
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENACCESSDENIED);
        }

        private static string ParseFirmwareVersion(string applicationSoftware)
        {
            //Eg. 1.4_3237 => 3237
            string[] items = applicationSoftware.Split(new char[] { '_' }, 2);
            if (items.Length == 2)
                return items[1];
            else
                return applicationSoftware;
        }

        /// <summary>
        /// Finds the DFU pen with the same serial (_penId) through the driver. If the native object
        /// behind it is not a DfuDiscovery, an unsupported-operation fault is thrown.
        /// </summary>
        private DfuDiscovery FindDfuPen()
        {
            // Find the corresponding Dfu pen
            Live.PenAccess.LibraryLogic.PafApcPenDriver driver = _penDriver as PafApcPenDriver;
            PafApcDfuPen dfuPen = driver.GetDfuPenBySerial(_penId);
            DfuDiscovery dfu = dfuPen.GetNativePen() as DfuDiscovery;

            if (dfu == null)
            {
                PAFLogger.Error("ApcPen.GetPort: cann't get corresponding dfu pen");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            return dfu;
        }

        /// <summary>
        /// Returns null when the pen reports no encrypted data or when the device reports the
        /// operation as unsupported; other APC errors propagate. A pen without
        /// IPenSynchronizableEncrypted faults instead of returning null. PageAddresses is left
        /// unset, and callers fill it in.
        /// </summary>
        private InternalPenData GetEncryptedStrokes()
        {
            InternalPenData result = null;

            if (!(_nativePen is IPenSynchronizableEncrypted))
            {
                PAFLogger.Error("ApcPen.GetStrokesPages: IPenSynchronizableEncrypted not implemented");
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            try
            {
                if (((IPenSynchronizableEncrypted)_nativePen).HasEncryptedData() > 0)
                {
                    byte[] buffer = ((IPenSynchronizableEncrypted)_nativePen).GetEncryptedData();
                    result = new InternalPenData() { Type = InternalPenDataType.EncryptedStf2x, Data = buffer };
                }
            }
            catch (APCException ex)
            {
                if (ex.ErrorCode != PENSDK_ERROR.PENSDK_PENOPERATIONNOTSUPPORTED)
                    throw;
            }

            return result;
        }


        /// <summary>
        /// Unlike GetEncryptedStrokes, a missing capability is logged and ignored instead of
        /// thrown. Data is cleared only when HasEncryptedData reports a positive count.
        /// </summary>
        private void RemoveEncryptedStrokes()
        {

            if (!(_nativePen is IPenSynchronizableEncrypted))
            {
                PAFLogger.Error("ApcPen.RemoveEncryptedStrokes: IPenSynchronizableEncrypted not implemented");
                return;
            }

            try
            {
                if (((IPenSynchronizableEncrypted)_nativePen).HasEncryptedData() > 0)
                {
                    ((IPenSynchronizableEncrypted)_nativePen).ClearEncryptedData();
                }
            }
            catch (APCException ex)
            {
                if (ex.ErrorCode != PENSDK_ERROR.PENSDK_PENOPERATIONNOTSUPPORTED)
                    throw;
            }
        }

        private void _nativePen_Progress(string penSerial, int receivedBytes, int totalBytes)
        {
            double progress = (double)receivedBytes / (double)totalBytes;
            OnProgress((int)(progress * 100));
        }
    }
}
