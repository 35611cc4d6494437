/*
 * Reads and sets the pen clock, which the settings interface holds as milliseconds since 1970;
 * values pass through DateTimeConvert in both directions after the lock check.
 */
using System;

using Evmetix.Live.PenDriver;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal class AthenaTimeProperty : IProperty
    {
        public PenProperty Get(BasicPen pen)
        {
            (pen as AthenaPen).CheckIfLocked();
            Pen nativePen = (Pen)pen.GetNativePen();
            IPenSettings settings = nativePen as IPenSettings;
            if (settings == null)
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            // For example, a stored value of 1000 becomes 1 January 1970 00:00:01.
            var time = DateTimeConvert.MsToDateTime((long)settings.GetSettings().Time);
            return PenPropertyConverter.CreateDateTimeProperty(time);
        }

        public void Set(BasicPen pen, PenProperty property)
        {
            (pen as AthenaPen).CheckIfLocked();

            Pen nativePen = (Pen)pen.GetNativePen();
            var time = PenPropertyConverter.PenPropertyToDateTime(property);
            // A date before 1970 throws ArgumentException here, before the pen is asked for its
            // settings interface.
            Double value = DateTimeConvert.DateTimeToMs(time);
            
            IPenSettings settings = nativePen as IPenSettings;
            if (settings == null)
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            
            settings.SetTime(value);
        }
    }
}
