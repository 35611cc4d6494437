/*
 * Represents a Quabenor pen through GenericPen, with the pen type fixed to QuabenorPen, and
 * refuses access while the native pen reports itself locked.
 */
using Evmetix.Live.PenAccess.Common;
using Evmetix.GenericPenInterfaces;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// A Quabenor pen seen through the generic pen interfaces.
    /// </summary>
    internal class PafQuabenorPen : GenericPen
    {
        public PafQuabenorPen(IPen pen, string serial, IPenDriver penDriver, long vid, long pid)
            : base(InternalPenType.QuabenorPen, pen, serial, penDriver, vid, pid)
        {
        }

        protected override void CheckIfLocked()
        {
            // A native pen without IPenPassword counts as unlocked; only a locked one raises
            // PAF_PENACCESSDENIED.
            IPenPassword password = _nativePen as IPenPassword;
            if (password != null && password.IsLocked())
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENACCESSDENIED);
        }
    }
}
