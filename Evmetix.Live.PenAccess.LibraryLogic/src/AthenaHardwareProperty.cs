/*
 * Returns the native pen's hardware revision string as a read-only property; Set always raises a
 * not-supported fault.
 */
using Evmetix.Live.PenDriver;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal class AthenaHardwareProperty : IProperty
    {
        public PenProperty Get(BasicPen pen)
        {
            // No lock check is made, so the revision can also be read from a locked pen.
            Pen nativePen = (Pen)pen.GetNativePen();
            IPenInfo info = nativePen as IPenInfo;
            if (info == null)
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            return PenPropertyConverter.CreateStringProperty(info.HwRev); 
        }

        public void Set(BasicPen pen, PenProperty property)
        {
            throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
        }
    }
}
