/*
 * Answers diagnostic queries about the hosted pen services for one client session. Service lists
 * and host states come from the three service groups held by PenServiceManager.Instance: generic,
 * emulated and upgrader. The start time lives in a static field shared by every session instance.
 * Nothing here changes state, so calls may come in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.LibraryLogic;
using Evmetix.Live.PenAccess.Common.Logging;

namespace Evmetix.Live.PenAccess.PenService
{
    /// <summary>
    /// Implementation of the internal diagnostics "WCF contract".
    /// Usage of this implementation is internal to assembly.
    /// </summary>
    [ErrorBehavior(typeof(LibraryErrorHandler))]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal class DiagnosticsContractimpl : IDiagnosticsContract
    {
        /// <summary>
        /// Captured once, when the type is first initialized, as local-clock ticks, so every
        /// per-session instance returns this same value.
        /// </summary>
        private static long _startTime = System.DateTime.Now.Ticks;
        public DiagnosticsContractimpl()
        {
        }

    #region IDiagnosticsContract methods

        public long GetStartingTime()
        {
            return _startTime;
        }

        public string[] GetAllRunningServices()
        {
            var result = new List<string>();
            // Groups are appended in a fixed order, generic then emulated then upgrader, and names
            // are not deduplicated.
            result.AddRange(PenServiceManager.Instance.GenericPenServices.EnumerateServices());
            result.AddRange(PenServiceManager.Instance.EmulatedPenServices.EnumerateServices());
            result.AddRange(PenServiceManager.Instance.PenUpgraderServices.EnumerateServices());

            return result.ToArray();
        }

        public bool IsServiceUp(string serviceUrl)
        {
            CommunicationState result = CommunicationState.Faulted;

            // Routing is by case-sensitive substring and the first match wins, so a URL containing
            // both "regular" and "Upgrader" is checked against the generic group; serviceUrl must
            // not be null, or Contains throws.
            if (serviceUrl.Contains("regular"))
            {
                result = PenServiceManager.Instance.GenericPenServices.GetHostState(serviceUrl);
            }
            else if (serviceUrl.Contains("EmulationController"))
            {
                result = PenServiceManager.Instance.EmulatedPenServices.GetHostState(serviceUrl);
            }
            else if (serviceUrl.Contains("Upgrader"))
            {
                result = PenServiceManager.Instance.PenUpgraderServices.GetHostState(serviceUrl);
            }
            else
            {
                PAFLogger.Error(string.Format("Requested service {0} was not found", serviceUrl));
                throw new Exception("No such service found");
            }

            PAFLogger.Error(string.Format("State of service {0} is {1}", serviceUrl, result));
            // Any state other than Opened, such as Created, Opening or Closed, yields false.
            return (result == CommunicationState.Opened);
        }

        public bool PenDriversInitialized()
        {
            return GenericPenManager.Instance.PenDriversFirstInit;
        }

    #endregion IDiagnosticsContract methods

    }
}
