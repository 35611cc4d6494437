/*
 * Exposes one BasicPen to service callers by turning each contract call into a call on the pen
 * through the matching capability interface. Every feature method casts the pen with "as" to a
 * single operation interface and passes the result to Utils.CheckOperationSupported. It then calls
 * the operation and logs through PAFLogger, tagged with the identifier cached by GetID. Progress
 * reported by the pen is caught by a handler attached in the constructor and in the Pen setter,
 * and passed to a ProgressImplementation that callers join or leave through SubscribeForEvents and
 * UnsubscribeFromEvents. The pen field, the cached identifier and the progress object are shared
 * by all calls on the instance.
 */
using System;
using System.ServiceModel;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;
using Evmetix.Live.PenAccess.LibraryLogic;

namespace Evmetix.Live.PenAccess.PenService
{

    /// <summary>
    /// With InstanceContextMode.Single one object serves every client, and ConcurrencyMode.Multiple
    /// lets WCF run several calls on it at once, so _pen, _debugId and _progressImpl can be read
    /// and written by overlapping calls. UseSynchronizationContext false keeps calls from being
    /// marshalled onto the host's synchronization context. The ErrorBehavior attribute names
    /// PenErrorHandler as the handler type for errors from these calls.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    [ErrorBehavior(typeof(PenErrorHandler))]
    class GenericPenContractImpl : IGenericPenContract, IEventContainerContract
    {

        #region Member variables

        /// <summary>
        /// Pen that every contract call is forwarded to; it is set by the constructor and replaced
        /// only through the Pen setter, which moves the progress subscription along with it.
        /// </summary>
        private Evmetix.Live.PenAccess.LibraryLogic.BasicPen _pen = null;

        /// <summary>
        /// Created with the instance and never reassigned here, it receives each percentage from
        /// _pen_Progressing and holds the event subscriptions managed by SubscribeForEvents and
        /// UnsubscribeFromEvents.
        /// </summary>
        private ProgressImplementation _progressImpl = new ProgressImplementation();

        /// <summary>
        /// Tag passed as the first argument to every PAFLogger call; it stays empty until GetID
        /// first runs and afterwards holds the last identifier read from the pen.
        /// </summary>
        private String _debugId = string.Empty;
        #endregion

        #region Constructor

        /// <summary>
        /// The pen must be non-null, since its Progressing event is subscribed straight away; from
        /// then on, progress from this pen reaches _pen_Progressing.
        /// </summary>
        internal GenericPenContractImpl(BasicPen pen)
        {
            this._pen = pen;
            this._pen.Progressing += new ProgressDelegate(_pen_Progressing);
        }
        #endregion

        /// <summary>
        /// Gets or sets the pen.
        /// </summary>
        /// <value>The pen.</value>
        public BasicPen Pen
        {
            get
            {
                return _pen;
            }
            // The handler is detached from the old pen before the new one is stored, so the old
            // pen no longer drives this instance's progress. Removing a newly built delegate works
            // because delegates compare equal by target and method. A null value is stored first
            // and then throws NullReferenceException on the subscription, leaving _pen null.
            set
            {
                _pen.Progressing -= new ProgressDelegate(_pen_Progressing);
                _pen = value;
                _pen.Progressing += new ProgressDelegate(_pen_Progressing);
            }
        }

        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <returns></returns>
        public String GetID()
        {
            // Besides returning the pen's identifier, this caches it in _debugId, so only log
            // entries written after the first GetID call carry the pen's identifier.
            this._debugId = this._pen.GetID();
            PAFLogger.Info( _debugId, "GenericPenContractImpl.GetID");
            return this._debugId;
        }

        /// <summary>
        /// Forwarded straight to the pen with no capability check and no log entry, as is
        /// IsEmulated.
        /// </summary>
        public InternalPenType GetPenType()
        {
            return this._pen.GetPenType();
        }

        /// <summary>
        /// Gets all strokes on the pen
        /// </summary>
        /// <returns></returns>
        public InternalPenData[] GetStrokes()
        {
            PAFLogger.Info( _debugId, "GenericPenContractImpl.GetStrokes: start");

            // The as-cast yields null when the pen's class lacks this capability, and that result
            // goes to Utils.CheckOperationSupported before it is used; every feature method below
            // repeats this guard with its own interface.
            IGetStrokesOperation op = this._pen as IGetStrokesOperation;

            Utils.CheckOperationSupported(op);

            InternalPenData[] strokes = null;
            strokes = op.GetStrokes();

            // Written only when op.GetStrokes returns without throwing, so a start entry with no
            // success entry after it marks a read that failed.
            PAFLogger.Info( _debugId, "GenericPenContractImpl.GetStrokes: success");

            return strokes;
        }

        /// <summary>
        /// Removes all strokes from the pen
        /// </summary>
        public void RemoveStrokes()
        {
            IRemoveStrokesOperation op = this._pen as IRemoveStrokesOperation;
            Utils.CheckOperationSupported(op);
            op.RemoveStrokes();
            // The log entry follows the call, so it appears only when the pen's RemoveStrokes
            // returned normally; the setters, removers and installers below log the same way.
            PAFLogger.Info( _debugId, "GenericPenContractImpl.RemoveStrokes: Strokes removed for pen");
        }

        /// <summary>
        /// Is the current pen instance using emulated data
        /// </summary>
        /// <returns></returns>
        public bool IsEmulated()
        {
            return _pen.Emulated;
        }

        /// <summary>
        /// Gets the total amount of memory available for storing information on the pen.
        /// </summary>
        /// <returns></returns>
        public long GetTotalMemory()
        {
            IGetTotalMemoryOperation op = this._pen as IGetTotalMemoryOperation;
            Utils.CheckOperationSupported(op);

            long res = op.GetTotalMemory();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetTotalMemory: {0} ", res));
            return res;
        }

        /// <summary>
        /// Gets the used amount of memory available for storin information on the pen.
        /// </summary>
        /// <returns></returns>
        public long GetUsedMemory()
        {
            IGetUsedMemoryOperation op = this._pen as IGetUsedMemoryOperation;
            Utils.CheckOperationSupported(op);

            long res = op.GetUsedMemory();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetUsedMemory: {0}", res));
            return res;
        }

        /// <summary>
        /// Gets the current port.
        /// </summary>
        /// <returns></returns>
        public uint GetPort()
        {
            // Returns the port number exactly as the pen reports it; GetHub below follows the same
            // pattern for the hub number.
            IGetPortOperation op = this._pen as IGetPortOperation;
            Utils.CheckOperationSupported(op);

            uint res = op.GetPort();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetPort: {0}",res));
            return res;
        }

        public uint GetHub()
        {
            IGetHubOperation op = this._pen as IGetHubOperation;
            Utils.CheckOperationSupported(op);

            uint res = op.GetHub();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetHub: {0}",res));
            return res;
        }

        public PenProperty GetProperty(InternalPropertyID propertyId)
        {
            IGetPropertyOperation op = this._pen as IGetPropertyOperation;
            Utils.CheckOperationSupported(op);

            // Unlike most methods here, the entry is logged before the pen is asked, so it appears
            // even when GetProperty on the pen throws.
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetProperty: {0}", propertyId));
            return op.GetProperty(propertyId);
        }

        public void SetProperty(InternalPropertyID propertyId, PenProperty property)
        {
            ISetPropertyOperation op = this._pen as ISetPropertyOperation;
            Utils.CheckOperationSupported(op);
            // property.GetType() is evaluated for the log entry before SetProperty is called, so a
            // null property throws NullReferenceException here and never reaches the pen.
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.SetProperty: id: {0} type: {1}", propertyId, property.GetType()));
            op.SetProperty(propertyId, property);
        }

        public long GetVID()
        {
            IGetVIDOperation op = this._pen as IGetVIDOperation;
            Utils.CheckOperationSupported(op);

            long res = op.GetVID();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetVID: {0}", res));
            return res;
        }

        public long GetPID()
        {
            IGetPIDOperation op = this._pen as IGetPIDOperation;
            Utils.CheckOperationSupported(op);

            long res = op.GetPID();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetPID: {0}",res));
            return res;
        }

        public String GetFirmwareVersion()
        {
            IGetFirmwareVersionOperation op = this._pen as IGetFirmwareVersionOperation;
            Utils.CheckOperationSupported(op);
            String res = op.GetFirmwareVersion();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetFirmwareVersion: {0}",res));
            return res;
        }

        /// <summary>
        /// The cast only proves that the pen supports upgrading. The returned string comes from
        /// PenServiceManager.Instance.PenUpgraderServices.CreateService, which is given the pen
        /// itself.
        /// </summary>
        public String CreateUpgrader()
        {
            IUpgradeOperation op = this._pen as IUpgradeOperation;
            Utils.CheckOperationSupported(op);

            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.CreateUpgrader"));

            return PenServiceManager.Instance.PenUpgraderServices.CreateService( _pen );
        }

        public int GetBatteryStatus()
        {
            IGetBatteryStatusOperation op = this._pen as IGetBatteryStatusOperation;
            Utils.CheckOperationSupported(op);

            int res = op.GetBatteryStatus();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetBatteryStatus: {0}",res));
            return res;
        }

        public String GetPin()
        {
            IGetPinOperation op = this._pen as IGetPinOperation;
            Utils.CheckOperationSupported(op);

            String res = op.GetPin();
            // The entry records only that GetPin ran; the returned value is not written to the
            // log.
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetPin"));
            return res;
        }

        public void SetPin(String pinCode)
        {
            ISetPinOperation op = this._pen as ISetPinOperation;
            Utils.CheckOperationSupported(op);
            op.SetPin(pinCode);
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.SetPin: Succeeded"));
        }

        public int GetOffInterval()
        {
            IGetOffIntervalOperation op = this._pen as IGetOffIntervalOperation;
            Utils.CheckOperationSupported(op);

            int res = op.GetOffInterval();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetOffInterval: {0}",res));
            return res;
        }

        /// <summary>
        /// seconds is forwarded as given; this method does not compare it with the values
        /// GetOffSupportedValues reports.
        /// </summary>
        public void SetOffInterval(int seconds)
        {
            ISetOffIntervalOperation op = this._pen as ISetOffIntervalOperation;
            Utils.CheckOperationSupported(op);
            op.SetOffInterval(seconds);
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.SetOffInterval: {0}",seconds));
        }

        /// <summary>
        /// Returns the pen's array directly, with no log entry.
        /// </summary>
        public int[] GetOffSupportedValues()
        {
            IGetOffSupportedValuesOperation op = this._pen as IGetOffSupportedValuesOperation;
            Utils.CheckOperationSupported(op);

            return op.GetOffSupportedValues();
        }

        public bool IsLocked()
        {
            IIsLockedOperation op = this._pen as IIsLockedOperation;
            Utils.CheckOperationSupported(op);

            bool res = op.IsLocked();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.IsLocked: {0}",res));
            return res;
        }

        public bool IsPasswordSet()
        {
            IIsPasswordSetOperation op = this._pen as IIsPasswordSetOperation;
            Utils.CheckOperationSupported(op);

            bool res = op.IsPasswordSet();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.IsPasswordSet: {0}",res));
            return res;
        }

        public void Unlock(String password)
        {
            IUnlockOperation op = this._pen as IUnlockOperation;
            Utils.CheckOperationSupported(op);
            op.Unlock(password);
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.Unlock: Succeeded"));
        }

        public String GetPasswordHint()
        {
            IGetPasswordHintOperation op = this._pen as IGetPasswordHintOperation;
            Utils.CheckOperationSupported(op);
            String res = op.GetPasswordHint();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetPasswordHint: {0}",res));
            return res;
        }

        /// <summary>
        /// Old password, new password and hint go to the pen in one call, and none of them is
        /// written to the log.
        /// </summary>
        public void SetPassword(String oldPassword, String newPassword, String newPasswordHint)
        {
            ISetPasswordOperation op = this._pen as ISetPasswordOperation;
            Utils.CheckOperationSupported(op);
            op.SetPassword(oldPassword, newPassword, newPasswordHint);
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.SetPassword: Succeeded"));
        }

        public void RemovePassword(String password)
        {
            IRemovePasswordOperation op = this._pen as IRemovePasswordOperation;
            Utils.CheckOperationSupported(op);
            op.RemovePassword(password);
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.RemovePassword: Succeeded"));
        }

        /// <summary>
        /// The key buffers and signature are passed to the pen as given, and only the certificate
        /// name from info is logged, after installation.
        /// </summary>
        public void InstallCertificate(CertificateInformation info, byte[] rsaExponentBuffer, byte[] rsaModulusBuffer, byte[] digitalSignature)
        {
            IInstallCertificateOperation op = this._pen as IInstallCertificateOperation;
            Utils.CheckOperationSupported(op);
            op.InstallCertificate(info, rsaExponentBuffer, rsaModulusBuffer, digitalSignature);
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.InstallCertificate: Certificate {0} installed", info.Name));
        }

        public CertificateInformation GetCertificateInfo()
        {
            IGetCertificateInfoOperation op = this._pen as IGetCertificateInfoOperation;
            Utils.CheckOperationSupported(op);
            CertificateInformation res = op.GetCertificateInfo();
            // res.Name is read for the log, so the pen must return a non-null
            // CertificateInformation for this call to hand it back.
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetCertificateInfo: {0}", res.Name));
            return res;
        }

        public void ClearCertificate()
        {
            IClearCertificateOperation op = this._pen as IClearCertificateOperation;
            Utils.CheckOperationSupported(op);
            op.ClearCertificate();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.ClearCertificate"));
        }

        public bool HasSigningKey()
        {
            IHasSigningKeyOperation op = this._pen as IHasSigningKeyOperation;
            Utils.CheckOperationSupported(op);

            bool res = op.HasSigningKey();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.HasSigningKey: {0}", res));
            return res;
        }

        public void InstallSigningKey(RSAParametersHolder key)
        {
            IInstallSigningKeyOperation op = this._pen as IInstallSigningKeyOperation;
            Utils.CheckOperationSupported(op);
            op.InstallSigningKey(key);
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.InstallSigningKey: {0}",key.ToString()));
        }

        public void ClearSigningKey()
        {
            IClearSigningKeyOperation op = this._pen as IClearSigningKeyOperation;
            Utils.CheckOperationSupported(op);
            op.ClearSigningKey();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.ClearSigningKey"));
        }

        public bool HasCertificateAuthenticator()
        {
            IHasCertificateAuthenticatorOperation op = this._pen as IHasCertificateAuthenticatorOperation;
            Utils.CheckOperationSupported(op);

            bool res = op.HasCertificateAuthenticator();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.HasCertificateAuthenticator: {0}", res));
            return res;
        }

        public void InstallCertificateAuthenticator(byte[] oldCertificateAuthenticator, byte[] newCertificateAuthenticator)
        {
            // Both authenticator buffers go to the pen in one call, and neither is logged.
            IInstallCertificateAuthenticatorOperation op = this._pen as IInstallCertificateAuthenticatorOperation;
            Utils.CheckOperationSupported(op);
            op.InstallCertificateAuthenticator(oldCertificateAuthenticator, newCertificateAuthenticator);
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.InstallCertificateAuthenticator"));
        }

        public InternalPenData[] GetSpecifiedStrokes(String[] addresses)
        {
            IGetStrokesPagesOperation op = this._pen as IGetStrokesPagesOperation;
            Utils.CheckOperationSupported(op);

            InternalPenData[] res = null;
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetSpecifiedStrokes: started"));
            res = op.GetStrokesPages(addresses);
            // res.Length is read for the success entry, so a null result from GetStrokesPages
            // throws here, while an empty array logs a count of 0.
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetSpecifiedStrokes: Succeeded, data count {0}", res.Length));
            return res;
        }

        public void RemovePage(String[] addresses)
        {
            IRemoveStrokesPagesOperation op = this._pen as IRemoveStrokesPagesOperation;
            Utils.CheckOperationSupported(op);
            op.RemoveStrokesPages(addresses);
            // The addresses are joined with ", " for the log, so {"p1","p2"} is logged as "p1,
            // p2".
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.RemovePage: {0}", String.Join(", ", addresses)));
        }

        public String[] GetPageList()
        {
            IGetPageListOperation op = this._pen as IGetPageListOperation;
            Utils.CheckOperationSupported(op);
            String[] res = op.GetPageList();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetPageList"));
            return res;
        }

        public byte[] GetLowLevelData(String id)
        {
            ILowLevelGetOperation op = this._pen as ILowLevelGetOperation;
            Utils.CheckOperationSupported(op);
            System.IO.Stream stream = op.Get(id);
            // Position is reset to 0 so the whole content is read wherever Get left the stream.
            // The buffer is sized from Length, so a 512-byte stream yields a 512-byte array,
            // filled by one Read call.
            stream.Position = 0;
            byte[] res = new byte[stream.Length];
            stream.Read(res, 0, (int)stream.Length);
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetLowLevelData"));
            return res;
        }

        public void SetLowLevelData(String id, byte[] data)
        {
            ILowLevelSetOperation op = this._pen as ILowLevelSetOperation;
            Utils.CheckOperationSupported(op);
            // The MemoryStream wraps the caller's array rather than copying it, and a null data
            // argument throws ArgumentNullException here before the pen is called.
            System.IO.MemoryStream mStream = new System.IO.MemoryStream(data);
            op.Set(id, mStream);
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.SetLowLevelData"));
        }

        public void DeleteLowLevelData(String id)
        {
            ILowLevelDeleteOperation op = this._pen as ILowLevelDeleteOperation;
            Utils.CheckOperationSupported(op);
            op.Delete(id);
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.DeleteLowLevelData: {0}",id));
        }

        public void FactoryReset()
        {
            IFactoryResetOperation op = this._pen as IFactoryResetOperation;
            Utils.CheckOperationSupported(op);
            op.FactoryReset();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.FactoryReset"));
        }

        /// <summary>
        /// Returns the pen's PEN_ERROR value; GetPenSpecificError below returns the pen's numeric
        /// code as a ulong and logs it in decimal.
        /// </summary>
        public PEN_ERROR GetError()
        {
            IGetErrorOperation op = this._pen as IGetErrorOperation;
            Utils.CheckOperationSupported(op);
            PEN_ERROR res = op.GetError();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetError:, error {0}", res));
            return res;
        }

        public ulong GetPenSpecificError()
        {
            IGetPenSpecificError op = this._pen as IGetPenSpecificError;
            Utils.CheckOperationSupported(op);
            ulong res = op.GetPenSpecificError();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetPenSpecificError: error {0}", res));
            return res;
        }

        public PEN_ERROR Recover()
        {
            IRecoverOperation op = this._pen as IRecoverOperation;
            Utils.CheckOperationSupported(op);
            // The PEN_ERROR from the recovery attempt is returned to the caller but left out of
            // the log entry.
            PEN_ERROR res = op.Recover();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.Recover"));
            return res;
        }

        public ConnectionType GetConnectionType()
        {
            IGetConnectionTypeOperation op = this._pen as IGetConnectionTypeOperation;
            Utils.CheckOperationSupported(op);
            ConnectionType res = op.GetConnectionType();
            PAFLogger.Info( _debugId, String.Format("GenericPenContractImpl.GetConnectionType"));
            return res;
        }

        /// <summary>
        /// Subscription is handled entirely by the ProgressImplementation; this instance only feeds
        /// it percentages through _pen_Progressing.
        /// </summary>
        public void SubscribeForEvents()
        {
            this._progressImpl.SubscribeForEvents();
        }

        public void UnsubscribeFromEvents()
        {
            this._progressImpl.UnsubscribeFromEvents();
        }

        /// <summary>
        /// Runs on whichever thread the pen raises Progressing from and passes the percentage
        /// unchanged to OnProgress; the null check skips forwarding if _progressImpl is ever null.
        /// </summary>
        private void _pen_Progressing(int percentage)
        {
            if (null != this._progressImpl)
            {
                this._progressImpl.OnProgress(percentage);
            }
        }
    }
}
