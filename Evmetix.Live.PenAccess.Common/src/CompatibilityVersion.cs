/*
 * Exposes a fixed, read-only version number of 17 through a static property.
 */
namespace Evmetix.Live.PenAccess.Common
{
    internal static class CompatibilityVersion
    {
        static uint _version = 17;
        public static uint Version
        {
            get
            {
                return _version;
            }
        }
    }
}
