/*
 * Asks the native library which connection type a pen is using through the pen's native handle,
 * and passes the status to PenException.RaiseIfNotSucceeded before returning the type.
 */
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    class IPenConnectionImpl : IPenConnection
    {
        public IPenConnectionImpl(IPenIdentity identity)
        {
            _identity = identity;
        }

        public ConnectionType GetConnection()
        {
            ConnectionType connType;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetConnectionType(_identity.GetNativeHandle(), out connType));
            return connType;
        }

        private IPenIdentity _identity;
    }
}
