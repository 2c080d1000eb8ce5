/*
 * Runs the WbService host end to end. One test checks the usage text, another starts the log
 * service and sends it two events over IPC before reading them back from the root, and a third
 * fills a text-log block through Program.OnDevice.
 */
using System;
using System.Collections;
using System.Threading;
using nWbLogging;
using nWebBoxIPC;
using Xunit;

namespace Tests.WbService
{
    public class ServiceHostTests
    {
        [Fact]
        public void WithoutArgumentPrintsUsageAndServiceNames()
        {
            string output = Program.Run(Program.NewRoot(), "WbService.exe", "");
            Assert.Contains("Usage: service [service-name]", output);
            // Adding 15 skips the 14 characters of "service-names:" plus the one after it. What
            // remains, split on newlines with blanks dropped, must be exactly ras then log, in
            // that order.
            Assert.Equal(new[] { "ras", "log" }, output.Substring(output.IndexOf("service-names:") + 15).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void LogServiceStoresEventsOfOtherProcessesInFlash()
        {
            string root = Program.NewRoot();
            var service = Program.Start(root, "WbService.exe", "log");
            try {
                // Gives the started service time to come up before the transceiver connects.
                Thread.Sleep(3000);
                Transceiver transceiver = new Transceiver(WebBoxService.WebBoxMain);
                LoggingIPC.Register(new MessageEncoder(transceiver));
                transceiver.Connect();
                LoggingIPC.Instance.Add(cEventLog.EvType.Info, cEventLog.AccessLevel.USER, "SYSTEM", "WebBox", "Test", EventCode.SYSTEM_Startup, "first event");
                LoggingIPC.Instance.Add(cEventLog.EvType.Warning, cEventLog.AccessLevel.INSTALLER, "SYSTEM", "WebBox", "Test", EventCode.SYSTEM_Shutdown, "second event", 7);
                // Waits so both events reach the service before the connection closes.
                Thread.Sleep(2000);
                transceiver.Disconnect();
            }
            finally {
                // Stopping in finally ends the service even if an IPC call throws, and the stored
                // events are read only after it has stopped.
                Program.Stop(service);
            }
            string xml = Program.PublicEvents(root);
            Assert.Contains("first event", xml);
            Assert.Contains("second event", xml);
            Assert.Contains("10002", xml);
            // Stored under the names the types and levels are declared with, not another name of the same value.
            Assert.Contains("<EventType>Warning</EventType>", xml);
            Assert.Contains("<AccessLevel>INSTALLER</AccessLevel>", xml);
        }

        [Fact]
        public void EventLogBlockFilledToTheLastByteKeepsItsLinesWhenOpenedAgain()
        {
            Assert.True((bool)Program.OnDevice(Program.NewRoot(), FillBlockAndOpenAgain));
        }

        static void FillBlockAndOpenAgain()
        {
            cTextLog log = new cTextLog(0);
            // The line is one character shorter than FreeMemSize reports.
            string line = new string('x', log.FreeMemSize - 1);
            log.Add(line);
            ArrayList lines = new ArrayList();
            // A fresh cTextLog on block 0 reads back what the first one stored. The outcome is
            // true only if exactly that one line comes back unchanged.
            new cTextLog(0).Export(ref lines);
            AppDomain.CurrentDomain.SetData("result", lines.Count == 1 && (string)lines[0] == line);
        }
    }
}
