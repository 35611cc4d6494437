/*
 * Reads and writes pen settings by mapping each PropertyID to a call on the native pen library,
 * using the handle taken from the pen identity. GetProperty and SetProperty both first reject IDs
 * that are missing from the supported list given at construction, then switch on the ID. Some IDs
 * use dedicated native calls, the multi-pen ones go through a generic property union, and retired
 * IDs throw an obsolete-property error. Native failures surface as PenException through
 * RaiseIfNotSucceeded. The Bluetooth address is the only value cached between calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    internal class IPenPropertiesImpl : IPenProperties
    {
        /// <summary>
        /// Holds the Bluetooth address after the first successful native read. While it is set,
        /// reads of BT_ADDRESS skip the native call.
        /// </summary>
        private string _btAddress;
        private IPenIdentity _identity;
        private List<PropertyID> _supportedProperties = new List<PropertyID>();
        /// <summary>
        /// Lookup used when mapping the native charging flag: index 0 is false and index 1 is true.
        /// </summary>
        private static readonly bool[] _chargeValues = new bool[]{ false, true };

        public IPenPropertiesImpl(IPenIdentity identity, PropertyID[] supportedProperties)
        {
            _identity = identity;
            // AddRange copies the IDs, so later changes to the caller's array do not change what
            // HasProperty accepts.
            _supportedProperties.AddRange(supportedProperties);
        }

        public object GetProperty(PropertyID propertyId)
        {
            // The supported-list check runs before the switch. An unsupported ID therefore fails
            // with an invalid-parameter error even when the switch has a case for it, including
            // the obsolete ones.
            if (HasProperty(propertyId) == false)
            {
                throw new PenException(PEN_ERROR.PAF_INVALIDPARAMETER);
            }

            // Returns the cached address without contacting the pen. The cache is filled only by
            // the BT_ADDRESS case below.
            if (_btAddress != null && propertyId == PropertyID.BT_ADDRESS)
            {
                return _btAddress;
            }

            IntPtr tempPtr;
            switch (propertyId)
            {
                case PropertyID.NAME:
                    PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetName(_identity.GetNativeHandle(), out tempPtr));
                    return Util.ExtractString(tempPtr);

                case PropertyID.TIME:
                    ulong timeAsMs;
                    PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetTime(_identity.GetNativeHandle(), out timeAsMs));
                    // Pen time is counted in milliseconds from 1970-01-01 00:00. For example,
                    // 86,400,000 becomes 1970-01-02 00:00. The DateTime built here has an
                    // unspecified kind.
                    DateTime epochStartPenTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                    return epochStartPenTime.AddMilliseconds(timeAsMs);

                // Shipment mode can be switched on through SetProperty but cannot be read back.
                case PropertyID.IS_SHIPPED:
                    throw new PenException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);

                case PropertyID.BT_RADIO_STATE:
                    bool btRadioState;
                    PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryBluetoothGetRadioState(_identity.GetNativeHandle(), out btRadioState));
                    return btRadioState;

                case PropertyID.DISCOVERY_MODE:
                    bool btDiscoveryState;
                    PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryBluetoothGetDiscoverableModeState(_identity.GetNativeHandle(), out btDiscoveryState));
                    return btDiscoveryState;

                case PropertyID.MUTE_SOUNDS:
                    bool btMuteState;
                    PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryMuteGetEnabled(_identity.GetNativeHandle(), out btMuteState));
                    return btMuteState;

                case PropertyID.AUTOUPLOAD:
                    bool penDownConState;
                    PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenDownConGetEnabled(_identity.GetNativeHandle(), out penDownConState));
                    return penDownConState;
            
                // Retired IDs throw an obsolete-property error here and in SetProperty alike.
                case PropertyID.MYPEN_INCOMING:
                case PropertyID.MYPEN_OUTGOING:
                case PropertyID.MYPEN_ID_HASH:
                case PropertyID.MYPEN_BACKUP_ON:
                    throw new PenException(PEN_ERROR.PEN_ERROR_PROPERTY_OBSOLETE);
                
                case PropertyID.BT_ADDRESS:
                    PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryBluetoothGetAddressString(_identity.GetNativeHandle(), out tempPtr));
                    // The upper-cased value is what gets cached, so every later read returns the
                    // same text without another native call.
                    _btAddress = Util.ExtractString(tempPtr).ToUpper(); // not absolutely certain that the string will always be upper case
                    return _btAddress;

                /*multiple begin*/
                case PropertyID.IS_MULTIPLE:
                    // The multi-pen IDs read a generic property union from the library. Boolean
                    // ones take its BoolVal, and string ones go through GetPropertyNativeString.
                    return Util.ExtractUnion(_identity.GetNativeHandle(), PenPropertyNative.PEN_PROPERTY_IS_MULTIPLE).BoolVal;

                case PropertyID.NETNAME:
                    return GetPropertyNativeString(PenPropertyNative.PEN_PROPERTY_NETNAME);

                case PropertyID.OWNER:
                    return GetPropertyNativeString(PenPropertyNative.PEN_PROPERTY_OWNER);

                case PropertyID.BTNAME:
                    return GetPropertyNativeString(PenPropertyNative.PEN_PROPERTY_BTNAME);

                case PropertyID.SYSTEMIDENTITY:
                    return GetPropertyNativeString(PenPropertyNative.PEN_PROPERTY_SYSTEMIDENTITY);

                case PropertyID.HARDWAREVERSION:
                    return GetPropertyNativeString(PenPropertyNative.PEN_PROPERTY_HARDWAREVERSION);

                case PropertyID.MASTER:
                    return Util.ExtractUnion(_identity.GetNativeHandle(), PenPropertyNative.PEN_PROPERTY_IS_MASTER).BoolVal;

                case PropertyID.IS_CHARGING:
                    /*multiple end*/
                    int ret = 0;
                    PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryIsPenCharging(_identity.GetNativeHandle(), ref ret));
                    // The native call reports charging as an int. Only 1 maps to true through
                    // _chargeValues; 0, 2 or any other value yields false.
                    return ret > 0 && ret < 2 ? _chargeValues[ret] : false;
                default:
                    // A supported ID with no case here returns null rather than throwing.
                    return null;
            }
        }
        
        public bool HasProperty(PropertyID propertyId)
        {
            // Linear search of the list; duplicate IDs passed at construction do no harm.
            return _supportedProperties.Contains(propertyId);
        }

        public PropertyID[] GetSupportedProperties()
        {
            // Returns a copy, so callers cannot change the supported set.
            return _supportedProperties.ToArray();
        }

        public void SetProperty(PropertyID propertyId, object value)
        {
            // The checks run in order: value not null, ID supported, then value type accepted by
            // PenPropertyChecker. Only after all three are the casts in the switch reached.
            if (value == null)
            {
                throw new PenException(PEN_ERROR.PAF_INVALIDPARAMETER);
            }

            if (HasProperty(propertyId) == false)
            {
                throw new PenException(PEN_ERROR.PAF_INVALIDPARAMETER);
            }

            PenPropertyChecker.CheckPropertyType(propertyId, value);

            IntPtr tempPtr = IntPtr.Zero;
            switch (propertyId)
            {
                case PropertyID.NAME:
                    // The name is passed as a UTF-8 buffer allocated for this call. It is released
                    // in finally, so it is freed even when the native call throws.
                    try
                    {
                        tempPtr = Util.StringToUtf8Native(value as string);
                        PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibrarySetName(_identity.GetNativeHandle(), tempPtr));
                    }
                    finally
                    {
                        if (tempPtr != IntPtr.Zero) 
                        { 
                            Marshal.FreeHGlobal(tempPtr); 
                        }
                    }
                    break;

                case PropertyID.TIME:
                    DateTime pafTimeAsDatetime = (DateTime)value;
                    // This is the inverse of the TIME read: the time since 1970-01-01 00:00 in
                    // milliseconds. For example, 1970-01-01 00:00:01.500 gives 1500; the ulong
                    // cast drops any fraction.
                    ulong penTimeAsUlong = (ulong)pafTimeAsDatetime.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds;
                    PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibrarySetTime(_identity.GetNativeHandle(), penTimeAsUlong));
                    break;

                case PropertyID.IS_SHIPPED:
                    // The value is not used; any accepted value switches the pen into shipment
                    // mode.
                    PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryEnableShipmentMode(_identity.GetNativeHandle()));
                    break;

                case PropertyID.BT_RADIO_STATE:
                    PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryBluetoothSwitchRadioState(_identity.GetNativeHandle(), (bool)value));
                    break;

                case PropertyID.DISCOVERY_MODE:
                    // Only enables discoverable mode; the supplied value is not passed on.
                    PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryBluetoothEnableDiscoverableMode(_identity.GetNativeHandle()));
                    break;
            
                case PropertyID.BT_DISCONNECT:
                    // HostBTAddress converts the host address string to a ulong before the
                    // disconnect call.
                    PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryBluetoothDisconnect(_identity.GetNativeHandle(), HostBTAddress.ToUlong((string)value)));
                    break;

                case PropertyID.MYPEN_INCOMING:
                case PropertyID.MYPEN_OUTGOING:
                case PropertyID.MYPEN_ID_HASH:
                case PropertyID.MYPEN_BACKUP_ON:
                    throw new PenException(PEN_ERROR.PEN_ERROR_PROPERTY_OBSOLETE);
               
                case PropertyID.BT_ADDRESS:
                    // The address cannot be written: writes throw obsolete, while reads still work
                    // and fill the cache.
                    throw new PenException(PEN_ERROR.PEN_ERROR_PROPERTY_OBSOLETE);

                /*multiple begin*/
                case PropertyID.IS_MULTIPLE:
                    // IS_MULTIPLE is the only multi-pen property that can be written. It goes
                    // through the generic setter, tagged as a bool property.
                    PropertyUnion isMultipleUnion = new PropertyUnion();
                    isMultipleUnion.BoolVal = (bool)value;
                    PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibrarySetProperty(_identity.GetNativeHandle(), PenPropertyNative.PEN_PROPERTY_IS_MULTIPLE, isMultipleUnion, PenPropertyType.BoolProperty));
                    break;

                case PropertyID.MUTE_SOUNDS:
                    PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryMuteSetEnabled(_identity.GetNativeHandle(), (bool)value));
                    break;

                case PropertyID.AUTOUPLOAD:
                    PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenDownConSetEnabled(_identity.GetNativeHandle(), (bool)value));
                    break;

                case PropertyID.NETNAME:
                case PropertyID.OWNER:
                case PropertyID.BTNAME:
                case PropertyID.SYSTEMIDENTITY:
                case PropertyID.HARDWAREVERSION:
                case PropertyID.MASTER:
                case PropertyID.IS_CHARGING:
                    // The remaining multi-pen IDs and the charging ID cannot be written and throw
                    // here. A supported ID with no case falls out of the switch and does nothing.
                    throw new PenException(PEN_ERROR.PEN_ERROR_PROPERTY_OBSOLETE);
                /*multiple end*/
            }
        }

        /*multiple begin*/
        private string GetPropertyNativeString(PenPropertyNative property)
        {
            // Reads the property union for the given native ID and converts its string pointer
            // with Util.ExtractString.
            return Util.ExtractString(Util.ExtractUnion(_identity.GetNativeHandle(), property).StrVal);
        }
        /*multiple end*/
    }
}
