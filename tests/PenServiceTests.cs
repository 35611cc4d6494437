using System;
using System.Linq;
using System.ServiceModel;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.PenService;
using Xunit;

namespace Evmetix.Tests
{
    public class PenServiceTests : IPenConnectEventCallbacks, IProgressCallback
    {
        public void PenProgressing(int progressPercents) { }
        public void PenConnected(string serviceAddress) { }
        public void PenDisconnected(string serviceAddress) { }
        public void PenNotified(NotifyType type, string serviceAddress, string data) { }

        [Fact]
        public void LibraryServiceHostsEmulatorPens()
        {
            var host = PafService.StartLibraryService();
            var diagnosticsHost = PafService.StartDiagnosticService();
            var diagnostics = new ChannelFactory<IDiagnosticsContract>(ServiceSettings.Instance.CreateBinding(),
                new EndpointAddress(ServiceSettings.Instance.DiagUrl)).CreateChannel();
            var factory = new DuplexChannelFactory<IPenLibraryContract>(new InstanceContext(this),
                ServiceSettings.Instance.CreateBinding(), new EndpointAddress(ServiceSettings.Instance.LibrayUrl));
            try
            {
                var library = factory.CreateChannel();
                while (!diagnostics.PenDriversInitialized())
                    System.Threading.Thread.Sleep(100);
                string pen = library.AddEmulatorPen(InternalPenType.LivePen2);
                Assert.Contains(pen, library.EnumerateEmulatorPens());
                Assert.True(diagnostics.IsServiceUp(pen));
                var controllerFactory = new ChannelFactory<IEmulatedPenContract>(ServiceSettings.Instance.CreateBinding(), new EndpointAddress(pen));
                controllerFactory.CreateChannel().SimulateConnect();
                string[] pens = library.EnumeratePens();
                var penFactory = new DuplexChannelFactory<IGenericPenContract>(new InstanceContext(this),
                    ServiceSettings.Instance.CreateBinding(), new EndpointAddress(pens.Single()));
                var emulatorPen = penFactory.CreateChannel();
                Assert.True(emulatorPen.IsEmulated());
                Assert.Equal(InternalPenType.LivePen2, emulatorPen.GetPenType());
                penFactory.Abort();
                controllerFactory.Abort();
                library.RemoveEmulatorPen(pen);
                Assert.DoesNotContain(pen, library.EnumerateEmulatorPens());
            }
            finally
            {
                factory.Abort();
                ((ICommunicationObject)diagnostics).Abort();
                diagnosticsHost.Close();
                host.Close();
            }
        }
    }
}
