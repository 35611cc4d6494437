/*
 * Wraps a docked Smartpen as a discoverable pen that QuabenorPens hands to its connect, disconnect
 * and unsupported-pen listeners; callers read its serial from it or open a QuabenorPen from it.
 */
using System;
using Quabenor.DesktopSDK.PenComm;
using Evmetix.GenericPenInterfaces;

namespace Quabenor.PenInterface
{
    class LSPenDiscoverable : IPenDiscoverable
    {
        Smartpen pen;
        QuabenorPens parent;
        string serial;
        lanmeRel.Logger log;

        public LSPenDiscoverable(QuabenorPens parent, Smartpen pen, lanmeRel.Logger log)
        {
            this.pen = pen;
            this.parent = parent;
            // The serial is read once here, so GetSerial keeps returning it even after the pen is
            // gone.
            this.serial = pen.PenSerial;
            this.log = log.Create(this);
        }

        #region IPenDiscoverable Members

        public IPen ConnectPen()
        {
            return new QuabenorPen(parent, pen, log);
        }

        public DeviceInfo getDeviceInfo()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IPenIdentifiers Members

        public string GetSerial()
        {
            return serial;
        }

        #endregion
    }
}
