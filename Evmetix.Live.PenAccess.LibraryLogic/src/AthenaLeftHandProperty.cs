/*
 * Reads and writes the left-hand setting through the native settings interface after the lock
 * check; a write that changes the value also rewrites the pen's current name.
 */
using System;

using Evmetix.Live.PenDriver;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal class AthenaLeftHandProperty : IProperty
    {
        public PenProperty Get(BasicPen pen)
        {
            (pen as AthenaPen).CheckIfLocked();
            Pen nativePen = (Pen)pen.GetNativePen();
            IPenSettings settings = nativePen as IPenSettings;
            if (settings == null)
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            Boolean leftHand = settings.GetSettings().LeftHand;
            return PenPropertyConverter.CreateBoolProperty(leftHand);
        }

        public void Set(BasicPen pen, PenProperty property)
        {
            (pen as AthenaPen).CheckIfLocked();

            Pen nativePen = (Pen)pen.GetNativePen();
            Boolean leftHand = PenPropertyConverter.PenPropertyToBool(property);

            IPenSettings settings = nativePen as IPenSettings;
            if (settings == null)
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            
            // Only a real change reaches the pen: writing true to a pen that is already
            // left-handed sends nothing, not even the name.
            if (settings.GetSettings().LeftHand != leftHand)
            {
                settings.SetLeftHand(leftHand);
                // The name is read after the hand change and written back unchanged; keep these
                // two writes together and in this order.
                settings.SetName(settings.GetSettings().Name);
            }
        }
    }
}
