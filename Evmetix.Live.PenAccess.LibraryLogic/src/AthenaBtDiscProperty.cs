/*
 * Reads and writes the pen's BtDisc flag. The value is read from the native status record and
 * written through the run-commands interface, with a lock check before either direction.
 */
using System;

using Evmetix.Live.PenDriver;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal class AthenaBtDiscProperty : IProperty
    {

        public PenProperty Get(BasicPen pen)
        {
            (pen as AthenaPen).CheckIfLocked();
            Pen nativePen = (Pen)pen.GetNativePen();
            IPenStatus status = nativePen as IPenStatus;
            if (status == null)
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            Boolean btDisc = status.GetStatus().BtDisc;
            return PenPropertyConverter.CreateBoolProperty(btDisc);
        }

        public void Set(BasicPen pen, PenProperty property)
        {
            (pen as AthenaPen).CheckIfLocked();

            Pen nativePen = (Pen)pen.GetNativePen();
            // The property is converted before the interface check, so a pen that has no run
            // commands still has its value parsed before the not-supported fault.
            Boolean btDisc = PenPropertyConverter.PenPropertyToBool(property);

            IPenRunCommands runCommands = nativePen as IPenRunCommands;
            if (runCommands == null)
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            
            runCommands.SetBtDisc(btDisc);
        }
    }
}
