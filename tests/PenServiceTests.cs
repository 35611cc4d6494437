/*
 * Starts the library and diagnostic WCF hosts in-process once for all tests, opens client channels
 * to them, and waits until the service reports its pen drivers initialized. Tests add LivePen2
 * emulator pens through the library contract, drive them through each pen's controller address,
 * and talk to them through the address EnumeratePens lists. The fixture answers service callbacks
 * with empty handlers, so tests poll instead of waiting for events. Each test removes the emulator
 * pens it adds.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.PenService;
using Xunit;

namespace Evmetix.Tests
{
    public class PenServiceFixture : IPenConnectEventCallbacks, IProgressCallback, IDisposable
    {
        // As the service's Program.Main does.
        private readonly bool _threads = ThreadPool.SetMinThreads(64, 64);
        /// <summary>
        /// Field initializers run in declaration order, so the thread pool minimum is raised before
        /// either host starts, and both hosts are running before the constructor opens channels to
        /// them.
        /// </summary>
        private readonly ServiceHost _host = PafService.StartLibraryService();
        private readonly ServiceHost _diagnosticsHost = PafService.StartDiagnosticService();
        public readonly IDiagnosticsContract Diagnostics;
        public readonly IPenLibraryContract Library;

        public PenServiceFixture()
        {
            Diagnostics = new ChannelFactory<IDiagnosticsContract>(ServiceSettings.Instance.CreateBinding(),
                new EndpointAddress(ServiceSettings.Instance.DiagUrl)).CreateChannel();
            // The fixture is the callback instance, so connect, notify and progress callbacks from
            // the service arrive at the empty handlers below.
            Library = new DuplexChannelFactory<IPenLibraryContract>(new InstanceContext(this),
                ServiceSettings.Instance.CreateBinding(), new EndpointAddress(ServiceSettings.Instance.LibrayUrl)).CreateChannel();
            // Polls every 100 ms with no upper bound on the wait.
            while (!Diagnostics.PenDriversInitialized())
                Thread.Sleep(100);
        }

        /// <summary>
        /// Opens a duplex channel to any service address, again with this fixture receiving
        /// callbacks.
        /// </summary>
        public T Open<T>(string url) => new DuplexChannelFactory<T>(new InstanceContext(this), ServiceSettings.Instance.CreateBinding(), new EndpointAddress(url)).CreateChannel();

        public void PenConnected(string serviceAddress) { }
        public void PenDisconnected(string serviceAddress) { }
        public void PenNotified(NotifyType type, string serviceAddress, string data) { }
        public void PenProgressing(int progressPercents) { }

        /// <summary>
        /// Client channels are aborted, not closed, so disposal does not wait on a graceful
        /// shutdown, and only then are the hosts closed.
        /// </summary>
        public void Dispose()
        {
            ((ICommunicationObject)Library).Abort();
            ((ICommunicationObject)Diagnostics).Abort();
            _diagnosticsHost.Close();
            _host.Close();
        }
    }

    /// <summary>
    /// xUnit builds one PenServiceFixture for all tests in this class, so hosts and any emulator
    /// pens left behind persist between tests.
    /// </summary>
    public class PenServiceTests : IClassFixture<PenServiceFixture>
    {
        private readonly PenServiceFixture _service;

        public PenServiceTests(PenServiceFixture service)
        {
            _service = service;
        }

        /// <summary>
        /// The controller address is the one AddEmulatorPen returns, and its contract drives the
        /// emulated pen, for example connecting it or reading its stored data.
        /// </summary>
        private IEmulatedPenContract Controller(string controllerUrl) => new ChannelFactory<IEmulatedPenContract>(ServiceSettings.Instance.CreateBinding(), new EndpointAddress(controllerUrl)).CreateChannel();

        private IGenericPenContract ConnectEmulatorPen(out string controllerUrl)
        {
            controllerUrl = _service.Library.AddEmulatorPen(InternalPenType.LivePen2);
            Controller(controllerUrl).SimulateConnect();
            string[] pens = _service.Library.EnumeratePens();
            // Waits at most 100 rounds of 100 ms for the connected emulator to appear among the
            // pens.
            for (int wait = 0; pens.Length == 0 && wait < 100; wait++)
            {
                Thread.Sleep(100);
                pens = _service.Library.EnumeratePens();
            }
            // Single throws unless exactly one pen is listed, which is why every test removes the
            // emulator pens it added.
            return _service.Open<IGenericPenContract>(pens.Single());
        }

        [Fact]
        public void LibraryServiceHostsEmulatorPens()
        {
            IGenericPenContract pen = ConnectEmulatorPen(out string controllerUrl);
            Assert.Contains(controllerUrl, _service.Library.EnumerateEmulatorPens());
            Assert.True(_service.Diagnostics.IsServiceUp(controllerUrl));
            Assert.True(pen.IsEmulated());
            Assert.Equal(InternalPenType.LivePen2, pen.GetPenType());
            _service.Library.RemoveEmulatorPen(controllerUrl);
            Assert.DoesNotContain(controllerUrl, _service.Library.EnumerateEmulatorPens());
        }

        [Fact]
        public void UpgraderWritesFirmwarePackageToPen()
        {
            IGenericPenContract pen = ConnectEmulatorPen(out string controllerUrl);
            var package = new MemoryStream();
            // The package is the ASCII bytes "EVFW", VID and PID as 32-bit integers, the version
            // string with BinaryWriter's length prefix, and then three payload bytes.
            var writer = new BinaryWriter(package);
            writer.Write(Encoding.ASCII.GetBytes("EVFW"));
            writer.Write((int)pen.GetVID());
            writer.Write((int)pen.GetPID());
            writer.Write("9.8.7");
            writer.Write(new byte[] { 1, 2, 3 });

            // CreateUpgrader returns an address, and a separate channel is opened to it for the
            // upgrader contract.
            var upgrader = _service.Open<IPenUpgraderContract>(pen.CreateUpgrader());
            Assert.Equal("9.8.7", upgrader.ValidateFirmware(package.ToArray()).Version);
            Assert.Null(upgrader.Upgrade(package.ToArray()));
            // The package's version must then appear in the info.json data the controller reads
            // from the emulated pen.
            Assert.Contains("9.8.7", Encoding.UTF8.GetString(Controller(controllerUrl).GetLowLevelData("info.json")));
            _service.Library.RemoveEmulatorPen(controllerUrl);
        }

        [Fact]
        public void EmulatorPensKeepOneAddressEach()
        {
            string first = _service.Library.AddEmulatorPen(InternalPenType.LivePen2);
            string second = _service.Library.AddEmulatorPen(InternalPenType.LivePen2);
            string[] listed = _service.Library.EnumerateEmulatorPens();
            // Both lists are sorted before comparing, so the order EnumerateEmulatorPens uses does
            // not matter, while the next line requires a repeated call to return the same order.
            Assert.Equal(new[] { first, second }.OrderBy(url => url), listed.OrderBy(url => url));
            Assert.Equal(listed, _service.Library.EnumerateEmulatorPens());
            _service.Library.RemoveEmulatorPen(first);
            _service.Library.RemoveEmulatorPen(second);
        }

        [Fact]
        public void PenStillAnswersAfterAWriteOfAnUnknownObjectIsRefused()
        {
            IGenericPenContract pen = ConnectEmulatorPen(out string controllerUrl);
            // The pen's address is kept so a fresh channel can be opened after the refused write.
            string penUrl = ((IClientChannel)pen).RemoteAddress.Uri.ToString();
            Assert.ThrowsAny<FaultException>(() => pen.SetLowLevelData("unknown.json", new byte[] { 1 }));
            pen = _service.Open<IGenericPenContract>(penUrl);
            // Reading the info file through the new channel shows the pen still answers after the
            // refused write.
            Assert.Contains("\"", Encoding.UTF8.GetString(pen.GetLowLevelData(Evmetix.Live.Common.PenObjects.InfoFile)));
            _service.Library.RemoveEmulatorPen(controllerUrl);
        }
    }
}
