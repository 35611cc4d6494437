/*
 * Guards used before pen operations: one rejects a pen that stays unresponsive after a single
 * attempt to query it, and the other rejects work while an operation is already running.
 */
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenDriver;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    public static class AthenaHelpers
    {
        public static void CheckZombiePen(Pen pen)
        {
            if (pen.IsZombie)
            {
                // Any failure here is swallowed, including the fault raised for a pen without
                // IPenInfo, so only the second IsZombie check decides the outcome.
                try
                {
                    var penInfo = pen as IPenInfo;
                    if (penInfo == null)
                    {
                        throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_OPERATION_NOT_PERMITTED);
                    }
                    penInfo.GetInfo();
                }
                catch { }
            }

            if (pen.IsZombie)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENNOTRESPONDING);
            }
        }

        public static void CheckInProgressPen(bool inProgress)
        {
            if (inProgress)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_ALREADYINPROGRESS);
            }
        }
    }
}
