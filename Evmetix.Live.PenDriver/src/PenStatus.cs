/*
 * One snapshot of pen status, filled by LivePen2.GetStatus from status.json. The setters are
 * internal, so code outside the assembly can only read it.
 */
namespace Evmetix.Live.PenDriver
{
    public class PenStatus
    {
        public PenStatus()
        {
            MemFull = false;
            UsedMem = 0;
            Battery = 0;
            // Unlike every other flag here, Charging defaults to true, so a PenStatus built
            // without data reports charging.
            Charging = true;
            BtDisc = false;
            ShipmentMode = false;
            Encryption = false;
            HasCA = false;
        }
        public bool MemFull { get; internal set; }
        public int UsedMem { get; internal set; }
        public int Battery { get; internal set; }
        public bool Charging { get; internal set; }
        public bool BtDisc { get; internal set; }
        public bool ShipmentMode { get; internal set; }
        public bool Encryption { get; internal set; }
        public bool HasCA { get; internal set; }
    }
}
