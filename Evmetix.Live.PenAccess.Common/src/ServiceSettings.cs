using System.Configuration;
using System.ServiceModel.Channels;

namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// The addresses of the pen service, read from the appSettings of the program's config file
    /// (LibraryUrl, DiagUrl, PenUrl). The binding follows the scheme of the library address.
    /// </summary>
    public class ServiceSettings
    {
        private static ServiceSettings _instance;
        private readonly IBindingFactory _bindingFactory;

        private ServiceSettings()
        {
            LibrayUrl = Read("LibraryUrl", "net.tcp://127.0.0.1:8731/PenAccessFramework/Library");
            DiagUrl = Read("DiagUrl", "net.tcp://127.0.0.1:8732/PenAccessFramework/Diagnostics");
            PenUrl = Read("PenUrl", "net.tcp://127.0.0.1:8733/PenAccessFramework/Pen");
            var pipe = new PipeBindingFactory();
            _bindingFactory = LibrayUrl.StartsWith(pipe.GetUrlHead()) ? (IBindingFactory)pipe : new NetTcpBindingFactory();
        }

        public static ServiceSettings Instance
        {
            get { return _instance ?? (_instance = new ServiceSettings()); }
        }

        public string LibrayUrl { get; private set; }
        public string DiagUrl { get; private set; }
        public string PenUrl { get; private set; }

        public Binding CreateBinding()
        {
            return _bindingFactory.CreateBinding();
        }

        private static string Read(string key, string defaultUrl)
        {
            return ConfigurationManager.AppSettings[key] ?? defaultUrl;
        }
    }
}
