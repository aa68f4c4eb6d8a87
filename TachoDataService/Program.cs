/*
 * Runs the service as a console process. It creates the one TachoDataService object, hosts it with
 * WCF, starts the terminals on that same object and blocks until SIGINT or SIGTERM arrives.
 * Leaving the using block stops the terminals before the host is aborted and the trace is closed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Mono.Unix;
using Mono.Unix.Native;
using Selriren.Zalvinia.TachoData.TachoTerminal;

namespace TachoDataService
{
    /// <summary>
    /// Starts the service and its terminals and runs until Ctrl+C (SIGINT) or SIGTERM.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var stopSignals = new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };

            Trace.WriteLine("TachoDataService starting");
            var service = new TachoDataService();
            Trace.WriteLine("Database available: " + service.DbAvailable);
            var host = new ServiceHost(service);
            host.Open();
            Trace.WriteLine("Service listening at " + string.Join(", ", host.Description.Endpoints.Select(e => e.Address)));
            using (new TerminalManager(service))
            {
                Console.WriteLine("TachoDataService started; Ctrl+C stops it.");
                UnixSignal.WaitAny(stopSignals);
                Trace.WriteLine("TachoDataService stopping");
            }
            // Abort closes the host at once, without waiting for calls that are still running.
            host.Abort();
            Trace.Close();
            Console.WriteLine("TachoDataService stopped.");
        }
    }
}
