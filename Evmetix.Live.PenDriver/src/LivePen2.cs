/*
 * Drives one pen through a file-like protocol inherited from Pen. Named resources such as
 * info.json, status.json, settings.json, encryptkey.json, pwd.json, strokes.stf2 and trace.bin are
 * read with Get, written with Put and removed with Delete. JSON results are turned into typed
 * objects by JsonDeserializer, and writes are built with JsonSerializer. Actions such as shipment
 * mode, discoverability and factory reset go through RunCommand instead. After a write or command
 * that changes what another file reports, MarkCacheNotValid is called for that file name.
 */
using System;
using System.Globalization;
using System.IO;
using Evmetix.Live.Common;
using Evmetix.Live.Common.Ape;
using Evmetix.Live.Common.Ape.Exceptions;
using Evmetix.Live.Common.Json.Ares;

namespace Evmetix.Live.PenDriver
{
    public class LivePen2 : Pen, IPenInfo, IPenEncryption, IPenCA, IPenFwBin,
                            IPenSettings, IPenStatus, IPenStrokes,
                            IPenTraceBin, IPenRunCommands, IPenSecurity, IDisposable
    {
        /// <summary>
        /// Set only by GetInfo, so IsLocked and IsPasswordSet call GetInfo first instead of
        /// trusting these fields.
        /// </summary>
        internal bool _penLocked;
        internal bool _passwordSet;

        internal LivePen2(IPenSource communicationSource, ICommandFactory factory)
            : base(communicationSource, factory)
        {
        }

        internal LivePen2()
        {
        }

        /// <summary>
        /// Info is read right after the handshake to fill Id, versions, memory and Bluetooth
        /// address. Any failure is swallowed, so the pen can exist with those properties unset.
        /// </summary>
        internal LivePen2(FactoryPen pen)
            : base(pen)
        {
            try
            {
                GetInfo();                                
            }
            catch { }
        }

        #region IPenInfo Members

        public int TotalMem { get; private set; }
        public string BtAddress { get; private set; }

        /// <summary>
        /// Starts as "" so HwRev is never null, even when info.json was never read or carried the
        /// Info default for hwRev.
        /// </summary>
        private string _hwRev = "";
        public string HwRev 
        { 
            get { return _hwRev; }
            private set { _hwRev = value; }
        }

        #endregion

        #region Public methods

        #region Strokes & Data

        public MemoryStream GetStrokes()
        {
            return Get("strokes.stf2");
        }        

        public MemoryStream GetTraceBinData()
        {
            Logger.Info(_debugId, "Getting trace data from pen with ID " + Id);
            var traceData = Get("trace.bin");
            // Position is reset to 0 so the caller reads from the first byte, whatever position
            // Get left the stream at.
            traceData.Position = 0;
            Logger.Info(_debugId, "Trace data received successfully.");
            return traceData;
        }

        public void RemoveStrokes()
        {
            Delete("strokes.stf2");
        }

        #endregion

        public Info GetInfo()
        {
            // Return a new info as default
            var newInfo = new Info();
            // oldInfo is a freshly built Info, not the pen's current values. So a property is
            // assigned only when the read field differs from the Info default; a field equal to
            // the default leaves the property as it was.
            var oldInfo = newInfo;
            try
            {
                MemoryStream infoStream = Get("info.json");
                // A null stream means no info.json answer, and it is turned into
                // ProtocolException. Exceptions from Get or ReadInfoStream pass through unchanged.
                if (infoStream != null)
                {
                    var info = JsonDeserializer.ReadInfoStream(infoStream);
                    Logger.Info("Pen identity parameters read. VID = " + info.vid + " PID = " + info.pid +
                                " FW Version = " + info.fwVersion + " ObjRev = " + info.objRev + " Pen ID = " +
                                info.id + " Total Memory = " + info.totalMem + " Bluetooth address = " +
                                info.btAddr + " Error = " +
                                info.error + " PenLocked = " + info.penLocked + " PasswordSet = " + info.pwdSet +
                                " HwRev = " + info.hwRev);

                    // Compare and set the new properties
                    if (info.id != oldInfo.id)
                        Id = new PenId(info.id);
                    if (info.vid != oldInfo.vid)
                        VendorId = info.vid;
                    if (info.pid != oldInfo.pid)
                        ProductId = info.pid;
                    if (info.fwVersion != oldInfo.fwVersion)
                        FirmwareVersion = info.fwVersion;
                    if (info.objRev != oldInfo.objRev)
                        ObjRev = info.objRev;
                    if (info.totalMem != oldInfo.totalMem)
                        TotalMem = (int) info.totalMem;
                    if (info.btAddr != oldInfo.btAddr)
                        BtAddress = ConvertBtToStringHexFormat(info.btAddr);
                    if (info.hwRev != oldInfo.hwRev)
                        HwRev = info.hwRev.ToString(CultureInfo.InvariantCulture);
                    // These three are copied on every successful read, unlike the properties
                    // above, so Error, IsLocked and IsPasswordSet always reflect the latest
                    // info.json.
                    _error = info.error;
                    _penLocked = info.penLocked;
                    _passwordSet = info.pwdSet;
                    newInfo = info;
                }
                else
                {
                    Logger.Warn(_debugId, "Bad Pen Configuration! Missing info.json data.");
                    throw new ProtocolException("Bad Pen Configuration! Missing info.json data.");
                }
            }
            catch (Exception)
            {
                throw;
            }
            return newInfo;
        }

        /// <summary>
        /// Reads status.json into a new PenStatus. A null stream becomes UnexpectedException, and
        /// the numeric fields are cast to int.
        /// </summary>
        public virtual PenStatus GetStatus()
        {
            try
            {
                var statusStream = Get("status.json");
                if (statusStream != null)
                {
                    var statusJson = JsonDeserializer.ReadStatusStream(statusStream);
                    Logger.Info(_debugId, "Pen status parameters read. memFull = " + statusJson.memFull +
                                          " usedMem = " + statusJson.usedMem + " battery = " + statusJson.battery +
                                          " charging = " + statusJson.charging + " btDisc = " + statusJson.btDisc +
                                          " shipmentMode = " + statusJson.shipmentMode + " encryption = " +
                                          statusJson.encrOn + "hasCA = " + statusJson.hasCA);
                    return new PenStatus
                               {
                                   Battery = (int) statusJson.battery,
                                   MemFull = statusJson.memFull,
                                   UsedMem = (int) statusJson.usedMem,
                                   Charging = statusJson.charging,
                                   BtDisc = statusJson.btDisc,
                                   ShipmentMode = statusJson.shipmentMode,
                                   Encryption = statusJson.encrOn,
                                   HasCA = statusJson.hasCA
                               };
                }

                Logger.Warn(_debugId, "Bad pen configuration! Missing status.json data.");
                throw new UnexpectedException("Failed to read pen status. An unexpected error occurred.");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public PenSettings GetSettings()
        {
            try
            {
                var settingsStream = Get("settings.json");
                if (settingsStream == null)
                {
                    Logger.Warn(_debugId, "Bad pen configuration! Missing status.json data.");
                    throw new UnexpectedException("Failed to read pen settings. An unexpected error occurred.");
                }
                var settingsJson = JsonDeserializer.ReadSettingsStream(settingsStream);

                Logger.Info(_debugId, "Pen settings read. time = " + settingsJson.time + " name = "
                                      + settingsJson.name + " btOn = " + settingsJson.btOn + " btDisc = "
                                      + " leftHand = " + settingsJson.leftHand);

                // A missing time is stored as 0 so the ulong cast below has a value.
                if (!settingsJson.time.HasValue)
                {
                    settingsJson.time = 0;
                }
                var penSettings = new PenSettings
                                      {
                                          Name = settingsJson.name,
                                          Time = (ulong) settingsJson.time.Value,
                                          BtOn = settingsJson.btOn.GetValueOrDefault(true) && settingsJson.btOn.HasValue,
                                          LeftHand =
                                              settingsJson.leftHand.GetValueOrDefault(true) &&
                                              settingsJson.leftHand.HasValue
                                      };
                return penSettings;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the name and serial of the installed key from encryptkey.json; a null stream
        /// becomes UnexpectedException.
        /// </summary>
        public virtual EncryptionKeyInfo GetEncryptionKeyInfo()
        {
            try
            {
                var encryptionKeyStream = Get("encryptkey.json");
                if (encryptionKeyStream == null)
                {
                    Logger.Warn(_debugId, "Bad pen configuration! Missing status.json data.");
                    throw new UnexpectedException("Failed to read certificate info. An unexpected error occurred.");
                }
                var encrypkeyJson = JsonDeserializer.ReadEncryptionKeyStream(encryptionKeyStream);

                Logger.Info(_debugId, "Pen certificate info. name = "
                                      + encrypkeyJson.name + " serial = " + encrypkeyJson.serial);

                var encrypKeyInfo = new EncryptionKeyInfo
                                        {
                                            Name = encrypkeyJson.name,
                                            Serial = encrypkeyJson.serial
                                        };
                return encrypKeyInfo;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public virtual void InstallEncryptionKey(string keyName, ulong serialNumber, byte[] keyExp, byte[] keyMod,
                                                 byte[] signature)
        {
            // Exponent, modulus and signature travel as hex strings made by
            // Converts.BytesToHexString.
            var encrypKeyJson = new EncryptionKey
                                    {
                                        name = keyName,
                                        serial = serialNumber,
                                        exp = Converts.BytesToHexString(keyExp),
                                        mod = Converts.BytesToHexString(keyMod),
                                        signature = Converts.BytesToHexString(signature)
                                    };
            try
            {
                Put(JsonSerializer.CreateEncryptionKeyStream(encrypKeyJson), "encryptkey.json");
                // status.json is marked because it reports encryption (encrOn), which installing a
                // key can change.
                MarkCacheNotValid("status.json");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public virtual void RemoveEncryptionKey()
        {
            try
            {
                Delete("encryptkey.json");
                // Same reason as in InstallEncryptionKey: removing the key changes the encryption
                // flag in status.json.
                MarkCacheNotValid("status.json");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void SetTime(double newValue)
        {
            Logger.Info(_debugId, "Setting time in pen to " + newValue);
            // Only time is set on the Settings object, and it is written to settings.json through
            // InternalSetSetting.
            InternalSetSetting(new Settings {time = newValue});
        }

        public void SetShipmentMode(bool newValue)
        {
            Logger.Info(_debugId, "Setting shipment mode in pen to " + newValue);
            // Shipment mode is sent as a command, not a settings write. status.json is marked
            // because it reports shipmentMode.
            RunCommand(new Command {shipmentMode = newValue});
            MarkCacheNotValid("status.json");
        }

        public void SetLeftHand(bool newValue)
        {
            Logger.Info(_debugId, "Setting Left Hand on in pen to " + newValue);
            InternalSetSetting(new Settings {leftHand = newValue});
        }
        public void SetBtOn(bool newValue)
        {
            Logger.Info(_debugId, "Setting BtOn in pen to " + newValue);
            InternalSetSetting(new Settings {btOn = newValue});
        }

        public void SetBtDisc(bool newValue)
        {
            Logger.Info(_debugId, "Setting BtDisc in pen to " + newValue);
            RunCommand(new Command {btDisc = newValue});
            MarkCacheNotValid("status.json");
        }

        public void SetFactoryReset()
        {
            try
            {
                Logger.Info(_debugId, "Command factory reset in pen to");
                RunCommand(new Command {factReset = true});
            }
            catch (Exceptions.PenException ex)
            {
                // Very rare case. Pen disconnected when the chance has happened to send factreset command.
                if (ex.Message.Contains("The pen is no longer connected."))
                {
                    // Returning here also skips marking settings.json and status.json, so those
                    // keep whatever state they had before the reset.
                    return;
                }
                throw;
            }
            // A reset can change both settings and status, so both are marked.
            MarkCacheNotValid("settings.json");
            MarkCacheNotValid("status.json");
        }

        public void SetName(string newName)
        {
            if (newName == null)
            {
                Logger.Warn(_debugId, "Trying to set the name in the pen to null.");
                throw new ArgumentException("Name is null.");
            }

            var encoding = System.Text.Encoding.UTF8;
            // The limit counts UTF-8 bytes, not characters: 24 ASCII letters pass, 25 fail, and 12
            // two-byte characters such as "é" reach exactly 24.
            if (encoding.GetByteCount(newName) > 24)
            {
                Logger.Info(_debugId,
                            "Trying to set a too long pen settings name. Current value will remain. Max 24 bytes.");
                throw new ArgumentException("Trying to set a too long pen settings name. Current value will remain. Max 24 bytes.");

            }

            try
            {
                // Settings are read before the write so the bitmap below can use the pen's current
                // LeftHand value. This also means a failing read stops the rename.
                PenSettings currentSettings = GetSettings();
                Logger.Info(_debugId, "Setting name in pen to " + newName);
                var settingsJson = new Settings {name = newName};
                Put(JsonSerializer.CreateSettingsStream(settingsJson), "settings.json");

                // For every ProductId except 1808, the name is also drawn as a bitmap in 10pt
                // Arial and written to display.bin. This happens after settings.json is written,
                // so a failure here leaves the new name stored but not drawn.
                if (ProductId != 1808)
                {
                    using (var font = new System.Drawing.Font("Arial", 10.0f))
                    {
                        var bitmap = Utility.CreateBitmapBinary(newName, font, true,
                                                                currentSettings.LeftHand);
                        Put(new MemoryStream(bitmap), "display.bin");
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public virtual void InstallCertificateAuthenticator(byte[] oldCertificateAuthenticator,
                                                            byte[] newCertificateAuthenticator)
        {
            // Null arrays count as empty ones, so logging and hex conversion never see null.
            if (oldCertificateAuthenticator == null)
            {
                oldCertificateAuthenticator = new byte[0];
            }
            if (newCertificateAuthenticator == null)
            {
                newCertificateAuthenticator = new byte[0];
            }
            Logger.Info(_debugId, string.Format("Installing Certificate Authenticator: old: {0}, new {1}",
                                                BitConverter.ToString(oldCertificateAuthenticator),
                                                BitConverter.ToString(newCertificateAuthenticator)));

            var cA = new Ca
                         {
                             oldCA = Converts.BytesToHexString(oldCertificateAuthenticator),
                             newCA = Converts.BytesToHexString(newCertificateAuthenticator)
                         };
            // The result goes to ca.json through InternalSetCertificateAuthenticator.
            InternalSetCertificateAuthenticator(cA);
        }

        #endregion

        #region IExtendedPenInfo

        /// <summary>
        /// Each read refreshes info.json through GetInfo and ignores any failure, so it returns the
        /// last known error value when the pen cannot be reached. The setter does nothing.
        /// </summary>
        public ulong Error
        {
            get
            {
                try
                {
                    GetInfo();
                }
                catch { }
                return _error;
            }
            private set { }
        }

        /// <summary>
        /// PenDriverException is rethrown as it is. Any other exception is logged and replaced by
        /// UnexpectedException, so the original survives only in the log.
        /// </summary>
        public FirmwareUpgrader FirmwareUpgrader()
        {
            try
            {
                var fwBuilder = new FirmwareUpgrader(this, _communicationSource);
                return fwBuilder;
            }
            catch (Exceptions.PenDriverException ex)
            {
                Logger.Warn(_debugId + ": The FirmwareUpgrader could not be created.", ex);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Warn(_debugId + ": The FirmwareUpgrader could not be created.", ex);
                throw new UnexpectedException("GetFirmwareUpgrader failed due to an unexpected exception.");
            }
        }

        #endregion

        #region IPenSecurity Members

        /// <summary>
        /// Unlike Error, this lets GetInfo failures reach the caller.
        /// </summary>
        public virtual bool IsLocked()
        {
            GetInfo();
            return _penLocked;
        }

        public virtual bool IsPasswordSet()
        {
            GetInfo();
            return _passwordSet;
        }

        /// <summary>
        /// Returns "" when Get returns null, when pwd.json cannot be parsed, or when it has no
        /// hint. Exceptions from Get itself are outside the try and pass through.
        /// </summary>
        public virtual string GetPasswordHint()
        {
            var hint = "";

            var pwdStream = Get("pwd.json");
            if (pwdStream != null)
            {
                try
                {
                    var pwdJson = JsonDeserializer.ReadPwdStream(pwdStream);
                    if (pwdJson.hint != null)
                        hint = pwdJson.hint;
                }
                catch (Exception)
                {
                }
            }
            return hint;
        }

        /// <summary>
        /// Null and empty passwords are rejected before anything is sent to the pen.
        /// </summary>
        public virtual void Unlock(string password)
        {
            if (password == null)
            {
                Logger.Warn(_debugId, "Provided password in null.");
                throw new ArgumentException("Password is null.");
            }
            if (password == "")
            {
                Logger.Warn(_debugId, "Trying to unlock with empty password.");
                throw new ArgumentException("Password is empty.");
            }

            try
            {
                Logger.Info(_debugId, "Unlocking the pen");
                var unlockPwdJson = new UnlockPwd {pwd = password};
                Put(JsonSerializer.CreateUnlockPwdStream(unlockPwdJson), "pwd.json");
                MarkCacheNotValid("pwd.json");
            }
            catch (Exception ex)
            {
                // The exception goes to MapPasswordRelatedException first; if that returns, the
                // original exception is rethrown.
                MapPasswordRelatedException(ex, "Failed to unlock the pen.");
                throw;
            }
        }

        public virtual void SetPassword(string password, string newPassword, string newPasswordHint)
        {
            // A null current password is sent as "", while the new password must be non-empty; a
            // null hint is also sent as "".
            if (password == null)
            {
                password = "";
            }
            if (newPassword == null)
            {
                Logger.Warn(_debugId, "Trying to set the newPassword in the pen to null.");
                throw new ArgumentException("New Password is null.");
            }
            if (newPassword == "")
            {
                Logger.Warn(_debugId, "Trying to set the empty newPassword.");
                throw new ArgumentException("New Password is empty.");
            }
            if (newPasswordHint == null)
            {
                newPasswordHint = "";
            }

            try
            {
                Logger.Info(_debugId, "Setting password in pen.");
                var pwdJson = new Pwd {pwd = password, newPwd = newPassword, hint = newPasswordHint};
                Put(JsonSerializer.CreatePwdStream(pwdJson), "pwd.json");
                MarkCacheNotValid("pwd.json");
            }
            catch (Exception ex)
            {
                MapPasswordRelatedException(ex, "Failed to set password in pen.");
                throw;
            }
        }

        public virtual void RemovePassword(string password)
        {
            if (password == null)
            {
                Logger.Warn(_debugId, "Trying to set the password in the pen to null.");
                throw new ArgumentException("Password is null.");
            }

            try
            {
                Logger.Info(_debugId, "Setting password in pen to empty");
                // Removal is written as a pwd.json update whose new password is "", and no hint is
                // set.
                var pwdJson = new Pwd {pwd = password, newPwd = ""};
                Put(JsonSerializer.CreatePwdStream(pwdJson), "pwd.json");
                MarkCacheNotValid("pwd.json");
            }
            catch (Exception ex)
            {
                MapPasswordRelatedException(ex, "Failed to set remove in pen.");
                throw;
            }
        }

        #endregion

        #region Private methods
 
        /// <summary>
        /// Writes the partial Settings object to settings.json. No file is marked afterwards,
        /// unlike the command-based setters.
        /// </summary>
        private void InternalSetSetting(Settings settingsJson)
        {
            try
            {
                Put(JsonSerializer.CreateSettingsStream(settingsJson), "settings.json");
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Sets the Certificate Authenticator in the pen
        /// </summary>
        private void InternalSetCertificateAuthenticator(Ca encryption)
        {
            try
            {
                // The CA payload is written to ca.json; exceptions are rethrown unchanged.
                Put(JsonSerializer.CreateCertificateAuthenticatorStream(encryption), "ca.json");
            }
            catch (Exception) { 
                throw;
            }
        }


        #endregion
    }
}
