using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Threading;
using nHardware;
using nWbLogging;
using nWbRas;
using nWebBoxIPC;
using Xunit;

namespace Tests.WbRas
{
    /// <summary>
    /// The GSM modem is the stand-in of stubs/Modem, the link test resolves localhost and the
    /// portal of the modem self-test is asked through a proxy on a closed loopback port.
    /// </summary>
    public class RasTests : IDisposable
    {
        public RasTests()
        {
            Environment.SetEnvironmentVariable("WEBBOX_MODEM", "nHardware.ModemPC, Modem");
            Environment.SetEnvironmentVariable("WEBBOX_DIALCHECK", "localhost");
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:9");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WEBBOX_MODEM", null);
            Environment.SetEnvironmentVariable("WEBBOX_DIALCHECK", null);
            Environment.SetEnvironmentVariable("http_proxy", null);
        }

        [Fact]
        public void RasServiceServesOtherProcesses()
        {
            string root = Program.NewRoot();
            Process log = Program.Start(root, "WbService.exe", "log");
            Process ras = Program.Start(root, "WbService.exe", "ras");
            try {
                Thread.Sleep(3000);
                Transceiver transceiver = new Transceiver(WebBoxService.WebBoxMain);
                RasIPC service = new RasIPC(new MessageEncoder(transceiver));
                transceiver.Connect();

                ListDictionary settings = new ListDictionary();
                settings["pin"] = "1234";
                settings["apn"] = "internet.example";
                settings["user"] = "wap";
                settings["password"] = "secret";
                service.Configure(settings);
                Assert.Equal(0u, service.Connect());

                settings["phoneNumber"] = "*99***1#";
                service.Configure(settings);
                uint handle = service.Connect();
                Assert.NotEqual(0u, handle);
                Assert.True(service.GetConnected());
                Assert.Equal(ModemState.Connecting, service.GetCurrentModemState());
                service.Disconnect(handle);
                Assert.Equal(ModemState.Idle, service.GetCurrentModemState());

                Assert.InRange(service.GetSignalStrength(), 10, 99);
                Assert.Equal("Stand-in GSM", service.GetOperatorName());
                service.StopSignalTest();

                // A signal test that is only polled for the modem state is released at its time-out.
                Assert.True(service.StartSignalTest());
                service.SetTimeOut(2);
                for (int i = 0; i < 20 && service.GetCurrentModemState() == ModemState.SignalTest; i++)
                    Thread.Sleep(300);
                Assert.NotEqual(ModemState.SignalTest, service.GetCurrentModemState());
                service.SetTimeOut(20);

                service.StartTest();
                for (int i = 0; i < 100 && service.GetCurrentTestStatus() == RasTest.Status.OK; i++)
                    Thread.Sleep(300);
                Assert.Equal(RasTest.Status.SyncPortalTimeFailed, service.GetCurrentTestStatus());
                Assert.Equal(RasTest.State.SyncPortalTime, service.GetCurrentTestState());
                transceiver.Disconnect();
            }
            finally {
                Program.Stop(ras);
                Program.Stop(log);
            }
            Assert.True((bool)Program.OnDevice(root, SendSms));
            Assert.Equal("+4917012345\tTest SMS\n", File.ReadAllText(Path.Combine(root, "sms.txt")));
            string events = Program.PublicEvents(root);
            Assert.Contains(((int)EventCode.RasNoPhoneNumber).ToString(), events);
            Assert.Contains(((int)EventCode.RasConnected).ToString(), events);
        }

        static void SendSms()
        {
            ListDictionary settings = new ListDictionary();
            settings["pin"] = "1234";
            RasManager.Configure(settings);
            AppDomain.CurrentDomain.SetData("result", RasSMS.SendSMS("+4917012345", "Test SMS"));
        }

        [Fact]
        public void TestProgramDialsAndHangsUpAfterEnter()
        {
            string root = Program.NewRoot();
            using (Process program = Program.Start(root, "nWbRas.exe", "")) {
                string line;
                do
                    line = program.StandardOutput.ReadLine();
                while (line != null && line != "INFO: RasManager: RasClient: " + EventCode.RasConnected);
                Assert.NotNull(line);
                program.StandardInput.WriteLine();
                program.StandardInput.Close();
                Assert.Contains("RasClient.HangUp: Hang up", program.StandardOutput.ReadToEnd());
                Assert.True(program.WaitForExit(10000));
            }
        }
    }
}
