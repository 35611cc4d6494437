/*
 * The first two tests need a real pen attached, and PenManager must list exactly one. The first
 * upgrades it with the bundled package and checks the reported version. The second flips one bit
 * of a copy of that package and expects PAF_FIRMWARENOTVALID. The last calls the form's private
 * version check through reflection.
 */
using System.Linq;
using System.Reflection;
using Evmetix.Live.PenAccess.Client;
using Evmetix.Live.PenAccess.Common;
using PenFirmwareUpdate;
using PenFirmwareUpdate.Properties;
using PenException = Evmetix.Live.PenAccess.Client.PenException;
using Xunit;

namespace Evmetix.Tests
{
    public class PenFirmwareUpdateTests
    {
        [Fact]
        public void TheBundledPackageUpdatesTheAttachedPen()
        {
            var penControl = new PenControl();
            Assert.True(penControl.isConnectionPen());
            using (var penManager = new PenManager())
            {
                IPenUpgrader upgrader = penManager.EnumeratePens().Single().PenUpgradeable.CreateUpgrader(Resources._985123_livepen2T_firmware_upgrade_1_7_3_2);
                int progress = 0;
                upgrader.Progress += (pen, percent) => progress = percent;
                Assert.NotNull(upgrader.Upgrade());
                // Polls every 100 ms for at most 50 rounds, about five seconds, until the Progress
                // handler has seen 100 percent.
                for (int wait = 0; progress < 100 && wait < 50; wait++)
                    System.Threading.Thread.Sleep(100);
                Assert.Equal(100, progress);
                string penVersion = penControl.getFirmwareVersionConnectingPen();
                Assert.Equal("1.7.3.2", penVersion);
                // The pen's reported version must now equal the package version under the form's
                // own comparison.
                Assert.Equal("VERSION_SAME", Compare(penVersion, upgrader.PackageVersion));
            }
        }

        [Fact]
        public void APackageForAnotherProductIsRefused()
        {
            // Clone works on a copy, so the bit flip leaves the array from Resources unchanged.
            byte[] package = (byte[])Resources._985123_livepen2T_firmware_upgrade_1_7_3_2.Clone();
            package[8] ^= 1;
            using (var penManager = new PenManager())
            {
                IPenUpgradeable upgradeable = penManager.EnumeratePens().Single().PenUpgradeable;
                Assert.Equal(PEN_ERROR.PAF_FIRMWARENOTVALID, Assert.Throws<PenException>(() => upgradeable.CreateUpgrader(package)).ErrorCode);
            }
        }

        private static string Compare(string penVersion, string packageVersion)
        {
            // GetMethod returns null if checkFirmwareVersion is renamed or is no longer private
            // and static, and the Invoke below then throws.
            MethodInfo check = typeof(FormFWUpdate).GetMethod("checkFirmwareVersion", BindingFlags.NonPublic | BindingFlags.Static);
            return check.Invoke(null, new object[] { penVersion, packageVersion }).ToString();
        }

        [Fact]
        public void PackageVersionIsComparedPartByPart()
        {
            Assert.Equal("VERSION_NEWER", Compare("1.7.3.1", "1.7.3.2"));
            Assert.Equal("VERSION_NEWER", Compare("1.6.9.9", "1.7.0.0"));
            // Parts compare as numbers, so 10 is greater than 7; a plain string comparison would
            // put "10" before "7" and flip the result.
            Assert.Equal("VERSION_OLDER", Compare("1.10.0.0", "1.7.3.2"));
            Assert.Equal("VERSION_SAME", Compare("1.7.3.2", "1.7.3.2"));
            // A two-part version yields VERSION_UNSUPPORTED instead of a comparison.
            Assert.Equal("VERSION_UNSUPPORTED", Compare("1.7", "1.7.3.2"));
        }
    }
}
