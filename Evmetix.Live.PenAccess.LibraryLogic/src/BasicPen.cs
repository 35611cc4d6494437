/*
 * Holds the state shared by every pen object the library hands out: type, mode, emulation flag,
 * identifier, owning driver and service URL. It also keeps a busy guard and a progress event that
 * subclasses raise through OnProgress. PafApcDfuPen specialises it for a pen found in
 * firmware-update (DFU) mode. It wraps the native discovery object, caches its device info and
 * location string when built, and answers VID, PID, port and hub queries from that object.
 */
using System;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;
using Evmetix.GenericPenInterfaces;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Basic class for all special pens (e.g. FB, Paf) implements common logic for all pens.
    /// </summary>
    internal abstract class BasicPen
    {
        protected InternalPenType _penType;
        protected PenMode _penMode;
        protected bool _emulated;
        protected string _penId;
        protected IPenDriver _penDriver;
        protected string _serviceUrl;

        /// <summary>
        /// Created per pen so each instance has its own busy flag; InProgress and
        /// ThrowErrorIfInProgress both go through this guard.
        /// </summary>
        protected PenInProgressGuard _penInprogress = new PenInProgressGuard();

        public abstract object GetNativePen();

        public BasicPen(InternalPenType penType, PenMode penMode, string penId, bool emulated, IPenDriver penDriver)
        {
            _penType = penType;
            _emulated = emulated;
            _penId = penId;
            _penDriver = penDriver;
            _penMode = penMode;
        }

        /// <summary>
        /// Leaves _penMode at the enum's default value, so GetPenMode reports that default for pens
        /// built with this constructor.
        /// </summary>
        public BasicPen(InternalPenType penType, string penId, bool emulated, IPenDriver penDriver)
        {
            _penType = penType;
            _emulated = emulated;
            _penId = penId;
            _penDriver = penDriver;
        }

        /// <summary>
        /// Leaves both _penMode and _emulated at their defaults; _emulated stays false until the
        /// Emulated setter changes it.
        /// </summary>
        public BasicPen(InternalPenType penType, string penId, IPenDriver penDriver)
        {
            _penType = penType;
            _penId = penId;
            _penDriver = penDriver;
        }

        public event ProgressDelegate Progressing;

        public bool InProgress
        {
            set { _penInprogress.InProgress = value; }
            get { return _penInprogress.InProgress; }
        }


        public bool Emulated
        {
            get { return _emulated; }
            set { _emulated = value; }
        }

        public string ServiceUrl
        {
            get { return _serviceUrl; }
            set { _serviceUrl = value; }
        }

        /// <summary>
        /// Returns the identifier passed to the constructor rather than reading the device again;
        /// GetIdFromPen is the per-subclass hardware query.
        /// </summary>
        public virtual string GetID()
        {
            return _penId;
        }

        public InternalPenType GetPenType()
        {
            return _penType;
        }

        public PenMode GetPenMode()
        {
            return _penMode;
        }

        public IPenDriver GetPenDriver()
        {
            return _penDriver;
        }

        protected abstract string GetIdFromPen();

        protected void ThrowErrorIfInProgress()
        {
            _penInprogress.ThrowErrorIfInProgress();
        }

        protected void OnProgress(int percentage)
        {
            if (Progressing != null)
            {
                Progressing(percentage);
            }
        }

    }

    internal class PafApcDfuPen : BasicPen, IGetVIDOperation, IGetPIDOperation, IUpgradeOperation, IGetFirmwareVersionOperation, IGetPortOperation, IGetHubOperation
    {
        // Native pen discovery object
        private nApcApi.DfuDiscovery _nativeApcDfuPenDiscovery;
        private DeviceInfo _info;
        private string _deviceLocation;
        private bool _inAppMode = true;
        

        /// <summary>
        /// All native calls share one try block, so a failure is logged and swallowed and the
        /// object is still built. Fields after the failing call keep their defaults: _inAppMode
        /// stays true, and _info stays default, so GetVID and GetPID then return its default
        /// values.
        /// </summary>
        public PafApcDfuPen(nApcApi.DfuDiscovery nativePenDiscovery, string penId, string deviceLocation, IPenDriver penDriver)
            : base(InternalPenType.ApcPen, PenMode.DfuMode, penId, false, penDriver)
        {
            try
            {
                _nativeApcDfuPenDiscovery = nativePenDiscovery;
                _deviceLocation = deviceLocation;
                // GetMode returning true means the device is in DFU mode, so the flag is its
                // negation; PafApcPenDriver only exposes pens whose flag is false.
                _inAppMode = !(nativePenDiscovery.GetMode());

                _info = nativePenDiscovery.getDeviceInfo();

                PAFLogger.Info(string.Format("ApcDfuPen.ApcDfuPen: Device location {0}, AppMode {1}", _deviceLocation, _inAppMode));
            }
            catch (Exception err)
            {
                PAFLogger.Info(string.Format("ApcDfuPen.ApcDfuPen: Failed!"), err);
            }
        }

        public bool InAppMode
        {
            get { return _inAppMode; }
        }


        public string DeviceLocation
        {
            get { return _deviceLocation; }
        }

        public override object GetNativePen()
        {
            return _nativeApcDfuPenDiscovery;
        }

        public long GetVID()
        {
            return _info.VendorId;
        }

        public long GetPID()
        {
            return _info.ProductId;
        }

        public string GetFirmwareVersion()
        {
            return "";
        }

        /// <summary>
        /// Asks the native object for its location on every call instead of using the cached
        /// _deviceLocation string; GetHub does the same and returns the other value.
        /// </summary>
        public uint GetPort()
        {
            uint port, hub;
            _nativeApcDfuPenDiscovery.GetDeviceLocation(out port, out hub);
            return port;
        }

        public uint GetHub()
        {
            uint port, hub;
            _nativeApcDfuPenDiscovery.GetDeviceLocation(out port, out hub);
            return hub;
        }

        public IPenUpgrader CreateUpgrader()
        {
            return new PafApcPenUpgraderImpl(GetPenDriver());
        }

        /// <summary>
        /// Reads the serial from the device each time, unlike GetID, which returns the serial
        /// captured when the pen was attached.
        /// </summary>
        protected override string GetIdFromPen()
        {
            return _nativeApcDfuPenDiscovery.GetDevicePenSerial();
        }
    }
}
