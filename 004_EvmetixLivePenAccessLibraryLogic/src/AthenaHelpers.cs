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
                try
                {
                    var penInfo = pen as IPenInfo;
                    if (penInfo == null)
                    {
                        throw ErrorFactory.CreateFaultException(PEN_ERROR.NOT_ALLOWED_TO_CHANGE);
                    }
                    penInfo.GetInfo();
                }
                catch { }
            }

            if (pen.IsZombie)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.COM_PEN_ERROR);
            }
        }

        public static void CheckInProgressPen(bool inProgress)
        {
            if (inProgress)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.SYNCHRONIZE_IN_PROGRESS);
            }
        }
    }
}
