/*
 * Starts named IPC services from the command line: with no arguments it prints usage and the
 * selectable names, otherwise each argument "ras" or "log" starts that service in turn.
 */
using System;
using nWbRas;
using nWbLogging;

namespace WbService {
   class StartService {
      private enum Services {
         /// <summary>
         /// first and last only bound the usage loop, which lists ras and log.
         /// </summary>
         first, ras, log, last
      };

      private static bool running = true;

      static void StartRasServer()
      {
         RasIPC.StartService();
         // Checks running once a minute and stops the service after it clears; later arguments
         // wait until then.
         while (running) {
            System.Threading.Thread.Sleep(60000);
         }
         RasIPC.StopService();
      }

      static void StartLogServer()
      {
         LoggingIPC.StartService();
         while (running) {
            System.Threading.Thread.Sleep(60000);
         }
         LoggingIPC.StopService();
      }

      static void Main(string[] args)
      {
         if (args.Length == 0) {
            Console.WriteLine("Usage: service [service-name]\n");
            Console.WriteLine("Available service-names:");
            for (Services service = Services.ras ;
                 service < Services.last ;
                 service++) {
               Console.WriteLine(service.ToString());
            }
            return;
         }
         foreach (string arg in args) {
            if (arg == Services.log.ToString()) {
               StartLogServer();
            }
            if (arg == Services.ras.ToString()) {
               StartRasServer();
            }
         }
      }
   }
}
