/*
 * Exception for emulator failures. RaiseIfNotSucceeded returns for OK. For any other status it
 * joins the native text for that status and the emulator's last-error details as "<text> :
 * <details>" and throws. It stores no status code, only the message.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Evmetix.Live.PenAccess.Common
{
    public class PenEmulatorException : PafException
    {
        internal PenEmulatorException(string message) : base(message) { }

        internal static void RaiseIfNotSucceeded(EvmetixPenEmulatorStatus result)
        {
            if (result != EvmetixPenEmulatorStatus.OK)
            {
                StringBuilder exceptionMsg = new StringBuilder(Marshal.PtrToStringAnsi(InternalCAPI.EvmetixPenEmulatorStatusToString(result)));
                exceptionMsg.AppendFormat(" : {0}", Marshal.PtrToStringAnsi(InternalCAPI.EvmetixPenEmulatorGetLastErrorDetails()));
                throw new PenEmulatorException(exceptionMsg.ToString());
            }
        }
    }
}
