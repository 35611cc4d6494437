using System;

namespace Evmetix.Live.Common
{
    /// <summary>
    /// Delegate for progress event
    /// </summary>
    /// <param name="transferredBytes">Number of bytes transferred so far.</param>
    /// <param name="sizeHint">Expected total size.</param>
    public delegate void ProgressEventHandler(long transferredBytes, long sizeHint);

    /// <summary>
    /// Delegate for notifications.
    /// </summary>
    /// <param name="size">Size of the payload received.</param>
    /// <param name="payload">Payload received from a device.</param>
    public delegate void NotificationEventHandler(Int16 size, byte[] payload);

    /// <summary>
    /// Delegate for SerialPort break.
    /// </summary>
    public delegate void SerialPortBrokenEventHandler();
}
