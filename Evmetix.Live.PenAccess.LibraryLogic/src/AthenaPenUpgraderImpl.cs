/*
 * Upgrades Athena pens from a firmware image held in memory. ValidateFirmaware parses the bytes as
 * a firmware package, copies its product id, vendor id and version into the caller's info, and
 * reports success as a bool. Upgrade parses the same bytes, marks the pen busy, and runs the
 * native upgrader, forwarding its progress events to the base class. It then returns the wrapper
 * for the pen that reconnects after the upgrade.
 */
using System;
using System.IO;

using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;
using Evmetix.Live.PenDriver;
using Evmetix.Live.FirmwareUtil;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal class AthenaPenUpgraderImpl : PenUpgraderBase
    {
        public AthenaPenUpgraderImpl(IPenDriver penDriver) : base(penDriver)
        {
        }

        public override bool ValidateFirmaware(Byte[] firmwareData, ref FwPackageInfo packageInfo)
        {
            // Every exception becomes a false result with a log entry, including a null array
            // rejected by MemoryStream or a package that fails to parse.
            try
            {
                PAFLogger.Info(String.Format("AthenaPenUpgraderImpl.ValidateFirmaware: Validating firmware..."));
                using (MemoryStream stream = new MemoryStream(firmwareData))
                {
                    var fwPackage = new FirmwarePackage(stream);
                    // The fields are copied one at a time, so a failure partway through can leave
                    // packageInfo partly filled even though false is returned.
                    packageInfo.Pid = fwPackage.ProductId;
                    packageInfo.Vid = fwPackage.VendorId;
                    packageInfo.Version = fwPackage.Version;
                }
                PAFLogger.Info(String.Format("AthenaPenUpgraderImpl.ValidateFirmaware: Validate succeeded..."));
            }
            catch 
            {
                PAFLogger.Info(String.Format("AthenaPenUpgraderImpl.ValidateFirmaware: Validate failed..."));
                return false;
            }

            return true;
        }

        public override BasicPen Upgrade(BasicPen penToUpgrade, Byte[] firmwareData)
        {
            BasicPen retVal = null;

            // Unlike validation, a failure to read or parse the image here reaches the caller as
            // an exception.
            using (MemoryStream stream = new MemoryStream(firmwareData))
            {
                var fwPackage = new FirmwarePackage(stream);
                if (fwPackage != null)
                {
                    var athenaPen = penToUpgrade as AthenaPen;
                    // A pen that is not an Athena pen is rejected before the busy flag is touched,
                    // so its state is left alone.
                    if (athenaPen == null)
                    {
                        PAFLogger.Info(String.Format("AthenaPenUpgraderImpl.Upgrade: Wrong pen to upgrade, id {0}", penToUpgrade.GetID()));
                        throw new System.ArgumentException("Wrong pen to upgrade!");
                    }
                    try
                    {
                        // This is set inside the try, so the finally clears it on every exit,
                        // including the null-pen return and rethrown errors.
                        athenaPen.InProgress = true;
                        Pen pen = athenaPen.GetNativePen() as Pen;
                        AthenaHelpers.CheckZombiePen(pen);

                        IPenFwBin penFw = pen as IPenFwBin;
                        if (penFw == null)
                            throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
                       
                        FirmwareUpgrader upgrader = penFw.FirmwareUpgrader();
                        if (upgrader == null)
                        {
                            throw new Exception("Upgrader is null");
                        }

                        PAFLogger.Info(String.Format("AthenaPenUpgraderImpl.Upgrade: Starting upgrade..."));
                        // The handler is attached before PerformUpgrade so each reported
                        // percentage reaches NotifyProgress. The removal below works with a new
                        // delegate instance because delegates compare equal by target and method.
                        upgrader.UpgradeProgressEvent += new FirmwareUpgrader.UpgradeProgressEventHandler(_nativeUpgrader_UpgradeProgressEvent);

                        upgrader.PerformUpgrade(fwPackage);

                        upgrader.UpgradeProgressEvent -= new FirmwareUpgrader.UpgradeProgressEventHandler(_nativeUpgrader_UpgradeProgressEvent);
                        
                        PAFLogger.Info(String.Format("AthenaPenUpgraderImpl.Upgrade: Getting newly upgraded pen..."));
                        pen = upgrader.GetPenAfterUpgrade();
                        if (pen == null)
                        {
                            PAFLogger.Info(String.Format("AthenaPenUpgraderImpl.Upgrade: No pen was conected after upgrade"));
                            // When no pen reconnects, the caller gets null instead of an
                            // exception.
                            return null;
                        }

                        PAFLogger.Info(String.Format("AthenaPenUpgraderImpl.Upgrade: Looking for BasicPen wrapper"));
                        // The base class looks up the wrapper by the new native pen's id as a
                        // string.
                        retVal = GetBasicPen(pen.Id.ToString());

                        PAFLogger.Info(String.Format("AthenaPenUpgraderImpl.Upgrade: Success!!!"));
                    }
                    catch
                    {
                        PAFLogger.Info(String.Format("AthenaPenUpgraderImpl.Upgrade: Upgrade failed!!!"));
                        // A bare throw rethrows the original exception with its stack trace after
                        // the failure is logged.
                        throw;
                    }
                    finally
                    {
                        athenaPen.InProgress = false;
                    }
                }
            }
            
            return retVal;
        }

        public override void Abort()
        {
        }

        void _nativeUpgrader_UpgradeProgressEvent(FirmwareUpgrader sender, int percentageCompleted)
        {
            // Passes the native upgrader's percentage unchanged to the base class's progress
            // notification.
            NotifyProgress(percentageCompleted);
        }
    }
}
