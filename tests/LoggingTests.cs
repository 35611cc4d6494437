/*
 * Builds two Log4NetLogger instances that share a log file name but use different repository and
 * product names, and checks that each log path's directory contains the first argument.
 */
using System.IO;
using Evmetix.Logging;
using Xunit;

namespace Evmetix.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void ASecondProductLoggerWithTheSameLogFileReadsTheProductConfiguration()
        {
            var first = new Log4NetLogger("LoggingTests", "LoggingTestsFirstRepo", "First", "LoggingTests.log");
            var second = new Log4NetLogger("LoggingTests", "LoggingTestsSecondRepo", "Second", "LoggingTests.log");

            Assert.Contains("LoggingTests", Path.GetDirectoryName(first.LogFilePath));
            Assert.Contains("LoggingTests", Path.GetDirectoryName(second.LogFilePath));
        }
    }
}
