using Evmetix.GenericPenInterfaces;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// The driver of the pens that the Quabenor SDK reports.
    /// </summary>
    internal class QuabenorPenDriver : GenericPenDriver
    {
        protected override IPenSDK CreateGenericSDK()
        {
            return new Quabenor.PenInterface.QuabenorPens();
        }

        protected override BasicPen CreateGenericPen(IPen pen, string penSerial, IPenDriver penDriver, long vid, long pid)
        {
            return new PafQuabenorPen(pen, penSerial, penDriver, vid, pid);
        }
    }
}
