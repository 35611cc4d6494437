using System;
using System.ServiceModel;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.PenService
{
    /// <summary>
    /// Delegate used for reporting events that do not contain
    /// any additional data.
    /// </summary>
    internal delegate void PenEventDelegate(String serviceAddress);
    
    /// <summary>
    /// Called when the notify method is called by the pen.
    /// </summary>
    internal delegate void PenSpecificEventDelegate(NotifyType type, String serviceAddress, String data);

    /// <summary>
    /// Called when the ServiceContainer has been idle for a certain amount of time
    /// Used in memory managment
    /// </summary>
    internal delegate void ServiceIdleElapsedDelegate(PenServices serviceContainer, String penServiceUrl);
}
