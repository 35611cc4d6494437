/*
 * Presents one pen object that implements the whole set of pen interfaces by forwarding each call
 * to one of eight helper objects, one per interface. Both constructors first build the helpers and
 * then give them all the same transport: either one channel factory created from a service URL, or
 * one contract object supplied by the caller. Progress reports arrive through IProgressCallback
 * and are re-raised as the Progress event. Firmware upgrade is not offered and always throws.
 */
using System;
using System.ServiceModel;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// WCF may invoke callbacks on this object concurrently and on any thread, without marshalling
    /// them to a captured synchronization context, so Progress handlers must not assume a
    /// particular thread.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class QuabenorPenImpl : IPen, IPenStrokes, IPenMemory, IPenProperties, IPenAutoPower, IPenStrokesPages, IPenUpgradeable, IPenConnection, IProgressCallback
    {
        // SUPPORTED PROPERTIES START
        private static PropertyID[] _supportedProperies = new PropertyID[]
            { 
                default(PropertyID),
                PropertyID.PROPERTY_ID_NAME,
                PropertyID.PROPERTY_ID_LMASTERMODE,
                PropertyID.PROPERTY_ID_RECORD_CH,
                PropertyID.PROPERTY_ID_NFCB,
                PropertyID.PROPERTY_ID_SYSTIMEL
            };

        /// <summary>
        /// The helper for IPen members and for the facet accessors below. It is built with this
        /// object and the pen type so it can refer back to the composite.
        /// </summary>
        IPenImpl _iPenImpl;
        IPenMemoryImpl _iPenMemoryImpl;
        IPenPropertiesImpl _iPenPropertiesImpl;
        IPenAutoPowerImpl _iPenAutoPowerImpl;
        IPenStrokesImpl _iPenStrokesImpl;
        IPenStrokesPagesImpl _iPenStrokesPagesImpl;
        IPenUpgradeableImpl _ipenUpgradable;
        IPenConnectionImpl _iPenConnectionImpl;


        /// <summary>
        /// Creates one pen factory, passing this object (which implements IProgressCallback), and
        /// assigns that single factory to all eight helpers, so every later call opens channels
        /// from the shared factory.
        /// </summary>
        public QuabenorPenImpl(String serviceUrl)
        {
            // This call must come first, because the assignments below dereference the helper
            // fields and would fail on null otherwise.
            this.InitializeImplementations();

            var memory = this._iPenMemoryImpl;
            var properties = this._iPenPropertiesImpl;
            var common = this._iPenImpl;
            var autopower = this._iPenAutoPowerImpl;
            var pages = this._iPenStrokesPagesImpl;
            var upgradeable = this._ipenUpgradable;
            var strokes = this._iPenStrokesImpl;
            var connection = this._iPenConnectionImpl;

            //Factories
            var penContractFactory = ChannelFactory.Instance.CreatePenFactory(serviceUrl, this);

            connection.ChannelFactory = penContractFactory;
            // The chained assignment evaluates right to left, so all seven helpers end up holding
            // the same factory instance as the connection helper.
            memory.ChannelFactory = properties.ChannelFactory = common.ChannelFactory = autopower.ChannelFactory = pages.ChannelFactory
                = upgradeable.ChannelFactory = strokes.ChannelFactory = penContractFactory;
        }

        /// <summary>
        /// Used when a contract object already exists: every helper receives that same object cast
        /// to IGenericPenContractAsync instead of a factory.
        /// </summary>
        internal QuabenorPenImpl(IGenericPenContract penContract)
        {
            this.InitializeImplementations();

            //Contract
            this._iPenMemoryImpl.Contract = this._iPenPropertiesImpl.Contract = this._iPenImpl.Contract = this._iPenAutoPowerImpl.Contract = this._iPenStrokesPagesImpl.Contract = this._ipenUpgradable.Contract = this._iPenStrokesImpl.Contract = this._iPenConnectionImpl.Contract = penContract as IGenericPenContractAsync;
        }

        #region IProgressCallback members
        /// <summary>
        /// Called when there is a progress made
        /// </summary>
        public event ApiProgressDelegate Progress;

        #endregion

        #region Not supported IPen members, no need to make the contract for these 
        /// <summary>
        /// These facet accessors come straight from the IPen helper, so which of them return a
        /// usable object is decided there, not here.
        /// </summary>
        public IPenMemory PenMemory { get { return this._iPenImpl.PenMemory; } }

        public IPenAutoPower PenAutoPower { get { return this._iPenImpl.PenAutoPower; } }

        public IPenBluetooth PenBluetooth { get { return this._iPenImpl.PenBluetooth; } }

        public IPenEncryption PenEncryption { get { return this._iPenImpl.PenEncryption; } }

        public IPenStrokes PenStrokes { get { return this._iPenImpl.PenStrokes; } }

        public IPenStrokesPages PenStrokesPages { get { return this._iPenImpl.PenStrokesPages; } }

        public IPenProperties PenProperties { get { return this._iPenImpl.PenProperties; } }

        public IPenMaintenance PenMaintenance { get { return this._iPenImpl.PenMaintenance; } }

        public IPenSecurity PenSecurity { get { return this._iPenImpl.PenSecurity; } }

        public IPenUpgradeable PenUpgradeable { get { return this._iPenImpl.PenUpgradeable; } }

        public IPenHardwareLocation PenHardwareLocation { get { return this._iPenImpl.PenHardwareLocation; } }

        public IErrorPen ErrorPen { get { return this._iPenImpl.ErrorPen; } }

        public IPenConnection PenConnection { get { return this._iPenImpl.PenConnection; } }

        public void PenProgressing(int progressPercents)
        {
            // The null check on Progress runs inside the lambda, so it reflects the subscribers
            // present when EventSynchronizer executes the delegate, not when the progress value
            // arrived.
            EventSynchronizer.SendProgressEvent(() => { var handler = Progress; if (handler != null) handler(this, progressPercents); });
        }
        #endregion

        #region IPen members
        public string GetId()
        {
            return this._iPenImpl.GetId();
        }

        public override string ToString()
        {
            // Formatting or logging a pen calls GetId on the IPen helper, with whatever that call
            // does.
            return this.GetId();
        }

        public PenType GetPenType()
        {
            return this._iPenImpl.GetPenType();
        }

        public int GetBatteryStatus()
        {
            return this._iPenImpl.GetBatteryStatus();
        }

        public long GetVID()
        {
            return this._iPenImpl.GetVID();
        }

        public long GetPID()
        {
            return this._iPenImpl.GetPID();
        }

        public string GetFirmareVersion()
        {
            return this._iPenImpl.GetFirmareVersion();
        }
        #endregion


        #region IPenStrokes members
        /// <summary>
        /// The parameterless stroke overloads go to the strokes helper, while the page-address
        /// overloads further down go to the pages helper, which filters nulls and uses its own
        /// channel settings.
        /// </summary>
        public void GetStrokes(EndGetStrokes callback, object customObject)
        {
            _iPenStrokesImpl.GetStrokes(callback, customObject);
        }

        public IPenData[] GetStrokes()
        {
            return _iPenStrokesImpl.GetStrokes();
        }

        public void RemoveStrokes()
        {
            _iPenStrokesImpl.RemoveStrokes();
        }
        #endregion


        #region IPenMemory members
        public long GetTotalMemory()
        {
            return this._iPenMemoryImpl.GetTotalMemory();
        }

        public long GetUsedMemory()
        {
            return this._iPenMemoryImpl.GetUsedMemory();
        }
        #endregion


        #region IPenProperties members
        public object GetProperty(PropertyID propertyId)
        {
            return this._iPenPropertiesImpl.GetProperty(propertyId);
        }

        public void SetProperty(PropertyID propertyId, object value)
        {
            this._iPenPropertiesImpl.SetProperty(propertyId, value);
        }

        public bool HasProperty(PropertyID propertyId)
        {
            return this._iPenPropertiesImpl.HasProperty(propertyId);
        }

        public PropertyID[] GetSupportedProperties()
        {
            return this._iPenPropertiesImpl.GetSupportedProperties();
        }
        #endregion


        #region IPenAutoPower members
        public int GetOffInterval()
        {
            return this._iPenAutoPowerImpl.GetOffInterval();
        }

        public void SetOffInterval(int seconds)
        {
            this._iPenAutoPowerImpl.SetOffInterval(seconds);
        }

        public int[] GetOffSupportedValues()
        {
            return this._iPenAutoPowerImpl.GetOffSupportedValues();
        }
        #endregion

        #region IPenStrokesPages members

        public PageAddress[] GetPageList()
        {
            return this._iPenStrokesPagesImpl.GetPageList();
        }

        public void RemovePage(PageAddress[] addresses)
        {
            this._iPenStrokesPagesImpl.RemovePage(addresses);
        }

        public void GetStrokes(PageAddress[] addresses, EndGetPagesStrokes callback, object customObject)
        {
            this._iPenStrokesPagesImpl.GetStrokes(addresses, callback, customObject);
        }

        public IPenData[] GetStrokes(PageAddress[] addresses)
        {
            return this._iPenStrokesPagesImpl.GetStrokes(addresses);
        }
        #endregion


        #region IPenUpgradeable members
        public IPenUpgrader CreateUpgrader(byte[] firmwarePackage)
        {
            // Always throws the no-support PenException; the upgradeable helper built in
            // InitializeImplementations is not consulted.
            throw new PenException(PEN_ERROR.PEN_ERROR_NO_SUPPORT);
        }
        #endregion


        #region IPenConnection members
        public ConnectionType GetConnection()
        {
            return this._iPenConnectionImpl.GetConnection();
        }
        #endregion

        private void InitializeImplementations()
        {
            // Helpers that must report the owning pen receive this object; the memory, auto-power
            // and connection helpers are created without it, and the properties helper gets the
            // static supported-property list shared by all instances.
            this._iPenImpl = new IPenImpl(this, PenType.PEN_TYPE_QUABENOR);
            this._iPenMemoryImpl = new IPenMemoryImpl();
            this._iPenPropertiesImpl = new IPenPropertiesImpl(_supportedProperies);
            this._iPenAutoPowerImpl = new IPenAutoPowerImpl();
            this._iPenStrokesPagesImpl = new IPenStrokesPagesImpl(this);
            this._ipenUpgradable = new IPenUpgradeableImpl(this);
            this._iPenStrokesImpl = new IPenStrokesImpl(this);
            this._iPenConnectionImpl = new IPenConnectionImpl();
        }
    }
}
