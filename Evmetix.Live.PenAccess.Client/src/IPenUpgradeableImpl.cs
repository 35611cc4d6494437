/*
 * Creates firmware upgraders for one pen. Each CreateUpgrader call builds a new IPenUpgraderImpl
 * from the pen, its identity and the given firmware bytes.
 */
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    internal class IPenUpgradeableImpl : IPenUpgradeable
    {
        private IPen _pen;
        private IPenIdentity _identity;
        private IPenStore _penStore;

        internal IPenUpgradeableImpl(IPen pen, IPenIdentity identity)
        {
            _pen = pen;
            _identity = identity;
        }

        public IPenUpgrader CreateUpgrader(byte[] firmwareData)
        {
            return new IPenUpgraderImpl(_pen, _identity, firmwareData);
        }
    }
}
