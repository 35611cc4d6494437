/*
 * Returns the generic pen's product name as a read-only string property; any attempt to set it
 * raises a not-supported fault.
 */
using Evmetix.Live.PenAccess.Common;
using Evmetix.GenericPenInterfaces;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    class GenericPenProductNameProperty : IProperty
    {
        public PenProperty Get(BasicPen pen)
        {
            IPen nativePen = (IPen)pen.GetNativePen();
            // The name is read straight from the pen interface, with no lock check.
            string productName = nativePen.GetProductName();
            return PenPropertyConverter.CreateStringProperty(productName);
        }

        public void Set(BasicPen pen, PenProperty property)
        {
            throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
        }
    }
}
