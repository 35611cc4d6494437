/*
 * Adapters that read and write individual pen settings through the native pen object behind a
 * BasicPen. Each class converts between a PenProperty and one value of a native interface:
 * Bluetooth enabled, discoverable allowed, wake-up time, or a field of the pen's revision record.
 * The revision properties share a base that only supports reading.
 */
using Evmetix.Live.PenAccess.Common;
using Evmetix.GenericPenInterfaces;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal class ApcBtOnProperty : IProperty
    {
        #region IProperty Members

        public PenProperty Get(BasicPen pen)
        {
            // GetNativePen must return an IPen or this cast throws InvalidCastException; the as
            // cast below yields null when the native pen lacks IPenBluetooth.
            IPen nativePen = (IPen)pen.GetNativePen();
            IPenBluetooth bluetoothPen = nativePen as IPenBluetooth;
            bool btOn = bluetoothPen.GetBluetoothEnabled();
            return PenPropertyConverter.CreateBoolProperty(btOn);
        }

        public void Set(BasicPen pen, PenProperty property)
        {
            IPen nativePen = (IPen)pen.GetNativePen();
            IPenBluetooth bluetoothPen = nativePen as IPenBluetooth;

            // The property must hold a boolean value that PenPropertyConverter can read.
            bool btOn = PenPropertyConverter.PenPropertyToBool(property);
            bluetoothPen.SetBluetoothEnabled(btOn);
        }

        #endregion
    }

    /// <summary>
    /// Same pattern as ApcBtOnProperty, applied to the discoverable-allowed setting of
    /// IPenBluetooth.
    /// </summary>
    internal class ApcDiscAllowedProperty : IProperty
    {
        #region IProperty Members
        public PenProperty Get(BasicPen pen)
        {
            IPen nativePen = (IPen)pen.GetNativePen();
            IPenBluetooth bluetoothPen = nativePen as IPenBluetooth;
            bool discAllowed = bluetoothPen.GetBluetoothDiscoverableAllowed();
            return PenPropertyConverter.CreateBoolProperty(discAllowed);
        }

        public void Set(BasicPen pen, PenProperty property)
        {
            IPen nativePen = (IPen)pen.GetNativePen();
            IPenBluetooth bluetoothPen = nativePen as IPenBluetooth;

            bool discAllowed = PenPropertyConverter.PenPropertyToBool(property);
            bluetoothPen.SetBluetoothDiscoverableAllowed(discAllowed);
        }

        #endregion
    }

    internal class ApcWakeUpProperty : IProperty
    {
        #region IProperty Members

        public PenProperty Get(BasicPen pen)
        {
            IPen nativePen = (IPen)pen.GetNativePen();
            // The native pen must implement IPenWakeUpTime; the value is passed through as an int
            // with no range check here.
            IPenWakeUpTime wakeupPen = nativePen as IPenWakeUpTime;

            int wakeUpTime = wakeupPen.GetWakeUpTime();
            return PenPropertyConverter.CreateIntProperty(wakeUpTime);
        }

        public void Set(BasicPen pen, PenProperty property)
        {
            IPen nativePen = (IPen)pen.GetNativePen();
            IPenWakeUpTime wakeupPen = nativePen as IPenWakeUpTime;

            // The property must hold an integer value that PenPropertyConverter can read.
            int wakeUpTime = PenPropertyConverter.PenPropertyToInt(property);
            wakeupPen.SetWakeUpTime(wakeUpTime);
        }

        #endregion
    }

    /// <summary>
    /// Template method: Get fetches the whole PenRevisions record and each subclass picks one
    /// field, returned as a string property.
    /// </summary>
    abstract class RevisionProperty : IProperty
    {
        protected abstract PenProperty GetPropertyValue(PenRevisions rev);

        #region IProperty Members

        public PenProperty Get(BasicPen pen)
        {
            IPen nativePen = (IPen)pen.GetNativePen();
            PenRevisions revisions = nativePen.GetPenRevisions();
            return GetPropertyValue(revisions);
        }

        public void Set(BasicPen pen, PenProperty property)
        {
            // Revision values are read-only; every subclass inherits this rejection.
            throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_OPERATION_NOT_PERMITTED);
        }

        #endregion
    }

    class HardwareProperty : RevisionProperty
    {
        protected override PenProperty GetPropertyValue(PenRevisions rev)
        {
            return PenPropertyConverter.CreateStringProperty(rev.Hardware);
        }
    }

    class ApplicationSoftwareProperty : RevisionProperty
    {
        protected override PenProperty GetPropertyValue(PenRevisions rev)
        {
            return PenPropertyConverter.CreateStringProperty(rev.ApplicationSoftware);
        }
    }

    class ParameterSoftwareProperty : RevisionProperty
    {
        protected override PenProperty GetPropertyValue(PenRevisions rev)
        {
            return PenPropertyConverter.CreateStringProperty(rev.ParameterSoftware);
        }
    }

    class CustomizationSoftwareProperty : RevisionProperty
    {
        protected override PenProperty GetPropertyValue(PenRevisions rev)
        {
            return PenPropertyConverter.CreateStringProperty(rev.CustomizationSoftware);
        }
    }
}
