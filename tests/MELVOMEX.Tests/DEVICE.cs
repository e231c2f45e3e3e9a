using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace MELVOMEX.Tests
{
    /// <summary>
    /// Starts the controller stand-in (stubs/PLC/plc_device.py) on a free loopback port and points
    /// MODBUS5_PARAM.CSV in the working folder at it.
    /// </summary>
    public class DEVICE : IDisposable
    {
        public static readonly string ROOT = FIND_ROOT();
        public readonly int PORT;
        readonly Process PROCESS;

        public DEVICE()
        {
            TcpListener FREE = new TcpListener(IPAddress.Loopback, 0);
            FREE.Start();
            PORT = ((IPEndPoint)FREE.LocalEndpoint).Port;
            FREE.Stop();
            PROCESS = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                Path.Combine(ROOT, "stubs", "PLC", "plc_device.py") + " " + PORT +
                " IR2=5 IR6=21 IR18=7 IR53=40 IR54=60 DI0=1 DI13=1 DI25=1 DI37=1"));
            File.WriteAllText("MODBUS5_PARAM.CSV", "NAME;VALUE\r\nIP_Address;127.0.0.1\r\nPORT;" + PORT + "\r\n");
            Assert.True(WAIT(() => { try { new TcpClient("127.0.0.1", PORT).Close(); return true; } catch { return false; } }), "controller stand-in did not start");
        }

        public void Dispose() { PROCESS.Kill(); PROCESS.WaitForExit(); }

        public static bool WAIT(Func<bool> CONDITION, int SECONDS = 20)
        {
            DateTime END = DateTime.Now.AddSeconds(SECONDS);
            while (DateTime.Now < END)
            {
                if (CONDITION()) { return true; }
                Thread.Sleep(50);
            }
            // One last check after the deadline, so a condition met during the final sleep still
            // passes.
            return CONDITION();
        }

        static string FIND_ROOT()
        {
            string DIR = AppContext.BaseDirectory;
            // Walks up from the build output to the folder that holds MELVOMEX.sln; if none does,
            // GetDirectoryName reaches null and Path.Combine throws.
            while (!File.Exists(Path.Combine(DIR, "MELVOMEX.sln"))) { DIR = Path.GetDirectoryName(DIR); }
            return DIR;
        }
    }

    /// <summary>
    /// xUnit makes one DEVICE for all classes in the DEVICE collection and disposes it after they
    /// have run.
    /// </summary>
    [CollectionDefinition("DEVICE")]
    public class DEVICE_COLLECTION : ICollectionFixture<DEVICE> { }
}
