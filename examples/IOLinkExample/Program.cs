/*
 * Runs a console walk-through on the first port of one discovered gateway. It polls the shared
 * search results until a master finishes its discovery chain, then connects. Next it reads and
 * rewrites the port config, reads and writes ISDU entries, and reads and writes process data, then
 * disconnects. The exit code is 0 when the run reaches the end and 1 when no gateway turns up
 * within the polling window.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using IOLinkCore.Communications;

namespace IOLinkExample
{
    /// <summary>
    /// Discovers an IO-Link Ethernet gateway and runs the port calls (mode, config, ISDU read/write, process data) on its first port.
    /// Argument: the broadcast address for the discovery (default 127.0.0.1, where the stand-in listens).
    /// </summary>
    internal class Program
    {
        private static int Main(string[] args)
        {
            // With no argument, discovery goes to the loopback address.
            EtherGWMaster.Receiver.BroadcastAddress = args.Length > 0 ? args[0] : "127.0.0.1";

            // Discovery chain: DEVICEDISCOVERY -> CONNECT -> GETMASTERINFO.
            EtherGWMaster.Search();
            EtherGWMasterSearchInfo found = null;
            // Polls up to 30 times at 100 ms, about 3 seconds in all, and stops at the first entry
            // whose search is complete.
            for (int i = 0; i < 30 && found == null; i++)
            {
                Thread.Sleep(100);
                // Reads the shared result map under its own lock.
                lock (EtherGWMaster.SearchMasterResult)
                {
                    found = EtherGWMaster.SearchMasterResult.Values.FirstOrDefault(m => m.IsSearchComplete);
                }
            }
            if (found == null)
            {
                Console.WriteLine("No gateway found");
                return 1;
            }
            Console.WriteLine("Found gateway {0}, MAC {1}", found.IP, BitConverter.ToString(found.MacAddress));

            var master = new EtherGWMaster(found.IP.Address.ToString(), 4);
            master.DeviceEventHandler += e => Console.WriteLine("Device event: port {0}, code 0x{1:X4}, {2} {3}", e.PortNum, e.EventCode, e.Mode, e.Type);
            master.Connect();
            IGWPort port = master.Ports[0];

            PortMode mode = port.GetMode();
            Console.WriteLine("Mode: {0}, vendor {1}, device 0x{2:X6}, {3}", mode.OpeMode, mode.VendorID, mode.DeviceID, mode.SensorStatus);

            PortConfig config = port.GetPortConfig();
            Console.WriteLine("Config: {0}, serial {1}, in {2} / out {3}", config.TargetMode, config.SerialNumber, config.InputLength, config.OutputLength);
            // Changes only the input length, then reads the config back to show whether the write
            // took.
            config.InputLength = 4;
            port.SetPortConfig(config);
            Console.WriteLine("Config after write: in {0}", port.GetPortConfig().InputLength);

            Console.WriteLine("ISDU 0x12: {0}", Encoding.ASCII.GetString(port.Read(0x12, 0)));
            port.Write(0x18, 0, Encoding.ASCII.GetBytes("example tag"));
            Console.WriteLine("ISDU 0x18: {0}", Encoding.ASCII.GetString(port.Read(0x18, 0)));
            // A failed ISDU read surfaces as IOLinkException; its two codes print as one hex
            // value, e.g. 0x80 and 0x11 give 0x8011.
            try
            {
                port.Read(0x40, 0);
            }
            catch (IOLinkException ex)
            {
                Console.WriteLine("ISDU 0x40: error 0x{0:X2}{1:X2}", ex.ErrorCode, ex.AdditionalCode);
            }

            byte[] pdIn = port.ReadPDInputs();
            // A null array from a process-data read is printed as not valid.
            Console.WriteLine("PD in: {0}", pdIn == null ? "not valid" : BitConverter.ToString(pdIn));
            port.WritePDOutputs(new byte[] { 0x01 });
            byte[] pdOut = port.ReadPDOutputs();
            Console.WriteLine("PD out: {0}", pdOut == null ? "not valid" : BitConverter.ToString(pdOut));

            master.Disconnect();
            return 0;
        }
    }
}
