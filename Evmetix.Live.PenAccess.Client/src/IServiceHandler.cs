/*
 * Combines the pen connect callback contract with IDisposable, and adds connected, disconnected
 * and pen notification events, a list of the connected pens, and calls that return the service log
 * and version as strings.
 */
using System;
using System.ServiceModel;
using Evmetix.Logging;
using Pen = Evmetix.Live.PenAccess.Common.IPenContract;
using Factory = Evmetix.Live.PenAccess.Common.IPenFactoryContract;
using Access = Evmetix.Live.PenAccess.Common.IPenAccessContract;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;

namespace Evmetix.Live.PenAccess.Client
{
    interface IServiceHandler
        : Common.IPenConnectEventCallbacks, IDisposable
    {
        event PenConnectedDelegate Connected;
        event PenDisconnectedDelegate Disconnected;
        event PenNotificationDelegate PenNotification;

        /// <summary>
        /// Enumerates all currently connected pens. Never returns null.
        /// </summary>
        IPen[] EnumeratePens();

        string GetLog();
        string GetServiceVersion();
    }
}
