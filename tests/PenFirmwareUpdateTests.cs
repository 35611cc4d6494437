using System.Reflection;
using PenFirmwareUpdate;
using Xunit;

namespace Evmetix.Tests
{
    public class PenFirmwareUpdateTests
    {
        [Fact]
        public void WithNoPenAttachedTheUpdaterFindsNone()
        {
            Assert.False(new PenControl().isConnectionPen());
        }

        private static string Compare(string penVersion, string packageVersion)
        {
            MethodInfo check = typeof(FormFWUpdate).GetMethod("checkFirmwareVersion", BindingFlags.NonPublic | BindingFlags.Static);
            return check.Invoke(null, new object[] { penVersion, packageVersion }).ToString();
        }

        [Fact]
        public void PackageVersionIsComparedPartByPart()
        {
            Assert.Equal("VERSION_NEWER", Compare("1.7.3.1", "1.7.3.2"));
            Assert.Equal("VERSION_NEWER", Compare("1.6.9.9", "1.7.0.0"));
            Assert.Equal("VERSION_OLDER", Compare("1.10.0.0", "1.7.3.2"));
            Assert.Equal("VERSION_SAME", Compare("1.7.3.2", "1.7.3.2"));
            Assert.Equal("VERSION_UNSUPPORTED", Compare("1.7", "1.7.3.2"));
        }
    }
}
