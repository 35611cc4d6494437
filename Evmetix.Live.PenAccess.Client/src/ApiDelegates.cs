using System.Linq;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// Synchrounized event executed from an event thread.
    /// </summary>
    public delegate void ProgressEventDelegate();

    /// <summary>
    /// Called when there are pidgets in the pen memory.
    /// </summary>
    /// <param name="IsSendPidget">true if the pidget has been sent to the application, false if the pidget is to be handled by the SDK (PenControl pidget).</param>
    public delegate void PidgetDelegate(IPen pen, int pidgetId, bool IsSendPidget);

    /// <summary>
    /// Called when the memory level has passed the threshold value. This is only
    /// triggered when the threshold value set in the pen is lower then the fill level.
    /// </summary>
    public delegate void MemoryThresholdDelegate(IPen pen, int threshold, int fillLevel);

    /// <summary>
    /// Called when a button has been pressed (not yet supported).
    /// </summary>
    public delegate void ButtonDelegate(IPen pen, Common.PenButton button);
    /// <summary> 
    /// Used by server shutdown notifications when using abxcservice in process. Allow clients to reconnect to server automatically to erase eventtracker etc...
    /// </summary>
    public delegate void RestartNotification(); //protocol version should not be changed as a result of adding this callback
    /// <summary>
    /// Used by server shutdown notifications when using abexservice in process. Inform the client of the server going down until a listening server is restarted.
    /// </summary>
    public delegate void ServiceDiedNotification(); //protocol version should not be changed as a result of adding this callback
}
