/*
 * Plain result of LivePen2.GetSettings, holding the clock value, Bluetooth flag, name and
 * handedness.
 */
namespace Evmetix.Live.PenDriver
{
    public class PenSettings
    {
        public ulong Time { get; set; }

        public bool BtOn { get; set; }

        public string Name { get; set; }

        public bool LeftHand { get; set; }
    }
}
