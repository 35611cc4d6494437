using System;
using System.Threading;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.PenService
{
    internal static class Program
    {
        /// <summary>
        /// Hosts the library and diagnostic services until Ctrl+C.
        /// </summary>
        private static void Main()
        {
            // Mono's thread pool grows slowly; the pen drivers block pool threads while they wait
            // for pen replies, and a starved pool makes those replies miss their timeouts.
            ThreadPool.SetMinThreads(64, 64);
            var library = PafService.StartLibraryService();
            var diagnostics = PafService.StartDiagnosticService();
            Console.WriteLine("Pen service is running at " + ServiceSettings.Instance.LibrayUrl + ". Press Ctrl+C to stop.");

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();

            if (diagnostics != null)
                diagnostics.Close();
            library.Close();
            PafService.StopDrivers();
        }
    }
}
