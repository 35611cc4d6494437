/*
 * Drives one pen model by reading and writing named JSON and binary resources through the base
 * Pen's Get, Put, Delete and RunCommand calls. Reads deserialize a resource into a JSON object and
 * copy its fields into a driver-side type such as PenStatus, PenSettings or EncryptionKeyInfo.
 * Writes build a JSON object with only the relevant fields assigned, serialize it and Put it under
 * the same resource name. GetInfo also stores identity values in properties such as Id, TotalMem,
 * BtAddress and HwRev, and Error, IsLocked and IsPasswordSet all call it to answer. Several writes
 * and commands then call MarkCacheNotValid on the resource whose reported values they change.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Globalization;
using Evmetix.Live.Common;
using Evmetix.Live.Common.Json.Ares;
using Evmetix.Live.Common.Json;
using System.Security.Cryptography.X509Certificates;
using Evmetix.Live.PenDriver.Exceptions;
using UnexpectedException = Evmetix.Live.PenDriver.Exceptions.UnexpectedException;
using Evmetix.Live.Common.Ape.Exceptions;
using Evmetix.Live.PenDriver.Emulator;

namespace Evmetix.Live.PenDriver
{
    public class LivePen2P : Pen, IPenInfo, IPenStatus, IPenSettings, IPenStrokes,
         IPenFwBin, IPenTraceBin, IPenRunCommands, IPenEncryption, IPenCA, IPenSecurity
	{
        /// <summary>
        /// Starts empty, so HwRev reads as an empty string until GetInfo has stored a hardware
        /// revision from info.json.
        /// </summary>
        string _hwRev = "";

        /// <summary>
        /// Reads info.json once so the identity properties are filled at construction. Any failure
        /// is swallowed, so a pen that cannot be queried is still constructed, with those
        /// properties left unset.
        /// </summary>
        internal LivePen2P(FactoryPen pen) : base(pen) 
        {
            try { GetInfo(); }
            catch { }
        }        
        /// <summary>
        /// This constructor does not call GetInfo, so the identity properties stay unset until
        /// GetInfo is called.
        /// </summary>
        internal LivePen2P() { }
        public int TotalMem { get; private set; }
        /// <summary>
        /// Fetches info.json, deserializes it, logs every field and copies identity fields into
        /// this object's properties. It returns the deserialized Info so callers such as IsLocked
        /// and IsPasswordSet can read fields that have no property. A missing stream is raised as a
        /// ProtocolException.
        /// </summary>
        public Info GetInfo()
        {
            Info identityInfoJson = new Info();
            // previousInfoJson keeps pointing at the freshly constructed Info after
            // identityInfoJson is reassigned below. Each comparison therefore checks a field
            // against a new Info's default, and a field equal to that default leaves its property
            // as it was.
            Info previousInfoJson = identityInfoJson;

            try
            {
                MemoryStream jsonStream = this.Get("info.json");
                if (jsonStream != null)
                {                    
                    identityInfoJson = JsonDeserializer.ReadInfoStream(jsonStream);
                    
                    Logger.Info("Pen identity parameters read. VID = " + identityInfoJson.vid
                                                            + " PID = " + identityInfoJson.pid
                                                            + " FW Version = " + identityInfoJson.fwVersion
                                                            + " ObjRev = " + identityInfoJson.objRev
                                                            + " Pen ID = " + identityInfoJson.id
                                                            + " Total Memory = " + identityInfoJson.totalMem
                                                            + " Bluetooth address = " + identityInfoJson.btAddr
                                                            + " Error = " + identityInfoJson.error
                                                            + " PenLocked = " + identityInfoJson.penLocked
                                                            + " PasswordSet = " + identityInfoJson.pwdSet
                                                            + " HwRev = " + identityInfoJson.hwRev);

                    if (identityInfoJson.id != previousInfoJson.id)
                        Id = new PenId(identityInfoJson.id);
                    
                    if (identityInfoJson.vid != previousInfoJson.vid)
                        VendorId = identityInfoJson.vid;

                    if (identityInfoJson.pid != previousInfoJson.pid)
                        ProductId = identityInfoJson.pid;
                                                                                                                        
                    if (identityInfoJson.fwVersion != previousInfoJson.fwVersion)
                        FirmwareVersion = identityInfoJson.fwVersion;

                    if (identityInfoJson.objRev != previousInfoJson.objRev)
                        ObjRev = identityInfoJson.objRev;
                                        
                    if (identityInfoJson.totalMem != previousInfoJson.totalMem)
                        TotalMem = (int)identityInfoJson.totalMem;
                    
                    if (identityInfoJson.btAddr != previousInfoJson.btAddr)
                        BtAddress = ConvertBtToStringHexFormat(identityInfoJson.btAddr);
                                        
                    // Formatted with the invariant culture so the string does not depend on the
                    // machine's regional settings.
                    if (identityInfoJson.hwRev != previousInfoJson.hwRev)
                        HwRev = identityInfoJson.hwRev.ToString(CultureInfo.InvariantCulture);

                    if (identityInfoJson.error != previousInfoJson.error)
                        Error = identityInfoJson.error;
                }
                else
                {
                    Logger.Warn(_debugId, "Bad Pen Configuration! Missing info.json data.");
                    // A missing info.json is raised as a ProtocolException, which the FactoryPen
                    // constructor swallows and the Error getter turns into 0.
                    throw new ProtocolException("Bad Pen Configuration! Missing info.json data.");
                }
            }
            catch (Exception)
            {
                throw;
            }
                        
            return identityInfoJson;
        }

        public string BtAddress { get; private set; }
        public string HwRev
        {
            get { return _hwRev; }
            private set { _hwRev = value; }
        }

        /// <summary>
        /// Re-reads info.json on every get instead of returning a stored value. Any failure,
        /// including a missing info.json, yields 0, so a 0 cannot be told apart from a failed read.
        /// </summary>
        public ulong Error
        {
            get
            {
                ulong retVal = 0;
                try
                {
                    retVal = GetInfo().error;
                }
                catch { }

                return retVal;
            }
            private set
            {

            }
        }

        /// <summary>
        /// Reads status.json into a PenStatus, casting battery and usedMem to int. A missing stream
        /// is logged and raised as UnexpectedException. SetShipmentMode, SetBtDisc, SetFactoryReset
        /// and the encryption key methods mark this resource's cache not valid after changing
        /// values it reports.
        /// </summary>
        public PenStatus GetStatus()
        {
            try
            {
                MemoryStream jsonStream = Get("status.json");

                if (jsonStream != null)
                {
                    Status jsonResponse = JsonDeserializer.ReadStatusStream(jsonStream);

                    Logger.Info(_debugId, "Pen status parameters read. memFull = "
                               + jsonResponse.memFull
                               + " usedMem = " + jsonResponse.usedMem
                               + " battery = " + jsonResponse.battery
                               + " charging = " + jsonResponse.charging
                               + " btDisc = " + jsonResponse.btDisc
                               + " shipmentMode = " + jsonResponse.shipmentMode
                               + " encryption = " + jsonResponse.encrOn
                               + "hasCA = " + jsonResponse.hasCA);

                    PenStatus status = new PenStatus()
                    {
                        Battery = (int)jsonResponse.battery,
                        MemFull = jsonResponse.memFull,
                        UsedMem = (int)jsonResponse.usedMem,
                        Charging = jsonResponse.charging,
                        BtDisc = jsonResponse.btDisc,
                        ShipmentMode = jsonResponse.shipmentMode,
                        Encryption = jsonResponse.encrOn,
                        HasCA = jsonResponse.hasCA
                    };

                    return status;
                }
                Logger.Warn(_debugId, "Bad pen configuration! Missing status.json data.");
                throw new UnexpectedException("Failed to read pen status. An unexpected error occurred.");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads settings.json into a PenSettings, and raises UnexpectedException if the resource
        /// is missing. SetName calls this first to learn the handedness used for the display
        /// bitmap.
        /// </summary>
        public PenSettings GetSettings()
        {
            try
            {
                MemoryStream jsonStream = Get("settings.json");
                if (jsonStream == null)
                {
                    Logger.Warn(_debugId, "Bad pen configuration! Missing status.json data.");
                    throw new UnexpectedException("Failed to read pen settings. An unexpected error occurred.");
                }

                Settings jsonResponse = JsonDeserializer.ReadSettingsStream(jsonStream);

                Logger.Info(_debugId, "Pen settings read. time = "
                                           + jsonResponse.time
                                           + " name = " + jsonResponse.name
                                           + " btOn = " + jsonResponse.btOn
                                           + " btDisc =  leftHand = " + jsonResponse.leftHand);

                // A missing time becomes 0 so that reading Value below does not hit an empty
                // nullable, which would throw InvalidOperationException.
                if (!jsonResponse.time.HasValue)
                    jsonResponse.time = 0;

                // Comparing with true turns an absent btOn or leftHand into false. Casting the
                // double time to ulong drops any fraction, for example 12.9 becomes 12.
                PenSettings setting = new PenSettings()
                {
                    Name = jsonResponse.name,
                    Time = (ulong)jsonResponse.time.Value,
                    BtOn = jsonResponse.btOn == true,
                    LeftHand = jsonResponse.leftHand == true
                };

                return setting;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Validates the name, writes it to settings.json and, for pens whose ProductId is not
        /// 1808, also renders it into display.bin. The limit counts UTF-8 bytes, not characters: 24
        /// ASCII letters pass, but 13 'é' characters take 26 bytes and are rejected before anything
        /// is sent.
        /// </summary>
        public void SetName(string newName)
        {
            if (newName == null)
            {
                Logger.Warn(_debugId, "Trying to set the name in the pen to null.");
                throw new ArgumentException("Name is null.");
            }
            if (Encoding.UTF8.GetByteCount(newName) > 24)
            {                
                Logger.Info(_debugId, "Trying to set a too long pen settings name. Current value will remain. Max 24 bytes.");
                throw new ArgumentException("Trying to set a too long pen settings name. Current value will remain. Max 24 bytes.");
            }
            try
            {
                // Settings are read before the name is written so the pen's current LeftHand value
                // can orient the rendered name. If this read throws, nothing is written.
                PenSettings penSettings = this.GetSettings();

                Logger.Info(_debugId, "Setting name in pen to " + newName);
                // Only name is assigned; the other Settings fields keep their defaults.
                Settings settingsJson = new Settings();
                settingsJson.name = newName;
                Put(JsonSerializer.CreateSettingsStream(settingsJson), "settings.json");

                if (this.ProductId != 1808)
                {
                    // The font lives only for rendering and the write of display.bin, and the
                    // using block disposes it afterwards.
                    using (System.Drawing.Font displayFont = new System.Drawing.Font("Arial", 10))
                    {
                        // The name is drawn in 10-point Arial, and the returned byte array is
                        // wrapped in a MemoryStream for Put.
                        byte[] display = Utility.CreateBitmapBinary(newName, displayFont, true, penSettings.LeftHand);
                        Put(new MemoryStream(display), "display.bin");
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends a settings.json in which only time is assigned, through InternalSetSetting.
        /// </summary>
        public void SetTime(double newValue)
        {
            Logger.Info(_debugId, "Setting time in pen to " + newValue);
            Settings settingsJson = new Settings();
            settingsJson.time = newValue;
            InternalSetSetting(settingsJson);
        }

        /// <summary>
        /// The log line follows the write, so it appears only when the Put did not throw.
        /// </summary>
        public void SetLeftHand(bool newValue)
        {
            Settings settingsJson = new Settings();
            settingsJson.leftHand = newValue;
            InternalSetSetting(settingsJson);
            Logger.Info(_debugId, "Setting Left Hand on in pen to " + newValue);
        }

        public void SetBtOn(bool newValue)
        {
            Logger.Info(_debugId, "Setting BtOn in pen to " + newValue);
            Settings settingsJson = new Settings();
            settingsJson.btOn = newValue;
            InternalSetSetting(settingsJson);
        }

        /// <summary>
        /// Returns the stroke resource stream as Get hands it back. Unlike GetTraceBinData, its
        /// position is not reset here.
        /// </summary>
        public MemoryStream GetStrokes()
        {
            return Get("strokes.stf2");
        }
                
        public void RemoveStrokes()
        {
            Delete("strokes.stf2");
        }

        /// <summary>
        /// Builds a FirmwareUpgrader for this pen over the same communication source. A
        /// PenDriverException is logged and rethrown unchanged. Any other exception is logged and
        /// replaced by UnexpectedException, so callers see one of those two types.
        /// </summary>
        public FirmwareUpgrader FirmwareUpgrader()
        {
            try
            {
                FirmwareUpgrader returnValue = new FirmwareUpgrader(this, _communicationSource);
                return returnValue;
            }
            catch (PenDriverException pde)
            {
                Logger.Warn(_debugId + ": The FirmwareUpgrader could not be created.", pde);
                throw;
            }
            catch (Exception exception)
            {
                Logger.Warn(_debugId + ": The FirmwareUpgrader could not be created.", exception);
                throw new UnexpectedException("GetFirmwareUpgrader failed due to an unexpected exception.");
            }
        }
                
        public MemoryStream GetTraceBinData()
        {
            Logger.Info(_debugId, "Getting trace data from pen with ID " + this.Id);
            MemoryStream traceBinData = Get("trace.bin");
            // Rewinds to the start so the caller reads the whole trace from the first byte.
            traceBinData.Position = 0;
            Logger.Info(_debugId, "Trace data received successfully.");
            return traceBinData;
        }

        /// <summary>
        /// Shipment mode is sent as a command, not a setting. status.json reports shipmentMode, so
        /// its cache is marked not valid after the command returns.
        /// </summary>
        public void SetShipmentMode(bool newValue)
        {
            Logger.Info(_debugId, "Setting shipment mode in pen to " + newValue);
            Command commandJson = new Command();
            commandJson.shipmentMode = newValue;
            RunCommand(commandJson);
            MarkCacheNotValid("status.json");
        }

        /// <summary>
        /// btDisc is also reported in status.json, so that cache is marked not valid once the
        /// command succeeds.
        /// </summary>
        public void SetBtDisc(bool newValue)
        {
            Logger.Info(_debugId, "Setting BtDisc in pen to " + newValue);
            Command commandJson = new Command();
            commandJson.btDisc = newValue;
            RunCommand(commandJson);
            MarkCacheNotValid("status.json");
        }
             
        /// <summary>
        /// Sends a factory reset command. A PenException whose message contains "The pen is no
        /// longer connected." is taken as the reset having run, and the method returns without
        /// invalidating any cache. Any other PenException propagates. On normal completion both
        /// settings.json and status.json are marked not valid.
        /// </summary>
        public void SetFactoryReset()
        {
            try
            {
                Logger.Info(_debugId, "Command factory reset in pen to");
                Command commandJson = new Command();
                commandJson.factReset = true;
                RunCommand(commandJson);
            }
            catch (PenException e)
            {
                if (e.Message.Contains("The pen is no longer connected."))
                {
                    return;
                }
                throw;
            }
            MarkCacheNotValid("settings.json");
            MarkCacheNotValid("status.json");
        }

        /// <summary>
        /// Reads encryptkey.json and returns only its name and serial. A missing stream is raised
        /// as UnexpectedException.
        /// </summary>
        public EncryptionKeyInfo GetEncryptionKeyInfo()
        {
            try
            {
                MemoryStream jsonStream = Get("encryptkey.json");
                if (jsonStream == null)
                {
                    Logger.Warn(_debugId, "Bad pen configuration! Missing status.json data.");
                    throw new UnexpectedException("Failed to read certificate info. An unexpected error occurred.");
                }

                EncryptionKey jsonResponse = JsonDeserializer.ReadEncryptionKeyStream(jsonStream);

                Logger.Info(_debugId, "Pen certificate info. name = " + jsonResponse.name + " serial = " + jsonResponse.serial);

                return new EncryptionKeyInfo()
                {
                    Name = jsonResponse.name,
                    Serial = jsonResponse.serial
                };
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the key name, serial, exponent, modulus and signature to encryptkey.json, with the
        /// byte arrays turned into hex strings by Converts.BytesToHexString. status.json is marked
        /// not valid afterwards because it reports whether encryption is on.
        /// </summary>
        public void InstallEncryptionKey(string keyName, ulong serialNumber, byte[] keyExp, byte[] keyMod, byte[] signature)
        {
            EncryptionKey encryptionKeyJson = new EncryptionKey();
            encryptionKeyJson.name = keyName;
            encryptionKeyJson.serial = serialNumber;
            encryptionKeyJson.exp = Converts.BytesToHexString(keyExp);
            encryptionKeyJson.mod = Converts.BytesToHexString(keyMod);
            encryptionKeyJson.signature = Converts.BytesToHexString(signature);

            try
            {
                Put(JsonSerializer.CreateEncryptionKeyStream(encryptionKeyJson), "encryptkey.json");
                MarkCacheNotValid("status.json");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deleting encryptkey.json changes the encryption flag reported in status.json, so that
        /// cache is marked not valid after a successful delete.
        /// </summary>
        public void RemoveEncryptionKey()
        {
            try
            {
                Delete("encryptkey.json");
                MarkCacheNotValid("status.json");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the old and new certificate authenticator to ca.json as hex strings. Null
        /// arguments are replaced by empty arrays so that both the log line and the hex conversion
        /// always receive an array.
        /// </summary>
        public void InstallCertificateAuthenticator(byte[] oldCertificateAuthenticator, byte[] newCertificateAuthenticator)
        {
            if (oldCertificateAuthenticator == null)
            {
                oldCertificateAuthenticator = new byte[] { };
            }
            if (newCertificateAuthenticator == null)
            {
                newCertificateAuthenticator = new byte[] { };
            }
            // BitConverter.ToString writes bytes as dash-separated hex pairs, for example { 0x0A,
            // 0xFF } logs as 0A-FF.
            Logger.Info(_debugId, string.Format("Installing Certificate Authenticator: old: {0}, new {1}", BitConverter.ToString(oldCertificateAuthenticator), BitConverter.ToString(newCertificateAuthenticator)));
            Ca encryptionJson = new Ca();
            encryptionJson.oldCA = Converts.BytesToHexString(oldCertificateAuthenticator);
            encryptionJson.newCA = Converts.BytesToHexString(newCertificateAuthenticator);
            InternalSetCertificateAuthenticator(encryptionJson);
        }

        /// <summary>
        /// Each call re-reads info.json through GetInfo, which also refreshes the identity
        /// properties. A failed read propagates instead of being mapped to false.
        /// </summary>
        public bool IsLocked()
        {
            return GetInfo().penLocked;
        }

        /// <summary>
        /// Like IsLocked, this goes to the pen through GetInfo on every call.
        /// </summary>
        public bool IsPasswordSet()
        {
            return GetInfo().pwdSet;
        }
                
        /// <summary>
        /// Sends the password to pwd.json to unlock the pen. Null and empty passwords are rejected
        /// locally with ArgumentException before anything is sent.
        /// </summary>
        public void Unlock(string password)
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

                UnlockPwd unlockPwdJson = new UnlockPwd();
                unlockPwdJson.pwd = password;
                Put(JsonSerializer.CreateUnlockPwdStream(unlockPwdJson), "pwd.json");
                // Marked not valid only after a successful Put; if Put throws, this step is
                // skipped.
                MarkCacheNotValid("pwd.json");
            }
            catch (Exception ex)
            {
                // MapPasswordRelatedException sees the failure first. If it returns instead of
                // throwing, the original exception is rethrown with its stack trace kept.
                MapPasswordRelatedException(ex, "Failed to unlock the pen.");
                throw;
            }
        }

        /// <summary>
        /// Returns the hint stored in pwd.json. It returns an empty string when the resource is
        /// missing, cannot be parsed or has no hint. Parse errors are swallowed, but an exception
        /// from Get itself still propagates because Get sits outside the try.
        /// </summary>
        public String GetPasswordHint()
        {
            string retVal = "";
            MemoryStream jsonStream = Get("pwd.json");
            if (jsonStream != null)
            {
                try
                {
                    Pwd jsonResponse = JsonDeserializer.ReadPwdStream(jsonStream);
                    if (jsonResponse.hint != null)
                        retVal = jsonResponse.hint;
                }
                catch (Exception)
                { }
            }

            return retVal;
        }

        /// <summary>
        /// Sends the old password, new password and hint together in one Pwd object to pwd.json. A
        /// null old password and a null hint are sent as empty strings. The new password must be
        /// non-null and non-empty.
        /// </summary>
        public void SetPassword(string oldPassword, string newPassword, string newPasswordHint)
        {
            if (oldPassword == null)
            {
                oldPassword = "";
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
                Logger.Info(_debugId, "Setting new password in pen");
                Pwd setPwdJson = new Pwd();
                setPwdJson.pwd = oldPassword;
                setPwdJson.newPwd = newPassword;
                setPwdJson.hint = newPasswordHint;
                Put(JsonSerializer.CreatePwdStream(setPwdJson), "pwd.json");
                MarkCacheNotValid("pwd.json");
            }
            catch (Exception ex)
            {
                MapPasswordRelatedException(ex, "Failed to set password in pen.");
                throw;
            }
        }

        /// <summary>
        /// Removes the password by writing pwd.json with the given current password and an empty
        /// newPwd. Only null is rejected, so an empty current password is still sent to the pen.
        /// </summary>
        public void RemovePassword(string password)
        {
            if (password == null)
            {
                Logger.Warn(_debugId, "Trying to set the password in the pen to null.");
                throw new ArgumentException("Password is null.");
            }
            try
            {
                Logger.Info(_debugId, "Setting password in pen to empty");
                Pwd setPwdJson = new Pwd();
                setPwdJson.pwd = password;
                setPwdJson.newPwd = "";
                Put(JsonSerializer.CreatePwdStream(setPwdJson), "pwd.json");
                MarkCacheNotValid("pwd.json");
            }
            catch (Exception ex)
            {
                MapPasswordRelatedException(ex, "Failed to set remove in pen.");
                throw;
            }
        }
        

        /// <summary>
        /// Shared by SetTime, SetLeftHand and SetBtOn. It serializes a Settings object in which
        /// only the caller's field was assigned and Puts it to settings.json.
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
        /// Serializes the Ca object built by InstallCertificateAuthenticator and Puts it to
        /// ca.json.
        /// </summary>
        private void InternalSetCertificateAuthenticator(Ca encryption)
        {
            try
            {
                Put(JsonSerializer.CreateCertificateAuthenticatorStream(encryption), "ca.json");
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
