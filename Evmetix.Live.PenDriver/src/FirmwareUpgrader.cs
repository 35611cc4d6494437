/*
 * Runs one firmware upgrade for one pen. PerformUpgrade first checks the package against the pen's
 * vendor and product IDs. It then pushes the binary through the pen and turns transfer progress
 * into percentage events. For pens not on a cable, it polls until the communication source reports
 * the same pen id connecting again, then compares the firmware version. The disconnect and connect
 * handlers talk to the polling loop only through flags. Progress runs 0–50 during transfer and
 * 50–100 while waiting, or 0–100 over a cable.
 */
using System;
using System.IO;
using System.Threading;
using Evmetix.Live.Common;
using Evmetix.Live.FirmwareUtil;
using Evmetix.Live.FirmwareUtil.Exceptions;
using Evmetix.Live.PenDriver.Emulator;
using Evmetix.Live.PenDriver.Exceptions;
using Evmetix.Logging;
using InvalidOperationException = Evmetix.Live.PenDriver.Exceptions.InvalidOperationException;

namespace Evmetix.Live.PenDriver
{
    /// <summary>
    /// This class processes a firmware upgrade of a pen.
    /// </summary>
    public class FirmwareUpgrader : IDisposable
    {
        private readonly Pen _targetPen;
        /// <summary>
        /// Set only by the connect handler when a pen with the target id appears. It stays null
        /// until then and after a cable upgrade.
        /// </summary>
        private Pen _upgradedPen;
        private readonly IPenSource _communicationSource;

        /// <summary>
        /// True from after validation until the transfer fails, the wait ends or times out. It
        /// blocks a second concurrent call and tells the disconnect handler that a disconnect is
        /// the expected reboot.
        /// </summary>
        private bool _upgraderInProgress;
        /// <summary>
        /// Set only by the connect handler. Once true, PerformUpgrade refuses to run again on this
        /// instance.
        /// </summary>
        private bool _upgradeCompeleted;
        /// <summary>
        /// Once true, later transfer progress callbacks are ignored, so time-based waiting progress
        /// is not mixed with byte progress.
        /// </summary>
        private bool _disconnectRecieved;
        private ConnectionType _connection;
        /// <summary>
        /// Starting at 100 means a first computed value such as 0 differs and is reported. After
        /// that only changed percentages are forwarded.
        /// </summary>
        private int _lastProgressPercentSent = 100;
        
        public delegate void UpgradeProgressEventHandler(FirmwareUpgrader sender, int percentageCompleted);

        /// <summary>
        /// Fires events with the progress of the upgrade.
        /// </summary>
        public event UpgradeProgressEventHandler UpgradeProgressEvent;

        /// <summary>
        /// Gets the pen instance that is to be upgraded.
        /// This instance is invalidated during the course of the upgrading process.
        /// </summary>
        /// <returns></returns>
        public Pen GetPenBeforeUpgrade()
        {
            return _targetPen;
        }

        /// <summary>
        /// Gets the new instance of the pen that is configured with the new firmware.
        /// Call this after performUpgrade() has completed.
        /// </summary>
        /// <returns>A pen instance that is the upgraded version of the original pen.</returns>
        public Pen GetPenAfterUpgrade()
        {
            return _upgradedPen;
        }

        /// <summary>
        /// Subscriptions are made here, before PerformUpgrade, so the reboot disconnect and
        /// reconnect are not missed. The connection type is read once and decides both progress
        /// scaling and whether to wait for a reconnect.
        /// </summary>
        internal FirmwareUpgrader(Pen pen, IPenSource communicationSource)
        {
            if (pen == null)
            {
                throw new InvalidOperationException("Error when creating FirmwareUpgrader. Not a valid pen.");
            }
            _targetPen = pen;
            _communicationSource = communicationSource;
            _targetPen.DisconnectedEvent += HandlePenDisconnectedEventInFirmwareUpgrader;
            _connection = _targetPen.GetConnectionType();
            Logger.Info("Firmware upgrader created for pen with id: " + pen.Id);
            if (_communicationSource != null)
            {
                _communicationSource.FireConnectEvent += HandlePenSourceConnectEventInFirmwareUpgrader;
            }
        }

        ~FirmwareUpgrader()
        {
            // Lets subscriptions be removed even when Dispose is never called explicitly.
            Dispose();
        }

        public void Dispose()
        {
            Logger.Info("The firmware upgrader is not used anymore.");
            // The source may be null, because the constructor accepts that and then never
            // subscribed.
            if (_communicationSource != null)
            {
                _communicationSource.FireConnectEvent -= HandlePenSourceConnectEventInFirmwareUpgrader;
            }
            if (_targetPen != null)
            {
                _targetPen.DisconnectedEvent -= HandlePenDisconnectedEventInFirmwareUpgrader;
            }
        }

        /// <summary>
        /// Performs the firmware upgrade.
        /// </summary>
        /// <param name="fwPackage">The firmware to be upgraded with.</param>
        public Pen PerformUpgrade(FirmwarePackage fwPackage)
        {
            // Rejects a second call while the first is still transferring or waiting.
            if (_upgraderInProgress)
            {
                Logger.Error("Error when performing firmware upgrader. Upgrade is already in progress for pen with id: " + _targetPen.Id);
                    throw new InvalidOperationException("Error when performing firmware upgrader. Upgrade is already in progress for this pen.");
            }
            if (_upgradeCompeleted)
            {
                Logger.Error("Error when performing firmware upgrader. Upgrade has already been performed on this instance for pen with id: " + _targetPen.Id + "To perform a new upgrade, create a new FiremwareUpgrader instance.");
                throw new InvalidOperationException("Error when performing firmware upgrader. Upgrade has already been performed on this instance for pen with id: " + _targetPen.Id
                    + "To perform a new upgrade, create a new FiremwareUpgrader instance.");
            }
            if (fwPackage == null) 
            {
                Logger.Error("Error when performing firmware upgrader. Not a valid firmware package.");
                throw new FirmwarePackageException("Error when performing firmware upgrader. Not a valid firmware package.");
            }
            // Both IDs must match. A package for another pen model is refused before anything is
            // sent.
            if (fwPackage.VendorId != _targetPen.VendorId ||
                fwPackage.ProductId != _targetPen.ProductId)
            {
                Logger.Error("Error when performing firmware upgrader. PID and VID in the firmware package does not match the pen with id: " + _targetPen.Id);
                throw new FirmwarePackageException("Error when performing firmware upgrader. PID and VID in the firmware package does not match the pen.");
            }

            Logger.Info("Performing upgrade on pen with id: " + _targetPen.Id);

            // Set before the transfer starts, so a disconnect during the transfer is logged as the
            // reboot.
            _upgraderInProgress = true;

            // The progress handler is attached only for the transfer, and the finally block
            // detaches it on every path.
            _targetPen.ProgressEvent += HandlePutProgressEvent;
            try
            {
                // Pens whose numeric id lies in the emulated range, bounds included, get
                // FirmwareFile. Other pens get PenBinary. Both are cast to MemoryStream.
                if (PenManager.StartPenIdEmulatedPens <= _targetPen.Id.ToNumber() && _targetPen.Id.ToNumber() <= PenManager.StopPenIdEmulatedPens)
                {
#pragma warning disable 
                    _targetPen.PutFirmwareObject((MemoryStream)fwPackage.FirmwareFile);
                }
                else
                {
                    _targetPen.PutFirmwareObject((MemoryStream)fwPackage.PenBinary);
                }
#pragma warning restore 
            }
            catch (PenDriverException e)
            {
                // Clearing the flag lets the same instance try again, since _upgradeCompeleted is
                // still false.
                _upgraderInProgress = false;
                Logger.Warn("Firmware upgrade failed.", e);
                throw;
            }
            catch (Exception e)
            {
                _upgraderInProgress = false;
                Logger.Warn("Firmware upgrade failed due to an unexpected exception.", e);
                // Driver exceptions are rethrown as they are. Any other exception is logged and
                // replaced by UnexpectedException.
                throw new UnexpectedException("Firmware upgrade failed due to an unexpected exception.");
            }
            finally
            {
                _targetPen.ProgressEvent -= HandlePutProgressEvent;
            }

            // A cable-connected pen is not waited for. The result is null, with no version check,
            // and transfer progress alone reaches 100.
            if (_connection == ConnectionType.USBPEN)
            {
                _upgradedPen = null;
                return _upgradedPen;
            }

            // Wait until the pen has restarted and reported back...
            const int timeLimit = 60000;
            // Polls every 100 ms for up to 60000 ms, so at most 600 iterations.
            const int step = 100;
            var sumTime = 0;
            var upgradedObjectLoaded = false;
            while (!upgradedObjectLoaded)
            {
                Thread.Sleep(step);
                sumTime += step;

                if (sumTime < timeLimit)
                {
                    // Maps elapsed time onto 50–99, using step as 100 percent. For example, at
                    // sumTime 30000 this gives 50 + (int)(0.5 × 50) = 75, and at 59900 it gives 50
                    // + 49 = 99.
                    var completionRate = step / 2 + (int)(((double)sumTime / timeLimit) * step / 2);
                    SendUpgradeProgressEvent(this, completionRate);

                    // The connect handler sets this flag from the source's event, and the loop
                    // notices it on its next poll.
                    if (_upgradeCompeleted)
                    {
                        _upgraderInProgress = false;
                        upgradedObjectLoaded = true;
                    }
                }
                else
                {
                    // Reached when sumTime hits 60000 without a reconnect. The upgrade then fails
                    // with UnexpectedException.
                    Logger.Info("Firmware upgrader timed out during upgrade for pen with id: " + _targetPen.Id + " did not reconnect.");
                    _upgraderInProgress = false;
                    throw new UnexpectedException("Firmware upgrader timed out during upgrade for pen with id: " + _targetPen.Id + " did not reconnect.");
                }
            }

            // Check that the version matches before claiming success:
            if (fwPackage.Version != _upgradedPen.FirmwareVersion)
            {
                // The reconnected pen must report exactly the package's version, or the upgrade is
                // treated as failed.
                throw new UnexpectedException("Failed to upgrade firmware: version mismatch - " + fwPackage.Version + "," + _upgradedPen.FirmwareVersion);
            }

            // Done. Trigger 100%...
            Thread.Sleep(step);
            // step is 100, so this reports completion.
            SendUpgradeProgressEvent(this, step);
            _upgraderInProgress = false;

            return _upgradedPen;
        }

        /// <summary>
        /// Runs on any disconnect of the target pen. It then unsubscribes itself and the progress
        /// handler from that pen, so it acts at most once.
        /// </summary>
        private void HandlePenDisconnectedEventInFirmwareUpgrader(Pen sender) 
        {
            var pen = sender;
            if (_upgraderInProgress)
            {
                _disconnectRecieved = true;
                Logger.Info("Firmware upgrader detected disconnect (reboot) of pen with id: " + _targetPen.Id);
            }
            else
            {
                Logger.Warn("Firmware upgrader detected disconnect without having started upgrade of pen with id: " + _targetPen.Id);
            }
            pen.DisconnectedEvent -= HandlePenDisconnectedEventInFirmwareUpgrader;
            pen.ProgressEvent -= HandlePutProgressEvent;
        }

        private void HandlePenSourceConnectEventInFirmwareUpgrader(object sender, Pen pen)
        {
            var connectedPen = pen;
            // Pens are matched only by Id. Other pens are logged and ignored. This handler stays
            // subscribed until Dispose.
            if (connectedPen.Id == _targetPen.Id)
            {
                Logger.Info("Firmware upgrader detected reconnect (reboot) of pen with id: " + connectedPen.Id);
                _upgradedPen = pen;
                _upgradeCompeleted = true;
            }
            else
            {
                Logger.Debug("Firmware upgrader detected a pen with another id: " + connectedPen.Id + ". Continuing to wait for the pen with correct pen id: " +  _targetPen.Id);
            }
        }

        private void HandlePutProgressEvent(Pen pen, long transferredBytes, long sizeHint)
        {
            // Avoids dividing by zero below.
            if (sizeHint == 0)
            {
                return; //Bad input from the lib, no data to synchronize with
            }

            if (!_disconnectRecieved)
            {
                var base_progress = 50;
                if (_connection == ConnectionType.USBPEN)
                {
                    base_progress = 100;
                }

                // For example, 512 of 1024 bytes gives 25 without a cable and 50 with one.
                int progress = (int)(((double)transferredBytes / sizeHint) * base_progress);
                Logger.Debug("Received Put Progress, percentage: " + progress + " from transfered bytes: " + transferredBytes + " and size hint: " + sizeHint);
                if (_lastProgressPercentSent != progress)
                {
                    _lastProgressPercentSent = progress;
                    SendUpgradeProgressEvent(this, progress);
                }
            }
        }

        private void SendUpgradeProgressEvent(FirmwareUpgrader upgrader, int percentage)
        {
            // Delivery goes through EventSynchronizer.Send rather than calling subscribers
            // directly from the pen's callback.
            EventSynchronizer.Send(() => InvokeUpgradeProgressEvent(percentage));
        }

        internal void InvokeUpgradeProgressEvent(int percentage)
        {
           // Copying the delegate first means the null check and the call use the same subscriber
           // list.
           var handler = UpgradeProgressEvent;
           if (handler != null)
           {
               handler(this, percentage);
           }
        }
    }
}
