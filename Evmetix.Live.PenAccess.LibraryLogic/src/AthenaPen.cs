using System;
using System.Linq;
using System.Text;
using Evmetix.Live.PenDriver;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;
using System.IO;
using System.Net.NetworkInformation;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen class wrapper around Athena pen
    /// </summary>
    internal class AthenaPen : BasicPen,
        IGetStrokesOperation,
        IRemoveStrokesOperation,
        IGetUsedMemoryOperation,
        IGetTotalMemoryOperation,
        IGetFirmwareVersionOperation,
        IGetVIDOperation,
        IGetPIDOperation,
        IGetPropertyOperation,
        ISetPropertyOperation,
        IUpgradeOperation,
        IGetBatteryStatusOperation,
        ILowLevelGetOperation,
        ILowLevelSetOperation,
        ILowLevelDeleteOperation,
        IFactoryResetOperation,
        IGetErrorOperation,
        IGetPenSpecificError,
        IRecoverOperation,
#pragma warning disable 612,618
        IDisposable,
#pragma warning restore 612,618
        IGetPortOperation,
        IGetHubOperation,
        IHasCertificateAuthenticatorOperation,
        IInstallCertificateAuthenticatorOperation,
        IInstallCertificateOperation,
        IGetCertificateInfoOperation,
        IClearCertificateOperation,
        IClearSigningKeyOperation,
        IGetConnectionTypeOperation,
        IIsLockedOperation,
        IIsPasswordSetOperation,
        IUnlockOperation,
        IGetPasswordHintOperation,
        ISetPasswordOperation,
        IRemovePasswordOperation
    {
        /// <summary>
        /// Reference to the actual Athena pen
        /// </summary>
        private Evmetix.Live.PenDriver.Pen _realAthenaPen;

        /// <summary>
        /// The connection type used for this pen
        /// </summary>
        private ConnectionType _connectionType;
        
        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="athenaPen">Athena pen</param>
        public AthenaPen(Evmetix.Live.PenDriver.Pen realAthenaPen, string penId, bool emulated, ConnectionType connectionType, IPenDriver penDriver)
            : base(InternalPenType.LivePen2, penId, emulated, penDriver)
        {
            _realAthenaPen = realAthenaPen;
            _connectionType = connectionType;
            
            _realAthenaPen.ProgressEvent += new Pen.ProgressEventHandler(_realAthenaPen_ProgressEvent);
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="athenaPen">Athena pen</param>
        public AthenaPen(InternalPenType penType, Evmetix.Live.PenDriver.Pen realAthenaPen, string penId, bool emulated, ConnectionType connectionType, IPenDriver penDriver)
            : base(penType, penId, emulated, penDriver)
        {
            _realAthenaPen = realAthenaPen;
            _connectionType = connectionType;

            _realAthenaPen.ProgressEvent += new Pen.ProgressEventHandler(_realAthenaPen_ProgressEvent);
        }

        public AthenaPen(Evmetix.Live.PenDriver.Pen realAthenaPen, string penId, IPenDriver penDriver)
            : base(InternalPenType.LivePen2, penId, penDriver)
        {
            _realAthenaPen = realAthenaPen;

            _realAthenaPen.ProgressEvent += new Pen.ProgressEventHandler(_realAthenaPen_ProgressEvent);
        }

        /// <summary>
        /// This is only used when the pen needs to be reinitialised
        /// </summary>
        /// <param name="pen"></param>
        public void SetPen(Evmetix.Live.PenDriver.Pen pen)
        {
            this._realAthenaPen = pen;
        }
        
        /// <summary>
        /// Get pen ID
        /// </summary>
        /// <returns>Pen ID in string</returns>
        public override string GetID()
        {
            if (Util.IsDefaultId(this._penId))
            {
                // Missing ID, retry reading pen info.json
                try
                {
                    PAFLogger.Info(string.Format("AthenaPen.GetID: Pen Id is default ({0}) thus trying to read info.json from the pen", this._penId));
                    IPenInfo penInfo = this._realAthenaPen as IPenInfo;
                    if (penInfo == null)
                    {
                        throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
                    }
                    penInfo.GetInfo();
                    this._penId = this._realAthenaPen.Id.ToString();
                    PAFLogger.Info("AthenaPen.GetID: Pen Id succesfully updated");
                }
                catch (Exception ex)
                {
                    PAFLogger.Error("AthenaPen.GetID: Failed to read info.json from the pen", ex);
                }
            }

            return this._penId;
        }

        /// <summary>
        /// Get the strokes from the pen
        /// </summary>
        /// <returns>InternalPenData object</returns>
        public InternalPenData[] GetStrokes()
        {
            try
            {
                AthenaHelpers.CheckZombiePen(_realAthenaPen);
                CheckIfLocked();

                InProgress = true;
                // Check if IPenStrokes inteface is supported and if so, branch
                IPenStrokes psinf = _realAthenaPen as IPenStrokes;
                if (psinf == null)
                {
                    throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
                }

                // Get the strokes in form of an evmetix pen file
                using (MemoryStream strokes = psinf.GetStrokes())
                {
#region Convert MemoryStream to byte form...
                    byte[] tmp = new byte[strokes.Length];
                    strokes.Position = 0;
                    strokes.Read(tmp, 0, (int)strokes.Length);
#endregion

#region Evmetix pen file structure...
                    // Evmetix pen file structure
                    //                   pen session0          pen session1
                    // 4 bytes file version
                    // 10 bytes file type (Evmetix STF)
                    // 8 bytes meta info (STK)
                    // 8 bytes jlink info (TIM)
                    // x bytes data
                    // 10 bytes file type (Evmetix STF)
                    // 8 bytes meta info (STK2)
                    // 8 bytes jlink info (TIM)
                    // x bytes data
                    // N times (just add a pen session)
                    // 11 bytes EOF marker
#endregion

#region Analyze buffer and convert...
                    InternalPenData penData = null;
                    bool isEvmetixPenFile = false;
                    bool isUsbPenFile = false;
                    
                    // Check that seems to be an Evmetix pen file
                    if (tmp != null && tmp.Length >= 14 + 8)
                    {
                        byte[] filetypeBuf = new byte[10];
                        Array.Copy(tmp, 4, filetypeBuf, 0, 10);
                        string fileType = Encoding.UTF8.GetString(filetypeBuf);

                        if (fileType.StartsWith("Evmetix STF"))
                        {
                            isEvmetixPenFile = true;
                        }
                    }

                    // Check if this is global digital ink buffer (aka DV file)
                    if (tmp != null && tmp.Length >= 21)
                    {
                        byte[] filetypeBuf = new byte[4];
                        Array.Copy(tmp, 0, filetypeBuf, 0, 4);
                        string dataBlockID = Encoding.UTF8.GetString(filetypeBuf);

                        if (dataBlockID.StartsWith("E01"))
                        {
                            isUsbPenFile = true;
                        }
                    }

                    if (isUsbPenFile)
                    {
                        // Easiest case, Athena pen stores values in DV form and pen where these files are read are USB pens (I1). No conversion needed
                        penData = new InternalPenData();
                        penData.Type = InternalPenDataType.Binary;
                        penData.Data = tmp;
                        
                        // Return back correct data type
                        return new InternalPenData[] { penData };
                    }
                    else if (isEvmetixPenFile)
                    {
                        // Store as STF 
                        penData = new InternalPenData();
                        penData.Type = InternalPenDataType.Stf2x;
                        penData.Data = tmp;
                        penData.PageAddresses = new string[] { PageAddress.AllRegularAddress.ToString() };

                        // Return back correct data type
                        return new InternalPenData[] { penData };
                    }
                    else 
                    {
                        PAFLogger.Info("AthenaPen.GetStrokes: Strokes seams to be corrupted");

                        penData = new InternalPenData();
                        penData.Type = InternalPenDataType.Stf2x;
                        penData.Data = tmp;
                        penData.PageAddresses = new string[] { PageAddress.AllRegularAddress.ToString() };

                        return new InternalPenData[] { penData };
                    }
#endregion
                }
            }
            finally
            {
                InProgress = false;
            }
        }

        /// <summary>
        /// Remove strokes from pen
        /// </summary>
        public void RemoveStrokes()
        {
            ThrowErrorIfInProgress();

            AthenaHelpers.CheckZombiePen(this._realAthenaPen);
            CheckIfLocked();

            // Check if IPenStrokes inteface is supported and if so, branch
            IPenStrokes psinf = _realAthenaPen as IPenStrokes;
            if (psinf == null)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            // Remove strokes from the pen
            psinf.RemoveStrokes();
        }

        /// <summary>
        /// Get used memory in bytes
        /// </summary>
        /// <returns>Used memory in bytes</returns>
        public long GetUsedMemory()
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);
            CheckIfLocked();

            // Check if IPenSTatus inteface is supported and if so, branch
            IPenStatus penStatus = _realAthenaPen as IPenStatus;
            if (penStatus == null)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            // Return the used memory
            return penStatus.GetStatus().UsedMem;
        }

        /// <summary>
        /// Get total memory in bytes
        /// </summary>
        /// <returns>Total memory in bytes</returns>
        public long GetTotalMemory()
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);
            
            // Get the pen info
            IPenInfo penInfo = this._realAthenaPen as IPenInfo;
            if (penInfo == null)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            // Return the total memory
            return penInfo.TotalMem;
        }

        /// <summary>
        /// Get Battery status
        /// </summary>
        /// <returns>Battery strength</returns>
        public int GetBatteryStatus()
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);
            CheckIfLocked();


            // Check if IPenSTatus inteface is supported and if so, branch
            IPenStatus penStatus = _realAthenaPen as IPenStatus;
            if (penStatus == null)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            // Return the battery status
            return penStatus.GetStatus().Battery;
        }

        /// <summary>
        /// Get firmware version
        /// </summary>
        /// <returns>Firmware version in string</returns>
        public string GetFirmwareVersion()
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            return this._realAthenaPen.FirmwareVersion;
        }

        /// <summary>
        /// Get vendor id (Note! API do not have hadling of failing VID/PID)
        /// </summary>
        /// <returns>Vendor id</returns>
        public long GetVID()
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            return this._realAthenaPen.VendorId;
        }

        /// <summary>
        /// Get Product id (Note! API do not have hadling of failing VID/PID)
        /// </summary>
        /// <returns>Product id</returns>
        public long GetPID()
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            return this._realAthenaPen.ProductId;
        }

        /// <summary>
        /// Get a property value from the pen
        /// </summary>
        /// <param name="propertyId">Property id to fetch</param>
        /// <returns>property value</returns>
        public PenProperty GetProperty(InternalPropertyID propertyId)
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            // Create new property object and let it do the unique handling
            IProperty prop = PropertyFactory.Instance.GetPropertyObject(propertyId, this);
            return prop.Get(this);
        }

        public uint GetPort()
        {
            ThrowErrorIfInProgress();

            return this._realAthenaPen.GetPort();
        }

        public uint GetHub()
        {
            ThrowErrorIfInProgress();

            return this._realAthenaPen.GetHub();
        }

        /// <summary>
        /// Set a property 
        /// </summary>
        /// <param name="propertyId">Property Id</param>
        /// <param name="propertyValue">Property Value</param>
        public void SetProperty(InternalPropertyID propertyId, PenProperty propertyValue)
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            IProperty prop = PropertyFactory.Instance.GetPropertyObject(propertyId, this);
            prop.Set(this, propertyValue);
        }

        /// <summary>
        /// Generate a pen updater object that knowns how to update Athena pens
        /// </summary>
        /// <returns>Pen Updater</returns>
        public IPenUpgrader CreateUpgrader()
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            // Return upgrader
            return new AthenaPenUpgraderImpl(base.GetPenDriver());
        }


        /// <summary>
        /// Get specific object instance from the pen by id
        /// </summary>
        /// <param name="id">id of object instance</param>
        /// <returns>stream to the object instance or null if not found</returns>
        public Stream Get(String id)
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            return this._realAthenaPen.Get(id);
        }

        /// <summary>
        /// Set specific object instance in the pen by id
        /// </summary>
        /// <param name="id">id of object instance</param>
        /// <param name="data">stream to the object instance</param>
        public void Set(String id, Stream data)
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            this._realAthenaPen.Put(data as MemoryStream, id);
        }

        /// <summary>
        /// Delete specific object instance from the pen by id
        /// </summary>
        /// <param name="id">id of object instance</param>
        public void Delete(String id)
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            this._realAthenaPen.Delete(id);
        }

        /// <summary>
        /// Call this method to reset the pen
        /// </summary>
        public void FactoryReset()
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            // Check if IPenRunCommands inteface is supported and if so, branch
            IPenRunCommands pruinf = _realAthenaPen as IPenRunCommands;
            if (pruinf == null)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            // Reset the pen
            pruinf.SetFactoryReset();
        }

        /// <summary>
        /// Get the last detected self-diagnostic error
        /// </summary>
        /// <returns>error enum</returns>
        public PEN_ERROR GetError()
        {
            if (this.InProgress)
            {
                return PEN_ERROR.PAF_SUCCESS;
            }

            if (this._realAthenaPen.IsZombie)
            {
                return PEN_ERROR.PAF_PENNOTCONNECTED;
            }

            // Check if IPenInfo inteface is supported and if so, branch
            IPenInfo penInf = this._realAthenaPen as IPenInfo;
            if (penInf == null)
            {
                return PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED;
            }

            return NativeToPafError(penInf.Error);
        }

        /// <summary>
        /// Get native pen specific error code
        /// </summary>
        public ulong GetPenSpecificError()
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            // Check if IPenInfo inteface is supported and if so, branch
            IPenInfo penInf = this._realAthenaPen as IPenInfo;
            if (penInf == null)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            return penInf.Error;
        }

        /// <summary>
        /// Request recovering of pen
        /// </summary>
        /// <returns></returns>
        public PEN_ERROR Recover()
        {
            ThrowErrorIfInProgress();

            // Check if IPenInfo inteface is supported and if so, branch
            IPenInfo penInf = this._realAthenaPen as IPenInfo;
            if (penInf == null)
            {
                return PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED;
            }

            ulong error = penInf.Error;
            if (error == 0)
            {
                // No known pen error can be resolved at this state
                return PEN_ERROR.PAF_SUCCESS;
            }

            // Try to recover by reading pens info.json
            try
            {
                penInf.GetInfo();
                // The above method is suppose to throw an exception when an error occurs, we catch it here
                // and assume recovery succeded.
            }
            catch
            {
            }
            return GetError();
        }

        /// <summary>
        /// IDisposable Interface method
        /// </summary>
        public void Dispose()
        {
            if (_realAthenaPen != null)
            {
                _realAthenaPen.Dispose();
                _realAthenaPen = null;
            }
        }

        /// <summary>
        /// Get native pen (special class) from Athena driver
        /// </summary>
        /// <returns>The Athena pen object</returns>
        public override object GetNativePen()
        {
            return _realAthenaPen;
        }

        /// <summary>
        /// Check if certificate authenticator exist in pen
        /// </summary>
        /// <returns>true= exist, false = dont exist</returns>
        public bool HasCertificateAuthenticator()
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);
            CheckIfLocked();

            // Check if IPenStatus inteface is supported and if so, branch
            IPenStatus penStatus = _realAthenaPen as IPenStatus;
            if (penStatus == null)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            // Check authenticator
            return penStatus.GetStatus().HasCA;
        }

        /// <summary>
        /// Install certificate authenticator in pen
        /// </summary>
        /// <param name="oldCertificateAuthenticator">Old CA</param>
        /// <param name="newCertificateAuthenticator">New CA to put in</param>
        public void InstallCertificateAuthenticator(byte[] oldCertificateAuthenticator, byte[] newCertificateAuthenticator)
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);
            CheckIfLocked();

            // Check if IPenCA inteface is supported and if so, branch
            IPenCA penCA = _realAthenaPen as IPenCA;
            if (penCA == null)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            // Handle problem with installing eCA at the moment with error codes feature since pen creation
            // will most probably failed anyway.
            try
            {
                penCA.InstallCertificateAuthenticator(oldCertificateAuthenticator, newCertificateAuthenticator);
            }
            catch (Exception ex)
            {
                PAFLogger.Error("AthenaPen.InstallCertificateAuthenticator: Failed to set new CA into pen.", ex);
                
                
                // Pen will most probably not work anymore, we should ask for it to be power cycled "moving"
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_FAIL);
            }
        }

        /// <summary>
        /// Clear security key (AVAILABLE FROM API 1.1)
        /// </summary>
        public void ClearSigningKey()
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);
            CheckIfLocked();

            throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
        }

        /// <summary>
        /// Clear eSK and eCert in pen (AVAILABLE FROM API 1.4)
        /// </summary>
        public void ClearCertificate()
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);
            CheckIfLocked();

            // Check if IPenEncryption inteface is supported and if so, branch
            IPenEncryption pe = _realAthenaPen as IPenEncryption;
            if (pe == null)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            pe.RemoveEncryptionKey();
        }

        /// <summary>
        /// Get certificate info (AVAILABLE IN NEW API)
        /// </summary>
        /// <returns>Certificate name and serial</returns>
        public CertificateInformation GetCertificateInfo()
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);
            CheckIfLocked();

            // Check if IPenEncryption inteface is supported and if so, branch
            IPenEncryption pe = _realAthenaPen as IPenEncryption;
            if (pe == null)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            EncryptionKeyInfo eki = pe.GetEncryptionKeyInfo();
            return new CertificateInformation(1, eki.Name, (long)eki.Serial);
        }

        /// <summary>
        /// Install certificate (AVAILABLE FROM API 1.4)
        /// </summary>
        /// <param name="info">Certificate name and serial</param>
        /// <param name="rsaExponentBuffer">RSA exponent buffer</param>
        /// <param name="rsaModulusBuffer">RSA modulus buffer</param>
        /// <param name="digitalSignature">Digital signature</param>
        public void InstallCertificate(CertificateInformation info, byte[] rsaExponentBuffer, byte[] rsaModulusBuffer, byte[] digitalSignature)
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);
            CheckIfLocked();

            // Check if IPenEncryption inteface is supported and if so, branch
            IPenEncryption pe = _realAthenaPen as IPenEncryption;
            if (pe == null)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }

            pe.InstallEncryptionKey(info.Name, (ulong)info.SerialNumber, rsaExponentBuffer, rsaModulusBuffer, digitalSignature);
        }

        /// <summary>
        /// Check if a pen has a password set.   If yes then unlocking is needed. 
        /// </summary
        /// <returns>if yes then unlocking is needed. </returns>
        /// system exceptions
        public bool IsLocked()
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            // Check if IPenSecurity inteface is supported and if so, branch
            IPenSecurity penCA = _realAthenaPen as IPenSecurity;
            return penCA != null && penCA.IsLocked();
        }

        /// <summary>
        /// Check if a password is set.  
        /// </summary
        /// <returns>if yes then a password is set. </returns>
        /// system exceptions
        public bool IsPasswordSet()
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            // Check if IPenSecurity inteface is supported and if so, branch
            IPenSecurity penCA = _realAthenaPen as IPenSecurity;
            return penCA != null && penCA.IsPasswordSet();
        }

        /// <summary>
        /// Unlock a pen and setting the security level to a new stage. 
        /// </summary>
        /// <param name="password">Password string in UTF-8</param>
        /// system exceptions
        public void Unlock(string password)
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            // Check if IPenSecurity inteface is supported and if so, branch
            IPenSecurity penCA = _realAthenaPen as IPenSecurity;
            if (penCA == null)
            {
                return;
            }

            penCA.Unlock(password);
        }

        /// <summary>
        /// Get password hint. 
        /// </summary>
        /// <returns>Password string in UTF-8</returns>
        /// system exceptions
        public string GetPasswordHint()
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            // Check if IPenSecurity inteface is supported and if so, branch
            IPenSecurity penCA = _realAthenaPen as IPenSecurity;
            if (penCA != null)
            {
                return penCA.GetPasswordHint();
            }

            return "";
        }

        /// <summary>
        /// Set password. 
        /// </summary>
        /// <param name="oldPassword">old password string in UTF-8</param>
        /// <param name="newPassword">new password string in UTF-8</param>
        /// <param name="newPasswordHint">new password string in UTF-8</param>
        /// system exceptions
        public void SetPassword(string oldPassword, string newPassword, string newPasswordHint)
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            //We need to check length of password in bytes because it will be sent over the air
            // credential must be no more than 31 byte
            Evmetix.Live.PenDriver.IPenSecurity penCA = _realAthenaPen as Evmetix.Live.PenDriver.IPenSecurity;
            if (penCA != null)
            {
                System.Text.Encoding unicode = Encoding.UTF8;
                if (unicode.GetByteCount(newPassword) > 31)
                {
                    throw new System.ArgumentException("Password format is wrong, password length should be less than 32 bytes.");
                }

                penCA.SetPassword(oldPassword, newPassword, newPasswordHint);
            }
        }

        /// <summary>
        /// Remove password. 
        /// </summary>
        /// system exceptions
        public void RemovePassword(string password)
        {
            ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            Evmetix.Live.PenDriver.IPenSecurity penCA = _realAthenaPen as Evmetix.Live.PenDriver.IPenSecurity;
            if (penCA != null)
            {
                penCA.RemovePassword(password);
            }
        }

        /// <summary>
        /// Determine the connection type for this pen
        /// </summary>
        /// <returns>the connnection type</returns>
        public ConnectionType GetConnectionType()
        {
            return this._connectionType;
        }

        /// <summary>
        /// Method to verify if a pen is locked if lock functionality is supported by API
        /// </summary>
        /// <exception cref="FaultException">if pen is locked</exception>
        internal void CheckIfLocked()
        {
            if (this.IsLocked() == true)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENACCESSDENIED);
            }
        }

        protected override string GetIdFromPen()
        {
            this.ThrowErrorIfInProgress();
            AthenaHelpers.CheckZombiePen(this._realAthenaPen);

            return this._realAthenaPen.Id.ToString();
        }

        /// <summary>
        /// eventhandler for progress event on driver. 
        /// Here we will map received values onto the public API.
        /// </summary>
        /// <param name="sender">The pen that raised the change event</param>
        /// <param name="transferredBytes">Bytes of data transferred</param>
        /// <param name="expectedTotalBytes">Bytes of expected data to transfer</param>
        /// <returns></returns>
        private void _realAthenaPen_ProgressEvent(Pen sender, long transferredBytes, long expectedTotalBytes)
        {
            // Prevent divison with 0
            if (expectedTotalBytes == 0)
            {
                return;
            }

            double progress = (((double)transferredBytes / (double)expectedTotalBytes));
            OnProgress((int)(progress * 100));
        }

        /// <summary>
        /// Method to map native error codes to PAF error codes
        /// </summary>
        /// <param name="error">Native error code</param>
        /// <returns>PAF error code</returns>
        private PEN_ERROR NativeToPafError(ulong error)
        {
            switch (error)
            {
                case 0:
                    {
                        return PEN_ERROR.PAF_SUCCESS;
                    }

                default:
                    {
                        return PEN_ERROR.PAF_PENPANIC;
                    }
            }
        }
    }
}
