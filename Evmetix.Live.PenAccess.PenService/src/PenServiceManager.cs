/*
 * Creates the regular, emulated and upgrade pen handlers once and hands them out through one
 * shared instance. Pens under upgrade are tracked by service URL in a list that is locked on every
 * add, remove and lookup, and logging happens after the lock is released.
 */
using System;
using System.Collections.Generic;
using Evmetix.Live.PenAccess.Common.Logging;
using Evmetix.Live.PenAccess.LibraryLogic;

namespace Evmetix.Live.PenAccess.PenService
{
    class PenServiceManager
    {
        private static PenServiceManager _instance;
        private static readonly object _instanceLock = new object();
        private GenericPenServices _genericPenServices;
        private EmulatedPenServices _emulatesPenServices;
        private PenUpgraderServices _upgradeServices;
        /// <summary>
        /// Holds the service URLs of pens being upgraded and also serves as the lock object.
        /// Duplicates are kept, so a URL added twice needs two removals before IsOnUpgrade reports
        /// false.
        /// </summary>
        private List<String> _upgradingPens;

        static PenServiceManager()
        {
        }

        internal PenServiceManager()
        {
            _genericPenServices = new GenericPenServices();
            _emulatesPenServices = new EmulatedPenServices();
            _upgradeServices = new PenUpgraderServices();
            _upgradingPens = new List<String>();
        }

        public static PenServiceManager Instance
        {
            // The instance is created on first read and reused afterwards.
            get { lock (_instanceLock) { return _instance ?? (_instance = new PenServiceManager()); } }
        }

        public GenericPenServices GenericPenServices
        {
            get { return _genericPenServices; }
        }

        public EmulatedPenServices EmulatedPenServices
        {
            get { return _emulatesPenServices; }
        }

        public PenUpgraderServices PenUpgraderServices
        {
            get { return _upgradeServices; }
        }

        public void AddToUpgradeList(String penServiceUrl)
        {
            lock(_upgradingPens)
            {
                _upgradingPens.Add(penServiceUrl);
            }
            PAFLogger.Info(String.Format("{0} added to upgrade list", penServiceUrl));
        }

        /// <summary>
        /// Removing a URL that is not listed leaves the list unchanged but still logs the removal.
        /// </summary>
        public void RemoveFromUpgradeList(String penServiceUrl)
        {
            lock (_upgradingPens)
            {
                _upgradingPens.Remove(penServiceUrl);
            }
            PAFLogger.Info(String.Format("{0} removed from upgrade list", penServiceUrl));
        }

        /// <summary>
        /// Matches on the pen's ServiceUrl, so the URL given to AddToUpgradeList must equal it
        /// exactly, including case.
        /// </summary>
        public bool IsOnUpgrade(BasicPen pen)
        {
            var result = false;
            lock (_upgradingPens)
            {
                result = _upgradingPens.Contains(pen.ServiceUrl);
            }
            PAFLogger.Info(String.Format("Pen {0} is being upgraded - {1}", pen.GetID(), result));
            return result;
        }
    }
}
