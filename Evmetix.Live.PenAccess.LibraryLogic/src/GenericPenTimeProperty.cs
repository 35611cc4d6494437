/*
 * Gets and sets a generic pen's clock as a DateTime through the pen's host-system-time calls.
 */
using System;

using Evmetix.Live.PenAccess.Common;
using Evmetix.GenericPenInterfaces;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    class GenericPenTimeProperty : IProperty
    {
        public PenProperty Get(BasicPen pen)
        {
            IPen nativePen = (IPen)pen.GetNativePen();
            DateTime time = nativePen.GetHostSystemTime();
            return PenPropertyConverter.CreateDateTimeProperty(time);
        }

        public void Set(BasicPen pen, PenProperty property)
        {
            IPen nativePen = (IPen)pen.GetNativePen();
            DateTime time = PenPropertyConverter.PenPropertyToDateTime(property);

            // Unlike the Athena time property, no millisecond conversion or pre-1970 check happens
            // here.
            nativePen.SetHostSystemTime(time);
        }
    }
}
