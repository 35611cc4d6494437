/*
 * Reports port 0 and hub 0 for every pen, without any native call.
 */
namespace Evmetix.Live.PenAccess.Client
{
    using Evmetix.Live.PenAccess.Common;

    class IPenHardwareLocationImpl : IPenHardwareLocation
    {
        public uint GetPort()
        {
            return 0;
        }

        public uint GetHub()
        {
            return 0;
        }
    }
}
