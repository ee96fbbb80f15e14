using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EZSocketWrapper;
using IOLinkCore.Communications;
using CCLinkParam = Solriro.Drivers.EZSocket.CCLinkParam;
using EZSocketInfo = Solriro.Drivers.EZSocket.EZSocketInfo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A gateway peer on 127.0.0.1:1999 (where EtherGWPort sends) that answers each frame through Answer.
    /// </summary>
    public sealed class IOLinkGatewayPeer : IDisposable
    {
        private readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1999));

        /// <summary>
        /// Called on the receive thread for every request. By default it sends no reply, which the
        /// request sees as a timeout.
        /// </summary>
        public Func<byte, byte, byte[], IEnumerable<byte[]>> Answer = (command, port, body) => new byte[0][];

        public IOLinkGatewayPeer()
        {
            // Points the library's discovery broadcast at loopback so that Search reaches this
            // peer.
            EtherGWMaster.Receiver.BroadcastAddress = "127.0.0.1";
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public static byte[] Frame(byte command, byte port, params byte[] body)
        {
            // Frame layout: the total length as two bytes in host order, a 0x02 byte, the command,
            // the port, then the body. Example: a 3-byte body makes an 8-byte frame whose length
            // field is 8.
            var frame = new byte[5 + body.Length];
            BitConverter.GetBytes((ushort)frame.Length).CopyTo(frame, 0);
            frame[2] = 0x02;
            frame[3] = command;
            frame[4] = port;
            body.CopyTo(frame, 5);
            return frame;
        }

        /// <summary>Sends an unsolicited frame to the library's receive port 2000.</summary>
        public void SendToLibrary(byte[] frame)
        {
            udp.Send(frame, frame.Length, new IPEndPoint(IPAddress.Loopback, 2000));
        }

        private void Loop()
        {
            // Closing the socket in Dispose makes Receive throw, and the catches below end the
            // loop quietly.
            try
            {
                while (true)
                {
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    // Blocks until a request arrives; remote is where the replies are sent.
                    byte[] frame = udp.Receive(ref remote);
                    // The length field counts the whole frame, so the body is that length minus
                    // the five header bytes.
                    byte[] body = frame.Skip(5).Take(BitConverter.ToUInt16(frame, 0) - 5).ToArray();
                    foreach (var reply in Answer(frame[3], frame[4], body))
                    {
                        udp.Send(reply, reply.Length, remote);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        public void Dispose()
        {
            udp.Close();
        }
    }

    /// <summary>
    /// One peer serves the whole class, because port 1999 can only be bound once at a time.
    /// </summary>
    public class IOLinkCoreTests : IClassFixture<IOLinkGatewayPeer>
    {
        private readonly IOLinkGatewayPeer peer;

        public IOLinkCoreTests(IOLinkGatewayPeer peer)
        {
            this.peer = peer;
        }

        private static void WithMaster(Action<EtherGWMaster> job)
        {
            // Disconnect runs in finally, so a failed assertion inside the job still releases the
            // master.
            var master = new EtherGWMaster("127.0.0.1", 2);
            master.Connect();
            try
            {
                job(master);
            }
            finally
            {
                master.Disconnect();
            }
        }

        [Fact]
        public void Search_RunsDiscoveryConnectAndMasterInfo_ToIsSearchComplete()
        {
            var seen = new List<byte>();
            // Every command gets one reply frame on port 0, and only 0x96 gets a body. That body
            // has 263 bytes, with byte 1 = 0xAA and byte 262 = 0x07, which appear as the first MAC
            // byte and as the device id.
            peer.Answer = (command, port, body) =>
            {
                seen.Add(command);
                var discovery = new byte[263];
                discovery[1] = 0xAA;
                discovery[262] = 0x07;
                return new[] { IOLinkGatewayPeer.Frame(command, 0, command == 0x96 ? discovery : new byte[0]) };
            };

            EtherGWMaster.Search();

            EtherGWMasterSearchInfo info = null;
            // Polls up to 50 times at 50 ms, about 2.5 s, locking the shared result dictionary on
            // each read. The key is the address and the port joined as text.
            for (int i = 0; i < 50 && (info == null || !info.IsSearchComplete); i++)
            {
                Thread.Sleep(50);
                lock (EtherGWMaster.SearchMasterResult)
                {
                    EtherGWMaster.SearchMasterResult.TryGetValue("127.0.0.11999", out info);
                }
            }
            Assert.True(info != null && info.IsSearchComplete);
            // Discovery comes first, then the two follow-up commands in this order.
            Assert.Equal(new byte[] { 0x96, 0x99, 0x67 }, seen.ToArray());
            Assert.Equal(0xAA, info.MacAddress[0]);
            Assert.Equal(new byte[] { 0x00, 0x07 }, info.DeviceId);
        }

        [Fact]
        public void GetMode_ParsesModeAndBigEndianIds()
        {
            // The reply body carries big-endian ids: 0x01, 0x36 give vendor 310, and 0x12, 0x34,
            // 0x56 give device 0x123456.
            peer.Answer = (command, port, body) => new[]
            {
                IOLinkGatewayPeer.Frame(command, port, 0, 0xFC, 0x20, 2, 0xFF, 0x01, 0x36, 0x12, 0x34, 0x56)
            };
            WithMaster(master =>
            {
                PortMode mode = master.Ports[1].GetMode();
                Assert.Equal(OpeMode.IOLINK_OPERATE, mode.OpeMode);
                Assert.Equal(CommMode.COM3, mode.CommMode);
                Assert.Equal(SensorState.OPERATION, mode.SensorStatus);
                Assert.Equal(310, mode.VendorID);
                Assert.Equal(0x123456u, mode.DeviceID);
            });
        }

        [Fact]
        public void SetPortConfig_ThenGetPortConfig_ReturnsWrittenValues()
        {
            var stored = new byte[32];
            var setFrames = 0;
            // Stores each 0x0F body one byte into a 32-byte buffer and acknowledges it with status
            // 0. Any other command gets the buffer back, so the read returns what was written.
            peer.Answer = (command, port, body) =>
            {
                if (command == 0x0F)
                {
                    setFrames++;
                    Buffer.BlockCopy(body, 0, stored, 1, 31);
                    return new[] { IOLinkGatewayPeer.Frame(command, port, 0) };
                }
                return new[] { IOLinkGatewayPeer.Frame(command, port, stored) };
            };
            var config = new PortConfig
            {
                PortModeDetails = PortModeDetails.HS_SWITCH,
                TargetMode = OpeMode.IOLINK_OPERATE,
                CRID = CRID.V_1_0,
                DSConfig = DSConfig.ENABLED_BOTH,
                InspectionLevel = InspectionLevel.IDENTICAL,
                VendorID = 0x0136,
                DeviceID = 0x0A0B0C,
                SerialNumber = "SN-42",
                InputLength = 4,
                OutputLength = 2,
            };
            WithMaster(master =>
            {
                master.Ports[0].SetPortConfig(config);
                PortConfig read = master.Ports[0].GetPortConfig();

                // SetPortConfig sends its configuration as two 0x0F frames.
                Assert.Equal(2, setFrames);
                Assert.Equal(PortModeDetails.HS_SWITCH, read.PortModeDetails);
                Assert.Equal(OpeMode.IOLINK_OPERATE, read.TargetMode);
                Assert.Equal(CRID.V_1_0, read.CRID);
                Assert.Equal(DSConfig.ENABLED_BOTH, read.DSConfig);
                Assert.Equal(InspectionLevel.IDENTICAL, read.InspectionLevel);
                Assert.Equal(0x0136, read.VendorID);
                Assert.Equal(0x0A0B0Cu, read.DeviceID);
                Assert.Equal("SN-42", read.SerialNumber);
                Assert.Equal(4, read.InputLength);
                Assert.Equal(2, read.OutputLength);
            });
        }

        [Fact]
        public void Read_ReturnsIsduData_AndErrorReplyThrowsIOLinkException()
        {
            peer.Answer = (command, port, body) =>
            {
                // The body starts with a big-endian index followed by a subindex.
                int index = (body[0] << 8) | body[1];
                if (index == 0x12 && body[2] == 0)
                {
                    byte[] name = Encoding.ASCII.GetBytes("Sensor");
                    // A success reply uses command 0x09, with a length byte before the data.
                    return new[] { IOLinkGatewayPeer.Frame(0x09, port, new[] { (byte)name.Length }.Concat(name).ToArray()) };
                }
                // Any other index gets command 0x06, and its two body bytes become ErrorCode and
                // AdditionalCode.
                return new[] { IOLinkGatewayPeer.Frame(0x06, port, 0x80, 0x11) };
            };
            WithMaster(master =>
            {
                Assert.Equal("Sensor", Encoding.ASCII.GetString(master.Ports[0].Read(0x12, 0)));
                var ex = Assert.Throws<IOLinkException>(() => master.Ports[0].Read(0x40, 1));
                Assert.Equal(0x80, ex.ErrorCode);
                Assert.Equal(0x11, ex.AdditionalCode);
            });
        }

        [Fact]
        public void ReadPDInputs_ReturnsDataOnlyWhenValid()
        {
            byte valid = 0;
            // The lambda captures valid, so changing it between calls changes the trailing byte of
            // the next reply: 0 returns the data, 1 returns null.
            peer.Answer = (command, port, body) => new[] { IOLinkGatewayPeer.Frame(command, port, 0x12, 0x34, valid) };
            WithMaster(master =>
            {
                Assert.Equal(new byte[] { 0x12, 0x34 }, master.Ports[0].ReadPDInputs());
                valid = 1;
                Assert.Null(master.Ports[0].ReadPDInputs());
            });
        }

        [Fact]
        public void DeviceEvent_ReachesDeviceEventHandler()
        {
            WithMaster(master =>
            {
                DeviceEvent received = null;
                var done = new ManualResetEventSlim();
                master.DeviceEventHandler += e =>
                {
                    received = e;
                    done.Set();
                };
                // The receiver must be open before the peer sends, or the frame sent to port 2000
                // is not picked up.
                EtherGWMaster.Receiver.Open();

                // Command 0x04 on port 1 is an unsolicited event. Its body supplies the mode,
                // type, code and PD validity checked below.
                peer.SendToLibrary(IOLinkGatewayPeer.Frame(0x04, 1, 4, 0xC0, 0x30, 0, 0, 0xFF, 0x91));

                // Waits at most 3 s for the handler, which runs on the receive thread.
                Assert.True(done.Wait(3000));
                Assert.Equal(1, received.PortNum);
                Assert.Equal(EventMode.OCCURRENCE, received.Mode);
                Assert.Equal(EventType.ERROR, received.Type);
                Assert.Equal(0xFF91, received.EventCode);
                Assert.True(received.PDValid);
            });
        }

        [Fact]
        public void CCLGW_ConnectSetsIsConnected_AndPortConfigRoundTripsThroughDualPortMemory()
        {
            // No network peer is involved. The asserts show that Connect alone sets IsConnected
            // and that written port settings can be read back.
            var cpu = new CPUINFO { CpuName = "CC-Link test", ProductNum = "CCL-1", SeriesType = SeriesType.CCLink };
            var master = new CCLGWMaster(cpu, 2, new EZSocketInfo { StationNo = 3 }, new Dictionary<uint, CCLGWEventBitInfo>(), new CCLinkParam(), 1);
            master.Connect();
            Assert.True(master.IsConnected);

            master.Ports[1].SetPortConfig(new PortConfig
            {
                TargetMode = OpeMode.IOLINK_OPERATE,
                ValidationAndBackupType = ValidationAndBackupType.V11DeviceRestore,
                VendorID = 310,
                DeviceID = 0x010203,
                InputLength = 2,
                OutputLength = 1,
            });
            PortConfig read = master.Ports[1].GetPortConfig();

            Assert.Equal(OpeMode.IOLINK_OPERATE, read.TargetMode);
            Assert.Equal(ValidationAndBackupType.V11DeviceRestore, read.ValidationAndBackupType);
            Assert.Equal(310, read.VendorID);
            Assert.Equal(0x010203u, read.DeviceID);
            Assert.Equal(2, read.InputLength);
            Assert.Equal(1, read.OutputLength);
            // Port 0 was never written and reads as DEACTIVATED.
            Assert.Equal(OpeMode.DEACTIVATED, master.Ports[0].GetPortConfig().TargetMode);
        }

        [Fact]
        public void RequestWithoutReply_EndsInTimeout()
        {
            // No reply comes at all, so GetMode has to give up on its own.
            peer.Answer = (command, port, body) => new byte[0][];
            WithMaster(master =>
            {
                var watch = Stopwatch.StartNew();
                var ex = Assert.Throws<ApplicationException>(() => master.Ports[0].GetMode());
                Assert.Equal("Failed to GetMode. timeout", ex.Message);
                // The call takes between 5 and 10 s before it throws.
                Assert.InRange(watch.ElapsedMilliseconds, 5000, 10000);
            });
        }
    }
}
