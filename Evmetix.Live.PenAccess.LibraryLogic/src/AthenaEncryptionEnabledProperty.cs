/*
 * Reports whether encryption is enabled, read from the native pen's status record after the lock
 * check; the flag is read-only, and Set always raises a not-supported fault.
 */
using System;

using Evmetix.Live.PenDriver;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal class AthenaEncryptionEnabledProperty : IProperty
    {
        public PenProperty Get(BasicPen pen)
        {
            (pen as AthenaPen).CheckIfLocked();
            Pen nativePen = (Pen)pen.GetNativePen();
            IPenStatus status = nativePen as IPenStatus;
            // A pen without the status interface faults here instead of reporting false.
            if (status == null)
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            Boolean encEnabled = status.GetStatus().Encryption;
            return PenPropertyConverter.CreateBoolProperty(encEnabled);
        }

        public void Set(BasicPen pen, PenProperty property)
        {
            throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
        }
    }
}
