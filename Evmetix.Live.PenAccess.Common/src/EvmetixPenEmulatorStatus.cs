/*
 * Lists emulator status codes as ints, from OK at zero to Timeout at six.
 */
namespace Evmetix.Live.PenAccess.Common
{
    enum EvmetixPenEmulatorStatus : int
    {
        OK,
        InvalidHandle,
        BadArgument,
        ConnectionFailure,
        StatusFailure,
        NotSupported,
        Timeout
    };
}
