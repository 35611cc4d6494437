// Stand-in for the Evmetix.nApdApi library, the wrapper of the native decoder of PGC 1.1 pen data
// that Evmetix.Live.Ink's Pgc11Parser reads. Neither the wrapper nor its native decoder is here, so PenData
// refuses every buffer; the rest of the ink library (STF reading and writing, the ink model) runs.
using System;

namespace Evmetix.nApdApi
{
    public class PenData
    {
        public PenData(byte[] pgcData)
        {
            throw new NotSupportedException("PGC 1.1 data cannot be decoded: the nApdApi library is not available.");
        }

        public string PenSoftwareVersionNumber { get; }
        public long DassDiff { get; }
        public DateTime SystemTime { get; }
        public short PgcVersion { get; }
        public string PenBrand { get; }
        public string ProtocolVersion { get; }
        public string FullName { get; }
        public string MobilePhone { get; }
        public string EmailAddress { get; }
        public byte[] ManufacturerData { get; }
        public int MagicBoxId { get; }
        public string MagicBoxPageAddress { get; }
        public string PenSerial { get; }
        public Page[] RawPages { get; }
    }

    public class Page
    {
        public string PageAddress { get; }
        public PenStroke[] RawStrokes { get; }
    }

    public class PenStroke
    {
        public StrokeSample[] StrokeSamples { get; }
        public byte[] Force { get; }
        public ulong StartTimeMilliseconds { get; }
        public int[] Delta { get; }
    }

    public struct StrokeSample
    {
        public int X { get; }
        public int Y { get; }
    }
}
