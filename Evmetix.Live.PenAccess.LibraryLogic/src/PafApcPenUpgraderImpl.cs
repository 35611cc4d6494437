/*
 * Upgrades the firmware of pens reached through PafApcPenDriver by switching a pen into DFU mode,
 * downloading a firmware file and waiting for the pen to return in application mode. Upgrade
 * drives the sequence: it checks the file's vendor and product IDs against the pen, resolves the
 * DFU-side pen by serial, retries the mode switch, uploads, then polls the driver by device
 * location and finally by pen ID for the reconnected BasicPen. Abort can be called from another
 * thread and shares _aborted and _penToAbort with the upload and polling code under
 * _penToAbortGuard. ToStartState resets that shared state at the start and end of every Upgrade.
 */
using System;
using System.Threading;
using Evmetix.nApcApi;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;
using Evmetix.GenericPenInterfaces;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal class PafApcPenUpgraderImpl : PenUpgraderBase
    {
        /// <summary>
        /// Set by Abort and read by WaitForPenInMode on every poll; cleared by ToStartState.
        /// </summary>
        bool _aborted = false;
        /// <summary>
        /// The connection currently downloading firmware, kept so Abort can interrupt it; set in
        /// UploadFirmware and cleared by ToStartState.
        /// </summary>
        private EvmetixDfuPen _penToAbort = null;
        private object _penToAbortGuard = new object();
        /// <summary>
        /// Serves both as the number of mode-switch attempts and as the number of one-second polls
        /// in each wait loop, so a single wait lasts about 20 seconds.
        /// </summary>
        private const int _secCountTimeout = 20;
        /// <summary>
        /// Static, so mode switches are serialized across all upgrader instances, not only within
        /// one.
        /// </summary>
        private static object _dfuSwitchGuard = new object();

        public PafApcPenUpgraderImpl(IPenDriver penDriver) :
            base(penDriver)
        {
        }

        /// <summary>
        /// Returns false instead of throwing on any parse or verification error. packageInfo is
        /// filled from the file header before Verify runs, so it may already hold values when false
        /// is returned.
        /// </summary>
        public override bool ValidateFirmaware(byte[] firmwareData, ref FwPackageInfo packageInfo)
        {
            try
            {
                PAFLogger.Info(string.Format("PafApcPenUpgraderImpl.ValidateFirmaware: Validating firmware..."));
                FirmwareFile penFirmwareFile = new FirmwareFile(firmwareData);

                DfuFileInfo info = penFirmwareFile.GetInfo();

                packageInfo.Version = info.Version.ToString();
                packageInfo.Vid = info.VendorId;
                packageInfo.Pid = info.ProductId;

                penFirmwareFile.Verify();
                PAFLogger.Info(string.Format("PafApcPenUpgraderImpl.ValidateFirmaware: Validate succeeded..."));
            }
            catch
            {
                PAFLogger.Info(string.Format("PafApcPenUpgraderImpl.ValidateFirmaware: Validate failed..."));
                return false;
            }

            return true;
        }

        public override BasicPen Upgrade(BasicPen penToUpgrade, byte[] firmwareData)
        {
            BasicPen newPen = null;
            string deviceLocation = null;

            // Runs before the null checks below; an unreadable file or an ID mismatch throws
            // PAF_FIRMWARENOTVALID before ToStartState or any driver call.
            CheckPidVidAreMatching(penToUpgrade, firmwareData);
            // Clears any earlier abort request and pen reference, so an Abort issued before this
            // point has no effect on this run.
            ToStartState();
            PafApcPenDriver penDriver = _penDriver as PafApcPenDriver;

            PafApcDfuPen dfuPen = null;
            try
            {
                if (penToUpgrade == null)
                {
                    PAFLogger.Info("PafApcPenUpgraderImpl.Upgrade: Wrong pen to upgrade, pen is null");
                    throw new ArgumentException("Wrong pen to upgrade!");
                }

                if (penDriver == null)
                {
                    PAFLogger.Error("PafApcPenUpgraderImpl.Upgrade: PenDriver is null");
                    throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_UNDEFINED_ERROR);
                }

                // The pen may arrive as an application-side PafApcPen, in which case its DFU
                // counterpart is looked up by serial, or directly as a PafApcDfuPen.
                PafApcPen apcPafPen = penToUpgrade as PafApcPen;
                PafApcDfuPen dfuPafPen = penToUpgrade as PafApcDfuPen;
                string deviceSerial = "";


                if (apcPafPen != null)
                {
                    deviceSerial = apcPafPen.GetID();
                    dfuPafPen = penDriver.GetDfuPenBySerial(deviceSerial);
                }

                if (dfuPafPen == null)
                {
                    PAFLogger.Error("PafApcPenUpgraderImpl.Upgrade: No dfu api pen found");
                    throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENNOTCONNECTED);
                }

                if (apcPafPen == null)
                    deviceSerial = dfuPafPen.GetID();
                // The device location identifies the pen across its mode switch, so later lookups
                // use it rather than the object. Registering it on the upgrade list is undone in
                // the finally block.
                deviceLocation = dfuPafPen.DeviceLocation;
                penDriver.PutPenToUpgradeList(deviceLocation);

                int cycle;
                // Allows up to 20 switch attempts, each of which can itself poll for about 20
                // seconds. After a failed attempt the DFU pen is looked up again by serial; if it
                // has disappeared, the loop stops early and the check below throws.
                for (cycle = 0; cycle < _secCountTimeout; cycle++)
                {
                    PAFLogger.Info(string.Format("PafApcPenUpgraderImpl.Upgrade: Trying to switch to dfu mode, trial {0}", cycle));
                    dfuPen = SwitchPenToDfuModeAndWait(dfuPafPen);
                    if (dfuPen != null)
                        break;
                    else
                    {
                        dfuPafPen = penDriver.GetDfuPenBySerial(deviceSerial);
                        if (dfuPafPen == null)
                            break;
                    }

                }

                if (dfuPen == null)
                {
                    PAFLogger.Error("PafApcPenUpgraderImpl.Upgrade: Failed to switch pen into dfu mode");
                    throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENNOTCONNECTED);
                }

                // After the upload, the pen is waited for at the same location in application
                // mode, then matched by its ID against the driver's BasicPen list.
                UploadFirmware(dfuPen, firmwareData);
                PafApcDfuPen pafApcPen = GetPenAfterUpgrade(deviceLocation);

                if (pafApcPen == null)
                {
                    PAFLogger.Error("PafApcPenUpgraderImpl.Upgrade: Failed to reconnect the pen");
                    throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENNOTCONNECTED);
                }

                newPen = WaitForBasicPen(pafApcPen.GetID());
                if (newPen == null)
                {
                    PAFLogger.Info(string.Format("PafApcPenUpgraderImpl.Upgrade: Can not find matching BasicPen..."));
                    throw new Exception("Upgraded pen wasn't found");
                }
            }
            catch
            {
                PAFLogger.Error(string.Format("PafApcPenUpgraderImpl.Upgrade: Upgrade failed!!!"));
                throw;
            }
            finally
            {
                // deviceLocation is non-null only once the pen was put on the upgrade list, so
                // removal runs only when that registration happened. The final ToStartState drops
                // the reference to the disposed DFU connection and clears the abort flag for the
                // next run.
                if (penDriver != null && deviceLocation != null)
                {
                    penDriver.RemovePenFromUpgradeList(deviceLocation);
                    if (dfuPen != null)
                        penDriver.ExposePenIfStillConnected(dfuPen);
                }
                ToStartState();
            }

            return newPen;
        }

        /// <summary>
        /// May run on another thread while Upgrade is in progress. The flag makes the next poll in
        /// WaitForPenInMode throw, and a running download is interrupted through _penToAbort. When
        /// called between runs, the flag is cleared again by the next ToStartState.
        /// </summary>
        public override void Abort()
        {
            lock (_penToAbortGuard)
            {
                _aborted = true;
                if (_penToAbort != null)
                {
                    _penToAbort.Abort();
                }
            }
        }

        /// <summary>
        /// Throws PAF_FIRMWARENOTVALID if the file cannot be read or the pen's IDs differ from the
        /// file's. The check is skipped for a DFU pen outside application mode and when neither ID
        /// could be read.
        /// </summary>
        private void CheckPidVidAreMatching(BasicPen penToUpgrade, byte[] firmwareData)
        {
            bool invalidPen = false;
            try
            {
                FirmwareFile penFirmwareFile = new FirmwareFile(firmwareData);

                DfuFileInfo info = penFirmwareFile.GetInfo();

                UInt16 VendorIDFromFile = info.VendorId;
                UInt16 ProductIDFromFile = info.ProductId;

                PafApcDfuPen dfuPen = penToUpgrade as PafApcDfuPen;
                if (dfuPen != null && !dfuPen.InAppMode)
                {
                    return;
                }

                IGetPIDOperation gitPid = penToUpgrade as IGetPIDOperation;
                IGetVIDOperation getVid = penToUpgrade as IGetVIDOperation;

                //Not all penstates(e.g. BUSY) supports the GetPID & GetVID commands
                long Vid = 0;
                long Pid = 0;

                if (gitPid != null)
                {
                    Pid = gitPid.GetPID();
                } 
                if (getVid != null)
                {
                    Vid = getVid.GetVID();
                } 

                // Only both values being zero skips the check; for example, Vid 0 with Pid 0x1234
                // is still compared and fails on the vendor ID unless the file's vendor ID is also
                // 0.
                if (Pid == 0 && Vid == 0)
                {
                    return;
                }

                if (Vid != VendorIDFromFile || Pid != ProductIDFromFile)
                {
                    PAFLogger.Info(string.Format("PafApcPenUpgraderImpl.CheckPidVidAreMatching: Pid/Vid mismatch Pen-Package: {0}-{1}/{2}-{3}", Pid, ProductIDFromFile, Vid, VendorIDFromFile));
                    invalidPen = true;
                }
            }
            catch (Exception exc)
            {
                PAFLogger.Error(string.Format("PafApcPenUpgraderImpl.CheckPidVidAreMatching: Validate failed... {0}",exc));
                invalidPen = true;
            }
            // Raised after the try block, so the catch above never intercepts it.
            if(invalidPen == true)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_FIRMWARENOTVALID);                
            }
        }

        private void ToStartState()
        {
            lock (_penToAbortGuard)
            {
                _aborted = false;
                _penToAbort = null;
            }
        }

        /// <summary>
        /// Returns the pen unchanged when it already reports DFU mode. Otherwise it opens a
        /// connection, sends the switch command, disposes the connection, and waits for a pen at
        /// the same location that is not in application mode; null means none appeared within the
        /// poll limit.
        /// </summary>
        private PafApcDfuPen SwitchPenToDfuModeAndWait(PafApcDfuPen dfuApiPen)
        {
            lock (_dfuSwitchGuard)
            {
                DfuDiscovery discovery = dfuApiPen.GetNativePen() as DfuDiscovery;

                if (discovery.GetMode())
                {
                    PAFLogger.Info("PafApcPenUpgraderImpl.SwitchPenToDfuModeAndWait: Pen is already in dfu mode");
                    return dfuApiPen;
                }

                PAFLogger.Info("PafApcPenUpgraderImpl.SwitchPenToDfuModeAndWait: About to switch to dfu mode");
                EvmetixDfuPen dfuPen = discovery.ConnectPen();
                try
                {
                    dfuPen.SetDfuMode();
                    PAFLogger.Info("PafApcPenUpgraderImpl.SwitchPenToDfuModeAndWait: Pen has been switched to dfu mode");
                }
                finally
                {
                    dfuPen.Dispose();
                }

                return WaitForPenInMode(dfuApiPen.DeviceLocation, false);
            }
        }

        private PafApcDfuPen GetPenAfterUpgrade(string deviceLocation)
        {
            return WaitForPenInMode(deviceLocation, true);
        }

        /// <summary>
        /// Polls the driver once a second, up to 20 times, for a pen at deviceLocation whose
        /// InAppMode equals appMode. Returns null on timeout or when the driver is not a
        /// PafApcPenDriver, and throws PAF_ABORTED at the first poll after Abort.
        /// </summary>
        private PafApcDfuPen WaitForPenInMode(string deviceLocation, bool appMode)
        {
            PAFLogger.Info(string.Format("PafApcPenUpgraderImpl.WaitForPenInMode: Looking for pen {0} in app mode {1}", deviceLocation, appMode));

            PafApcDfuPen foundPen = null;
            PafApcPenDriver penDriver = _penDriver as PafApcPenDriver;

            if (penDriver == null)
            {
                return foundPen;
            }

            for (int i = _secCountTimeout; i > 0; i--)
            {
                if (_aborted)
                {
                    throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_ABORTED);
                }
                PafApcDfuPen dfuApiPen = null;

                dfuApiPen = penDriver.GetDfuPenByLocation(deviceLocation);

                if (dfuApiPen != null && dfuApiPen.InAppMode == appMode)
                {
                    PAFLogger.Info(string.Format("PafApcPenUpgraderImpl.WaitForPenInMode: Pen {0}, serial {1} found in app mode {2}", dfuApiPen.DeviceLocation, dfuApiPen.GetID(), dfuApiPen.InAppMode));
                    foundPen = dfuApiPen;
                    break;
                }
                Thread.Sleep(1000);
            }
            return foundPen;
        }

        /// <summary>
        /// Uses the same one-second, 20-try polling to find the BasicPen with the given ID,
        /// returning null if it never appears.
        /// </summary>
        private BasicPen WaitForBasicPen(string penId)
        {
            for (int i = _secCountTimeout; i > 0; i--)
            {
                BasicPen basicPen = GetBasicPen(penId);
                if (basicPen != null)
                {
                    return basicPen;
                }
                Thread.Sleep(1000);
            }
            return null;
        }

        private void UploadFirmware(PafApcDfuPen pen, byte[] firmwareData)
        {
            PAFLogger.Info("PafApcPenUpgraderImpl.UploadFirmware: Starting firmware upload...");
            EvmetixDfuPen dfuPen = null;

            try
            {
                DfuDiscovery discovery = pen.GetNativePen() as DfuDiscovery;
                dfuPen = discovery.ConnectPen();
                // A pen not in DFU mode is only logged; the download is still attempted.
                if (!discovery.GetMode())
                {
                    PAFLogger.Error("PafApcPenUpgraderImpl.UploadFirmware: Pen is not in dfu mode!");
                }

                // Published before the download starts so Abort can stop this connection while
                // DownloadFirmware blocks.
                lock (_penToAbortGuard)
                {
                    _penToAbort = dfuPen;
                }

                dfuPen.Progress += new DownloadHandler(DfuPen_Progress);
                dfuPen.DownloadFirmware(new FirmwareFile(firmwareData));

                PAFLogger.Info("PafApcPenUpgraderImpl.UploadFirmware: Firmware upload finished");
            }
            finally
            {
                if (dfuPen != null)
                {
                    // A new delegate for the same method and target compares equal, so this
                    // removes the handler added above.
                    dfuPen.Progress -= new DownloadHandler(DfuPen_Progress);
                    dfuPen.Dispose();
                }
            }
        }

        private void DfuPen_Progress(int downloadedBytes, int totalBytes)
        {
            // Converts bytes to a whole percentage: 512 of 2048 bytes gives 25.0, reported as 25,
            // and the int cast truncates, so 99.9 reports 99.
            float result = ((float)downloadedBytes / (float)totalBytes) * 100;
            NotifyProgress((int)result);
        }
    }

}
