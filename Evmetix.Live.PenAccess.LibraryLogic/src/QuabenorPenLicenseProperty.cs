using Evmetix.Live.PenAccess.Common;
using Evmetix.GenericPenInterfaces;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// The licence key of a Quabenor pen can only be written: it is the activation code that the
    /// pen takes.
    /// </summary>
    class QuabenorPenLicenseProperty : IProperty
    {
        public PenProperty Get(BasicPen pen)
        {
            throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
        }

        public void Set(BasicPen pen, PenProperty property)
        {
            IProLinkActivation activation = pen.GetNativePen() as IProLinkActivation;
            if (activation == null)
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            activation.ActivatePen(PenPropertyConverter.PenPropertyToByteArray(property));
        }
    }
}
