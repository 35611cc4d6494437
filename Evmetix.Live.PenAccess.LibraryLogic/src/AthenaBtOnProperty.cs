/*
 * Reads and writes the pen's Bluetooth-on setting through the native settings interface after the
 * lock check; a pen without that interface gets a not-supported fault in both directions.
 */
using System;

using Evmetix.Live.PenDriver;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal class AthenaBtOnProperty : IProperty
    {
        public PenProperty Get(BasicPen pen)
        {
            (pen as AthenaPen).CheckIfLocked();
            Pen nativePen = (Pen)pen.GetNativePen();
            IPenSettings settings = nativePen as IPenSettings;
            if (settings == null)
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            // Comes from the settings record that GetSettings returns on this call.
            Boolean btOn = settings.GetSettings().BtOn;
            return PenPropertyConverter.CreateBoolProperty(btOn);
        }

        public void Set(BasicPen pen, PenProperty property)
        {
            (pen as AthenaPen).CheckIfLocked();

            Pen nativePen = (Pen)pen.GetNativePen();
            Boolean btOn = PenPropertyConverter.PenPropertyToBool(property);

            IPenSettings settings = nativePen as IPenSettings;
            if (settings == null)
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            
            // Unlike the left-hand property, the value is sent even when it already matches the
            // current setting.
            settings.SetBtOn(btOn);
        }
    }
}
