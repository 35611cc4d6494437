/*
 * Holds a pidget id and page address, defaulting to id 549 and an AllPageAddress.
 */
namespace Evmetix.Live.Ink {
    public class FinishingPidgetInfo {
        public FinishingPidgetInfo() {
            PidgetId = 549;
            PidgetPageAddr = new AllPageAddress();
        }
        public ushort PidgetId { get; set; }
        public PageAddress PidgetPageAddr { get; set; }

    }
}
