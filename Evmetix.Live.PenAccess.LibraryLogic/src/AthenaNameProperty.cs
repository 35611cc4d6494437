/*
 * Reads and writes the pen's name through the native settings interface after the lock check; pens
 * without that interface get a not-supported fault.
 */
using System;

using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenDriver;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal class AthenaNameProperty : IProperty
    {
        public PenProperty Get(BasicPen pen)
        {
            (pen as AthenaPen).CheckIfLocked();
            Pen nativePen = (Pen)pen.GetNativePen();
            IPenSettings settings = nativePen as IPenSettings;
            if (settings == null)
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            string name = settings.GetSettings().Name;
            // A null name from the pen is reported as an empty string, so callers always receive a
            // string value.
            if (name == null)
                name = "";
            return PenPropertyConverter.CreateStringProperty(name);
        }

        public void Set(BasicPen pen, PenProperty property)
        {
            (pen as AthenaPen).CheckIfLocked();

            Pen nativePen = (Pen)pen.GetNativePen();
            String value = PenPropertyConverter.PenPropertyToString(property);

            IPenSettings settings = nativePen as IPenSettings;
            if (settings == null)
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);

            // The converted string is passed on as it is; no trimming or null mapping happens on
            // the way in.
            settings.SetName(value);
        }
    }
}
