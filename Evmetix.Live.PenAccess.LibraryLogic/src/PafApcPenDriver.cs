/*
 * Extends the SDK-based driver with tracking of pens in firmware-update (DFU) mode, which arrive
 * through static attach and detach events of the native DFU API. Every attached DFU device is
 * recorded in _dfuPens by its "port,hub" location. It is announced to subscribers and returned by
 * EnumeratePens only after being added to _exposedfuPens. A location listed in _pensOnUpgrade is
 * not exposed on attach, so whoever marks it with PutPenToUpgradeList decides when to call
 * ExposePenIfStillConnected. Detach removes the location from both maps and raises a disconnect
 * event only if the pen had been exposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;
using Evmetix.Live.PenDriver.Emulator;
using Evmetix.GenericPenInterfaces;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal class PafApcPenDriver : GenericPenDriver
    {
        private nApcApi.EvmetixDfuPens _pens;
        /// <summary>
        /// Every attached DFU device, keyed by location string: port 3 on hub 1 gives "3,1". A
        /// later attach at the same location overwrites the entry.
        /// </summary>
        private Dictionary<string, PafApcDfuPen> _dfuPens;
        /// <summary>
        /// The subset of _dfuPens already announced through PenConnected, under the same location
        /// keys.
        /// </summary>
        private Dictionary<string, PafApcDfuPen> _exposedfuPens;
        private List<string> _pensOnUpgrade;

        public override bool Initialize(out Exception error)
        {
            bool result = true;
            error = null;
            // The base SDK must start first; if it fails, the DFU maps stay null and the static
            // events are not hooked.
            if (!base.Initialize(out error))
            {
                return false;
            }

            try
            {
                _dfuPens = new Dictionary<string, PafApcDfuPen>();
                _exposedfuPens = new Dictionary<string, PafApcDfuPen>();
                _pensOnUpgrade = new List<string>();
                _pens = new nApcApi.EvmetixDfuPens();

                // These events are static, so they are hooked only after the maps exist, which
                // lets OnAttach and OnDetach find them from their first call.
                nApcApi.EvmetixDfuPens.PenConnected += OnAttach;
                nApcApi.EvmetixDfuPens.PenDisconnected += OnDetach;
            }
            catch (Exception err)
            {
                error = err;
                result = false;
                PAFLogger.Info(string.Format("ApcPenDriver.Initialize: Initialization failed"), err);
            }
            return result;
        }

        public override void Dispose()
        {
            // The static handlers are removed before the exposed pens are reported as
            // disconnected.
            nApcApi.EvmetixDfuPens.PenConnected -= OnAttach;
            nApcApi.EvmetixDfuPens.PenDisconnected -= OnDetach;
            if (_exposedfuPens != null)
            {
                lock (_exposedfuPens)
                {
                    foreach (PafApcDfuPen element in _exposedfuPens.Values)
                    {
                        NotifyPenDisconnected(element);
                    }

                    _exposedfuPens = null;
                }
            }
            base.Dispose();
        }

        public override BasicPen[] EnumeratePens()
        {
            List<BasicPen> pensList = new List<BasicPen>();

            // SDK pens come first in the result, followed by the exposed DFU pens; DFU pens not
            // yet exposed are left out.
            pensList.AddRange(base.EnumeratePens());

            lock (_exposedfuPens)
            {
                foreach (PafApcDfuPen element in _exposedfuPens.Values)
                {
                    pensList.Add(element);
                }
            }

            return pensList.ToArray();
        }

        public PafApcDfuPen GetDfuPenBySerial(string serial)
        {
            lock (_dfuPens)
            {
                foreach (KeyValuePair<string, PafApcDfuPen> element in _dfuPens)
                {
                    try
                    {
                        // GetID returns the serial captured at attach time. An entry whose lookup
                        // throws is logged and skipped, and the first entry matching by ordinal
                        // comparison is returned, otherwise null.
                        string id = element.Value.GetID();
                        if (string.Equals(id, serial))
                        {
                            return element.Value;
                        }
                    }
                    catch (Exception err)
                    {
                        PAFLogger.Info(string.Format("ApcPenDriver.GetDfuDiscovery: Failed to get serial for pen with location = {0}", element.Key), err);
                    }
                }
            }
            return null;
        }

        public PafApcDfuPen GetDfuPenByLocation(string deviceLocation)
        {
            PafApcDfuPen result = null;
            lock (_dfuPens)
            {
                if (_dfuPens.ContainsKey(deviceLocation))
                {
                    result = _dfuPens[deviceLocation];
                }
            }
            return result;
        }

        public bool IsPenOnUpgrade(string deviceLocation)
        {
            bool res = false;
            lock (_pensOnUpgrade)
            {
                res = _pensOnUpgrade.Contains(deviceLocation);
            }
            return res;
        }

        public void PutPenToUpgradeList(string deviceLocation)
        {
            lock (_pensOnUpgrade)
            {
                if (!_pensOnUpgrade.Contains(deviceLocation))
                {
                    _pensOnUpgrade.Add(deviceLocation);
                }
            }
        }

        public void RemovePenFromUpgradeList(string deviceLocation)
        {
            lock (_pensOnUpgrade)
            {
                if (_pensOnUpgrade.Contains(deviceLocation))
                {
                    _pensOnUpgrade.Remove(deviceLocation);
                }
            }
        }


        /// <summary>
        /// Lock order is _exposedfuPens, then _dfuPens. Membership is checked by reference, so a
        /// pen object that was replaced by a newer attach at the same location, or has already
        /// detached, is not exposed. A location already exposed is left unchanged, and no second
        /// event fires.
        /// </summary>
        public void ExposePenIfStillConnected(PafApcDfuPen penToExpose)
        {
            lock (_exposedfuPens)
            {
                lock (_dfuPens)
                {
                    if (!_dfuPens.Values.Contains(penToExpose))
                    {
                        return;
                    }
                }

                if (_exposedfuPens.ContainsKey(penToExpose.DeviceLocation))
                {
                    return;
                }

                _exposedfuPens[penToExpose.DeviceLocation] = penToExpose;
            }

            // Reached only when the pen was newly added, and outside the lock, so subscribers run
            // without holding it.
            NotifyPenConnected(penToExpose);
        }

        #region Overriden Members
        protected override IPenSDK CreateGenericSDK()
        {
            return new nApcApi.EvmetixPens();
        }

        protected override BasicPen CreateGenericPen(IPen pen, string penSerial, IPenDriver penDriver, long vid, long pid)
        {
            return new PafApcPen(pen, penSerial, penDriver, vid, pid);
        }
        #endregion



        private string GetDeviceLocationAsString(nApcApi.DfuDiscovery discovery)
        {
            uint port, hub;
            discovery.GetDeviceLocation(out port, out hub);
            // Produces the key format shared by _dfuPens, _exposedfuPens and _pensOnUpgrade;
            // OnDetach builds the same string inline.
            return string.Format("{0},{1}", port, hub);
        }

        private void OnAttach(nApcApi.DfuDiscovery discovery)
        {
            try
            {
                string penId = discovery.GetDevicePenSerial();
                string id = GetDeviceLocationAsString(discovery);
                PAFLogger.Info(string.Format("ApcPenDriver.OnAttach: dfu discovery attached, id = {0}, location = {1}", penId, id));
                // Read before the pen is created and stored, so a location marked for upgrade
                // keeps the new pen hidden until ExposePenIfStillConnected is called for it.
                bool inUpgrade = IsPenOnUpgrade(id);
                PafApcDfuPen newPen = new PafApcDfuPen(discovery, penId, id, this);

                lock (_dfuPens)
                {
                    _dfuPens[id] = newPen;
                }

                // Exposed only when the location is not under upgrade and InAppMode is false, that
                // is when the native GetMode reported true.
                if (!inUpgrade && !newPen.InAppMode)
                {
                    ExposePenIfStillConnected(newPen);
                }

            }

            catch (Exception err)
            {
                PAFLogger.Info(string.Format("ApcPenDriver.OnAttach: Failed!"), err);
            }
        }

        private void OnDetach(nApcApi.DfuDiscovery discovery)
        {
            try
            {
                uint port, hub;
                discovery.GetDeviceLocation(out port, out hub);


                string id = string.Format("{0},{1}", port, hub);

                PAFLogger.Info(string.Format("ApcPenDriver.OnDetach: Pen {0} detached!", id));

                PafApcDfuPen detachedPen = null;
                bool isExposed = false;

                // Each map is updated in its own lock, never both at once, so this does not take
                // them against the nested order used in ExposePenIfStillConnected.
                lock (_dfuPens)
                {
                    if (_dfuPens.ContainsKey(id))
                    {
                        detachedPen = _dfuPens[id];
                        _dfuPens.Remove(id);
                    }

                }

                lock (_exposedfuPens)
                {
                    if (_exposedfuPens.ContainsKey(id))
                    {
                        _exposedfuPens.Remove(id);
                        isExposed = true;
                    }

                }
                // A pen that was tracked but never exposed leaves without an event, since
                // subscribers were never told it connected.
                if (isExposed)
                {
                    NotifyPenDisconnected(detachedPen);
                }
            }
            catch (Exception err)
            {
                PAFLogger.Info(string.Format("ApcPenDriver.OnDetach: Failed!"), err);
            }
        }

    }

}
