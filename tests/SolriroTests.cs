/*
 * Tests the Conet manager and Solriro communication against a UDP device on loopback. StartPeer
 * points the manager's broadcast endpoint at a UdpPeer, and the peer's handler builds each reply
 * from the request bytes. The manager is the shared ConetManager.Instance, so the constructor
 * resets its product table and timeout and Dispose stops its communication and the peer. Other
 * tests build frames by hand and parse them without the network, checking how commands read fields
 * at fixed offsets.
 */
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    using AldaTia.Utilities.Helpers;
    using DordeLin;
    using RelaySocketClient;
    using Solriro.Drivers.Solriro;
    using Solriro.Models;
    using Solriro.Models.Managers;
    using Solriro.Types;
    using Xunit;

    /// <summary>
    /// A device on loopback: answers each UDP request with the reply its handler builds from it.
    /// </summary>
    internal sealed class UdpPeer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which EndPoint reads back.
        /// </summary>
        private readonly UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly Thread thread;
        /// <summary>
        /// Volatile so that the receive loop sees the change Dispose makes from another thread.
        /// </summary>
        private volatile bool running = true;

        public UdpPeer(Func<byte[], byte[]> handler)
        {
            // With a 100 ms timeout the loop wakes to check running even when nothing arrives.
            this.client.Client.ReceiveTimeout = 100;
            this.thread = new Thread(() =>
            {
                while (this.running)
                {
                    try
                    {
                        IPEndPoint from = null;
                        var reply = handler(this.client.Receive(ref from));
                        // A handler returning null sends nothing, which is how tests make the
                        // device stay silent.
                        if (reply != null)
                        {
                            this.client.Send(reply, reply.Length, from);
                        }
                    }
                    catch (Exception)
                    {
                        // receive timeout or closed socket: look at running again
                    }
                }
            }) { IsBackground = true };
            this.thread.Start();
        }

        public IPEndPoint EndPoint
        {
            get { return (IPEndPoint)this.client.Client.LocalEndPoint; }
        }

        public void Dispose()
        {
            // Clears running, then waits up to a second for the loop to leave after its current
            // receive. Closing the socket last ends any receive still blocked.
            this.running = false;
            this.thread.Join(1000);
            this.client.Close();
        }
    }

    public class SolriroTests : IDisposable
    {
        private static readonly byte[] Mac = { 0x00, 0xC0, 0x8F, 0x12, 0x34, 0x56 };
        /// <summary>
        /// The 12-byte device code the peer uses as its source in every Conet reply.
        /// </summary>
        private static readonly byte[] ConetCode = { 0x00, 0x64, 0x00, 0x00, 0, 0, 0, 0, 0, 0, 0, 0x07 };

        /// <summary>
        /// A singleton shared by every test, so its settings and communication must be reset around
        /// each one.
        /// </summary>
        private readonly ConetManager manager = ConetManager.Instance;
        /// <summary>
        /// Register id to the bytes a RegWrite stored, which a later RegRead returns.
        /// </summary>
        private readonly Dictionary<ushort, byte[]> registers = new Dictionary<ushort, byte[]>();
        /// <summary>
        /// Key bytes 1 to 16. The zero IV is not used for messages, since each one carries its own
        /// IV.
        /// </summary>
        private readonly AESParameters aes = new AESParameters { Key = Enumerable.Range(1, 16).Select(x => (byte)x).ToArray(), IV = new byte[16] };
        private UdpPeer peer;

        public SolriroTests()
        {
            this.manager.ProductInfo = new Dictionary<int, Product>();
            this.manager.ResponseTimeout = 400;
        }

        public void Dispose()
        {
            this.manager.StopConetComm();
            this.peer?.Dispose();
        }

        [Fact]
        public void UpdateDevices_WdAndConetSearch_FindsBothAndCountsMisses()
        {
            // The handler reads this flag at each request, so setting it false later silences the
            // peer.
            bool answer = true;
            // A WD search request has code 0x40 at byte 1, and a Conet search has 0x30 and then
            // 0x00.
            this.StartPeer(req => answer ? (IsWd(req, 0x40) ? WdSearchReply() : IsConet(req, 0x00) ? ConetSearchReply(req) : null) : null);

            var devs = this.manager.UpdateDevices(ConetManager.UpdateTypes.IPv4 | ConetManager.UpdateTypes.ConetEconet);

            // The WD device code is "006300000000" followed by the MAC in hex, giving
            // "00630000000000C08F123456".
            var wd = devs["006300000000" + BitConverter.ToString(Mac).Replace("-", "")];
            Assert.Equal("WD-1", wd.Name);
            Assert.Equal("192.168.0.10", wd.ConnectionInfo.IPv4[0].IpAddress);
            // The family byte 0x63 followed by 0x00 in the reply gives product id 0x6300.
            Assert.Equal(0x6300, wd.DeviceId.ProductId);
            Assert.Equal(ConetEnums.OperationTypes.Runnning, wd.Status.Operation);
            var conet = devs[new DeviceId(ConetCode).DeviceCodeString];
            Assert.Equal("Sensor-A", conet.Name);
            Assert.Equal("192.168.0.20", conet.ConnectionInfo.IPv4[0].IpAddress);
            // Port 5000 comes from bytes 0x13 0x88 right after the IP address in the Conet data.
            Assert.Equal(5000, conet.ConnectionInfo.IPv4[0].Port1.Number);

            // A silent round keeps both devices and counts one miss each.
            answer = false;
            devs = this.manager.UpdateDevices(ConetManager.UpdateTypes.IPv4 | ConetManager.UpdateTypes.ConetEconet);
            Assert.Equal(1u, devs[wd.DeviceId.DeviceCodeString].NotFoundCnt);
            Assert.Equal(1u, devs[conet.DeviceId.DeviceCodeString].NotFoundCnt);
        }

        [Fact]
        public void WdSearchReplyOfAnHlg2_WithTheShippedDatabase_GivesModelAndSerialNumber()
        {
            // Reads the product table from System/Cache under the test's base directory.
            var database = new Database(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "System", "Cache"));
            Assert.True(database.Open("Default.db"));
            this.manager.ProductInfo = database.GetProducts();
            database.Close();

            // Version 2 reply of family 0x63: after the UTF-8 name "HL" come port 2, revision, model 0x12 and the serial number.
            var reply = new List<byte> { 0x88, 0xC0, 0x00, 0x00, 192, 168, 0, 10, 255, 255, 255, 0, 192, 168, 0, 1 };
            reply.AddRange(Mac);
            reply.AddRange(new byte[] { 0x10, 0x00, 0x01, 0xF6, 0x01, 0x63, 0x01, 0x00, 0x00, 3, 0x02, (byte)'H', (byte)'L', 0x01, 0xF6, 0x00, 0x12 });
            reply.AddRange(Encoding.ASCII.GetBytes("12345678"));

            var command = new WdSearchCommand(reply.ToArray(), DateTime.Now);

            // Family 0x63 and model 0x12 combine into product id 0x6312.
            Assert.Equal(0x6312, command.DeviceId.ProductId);
            Assert.Equal("12345678", command.HardwareInfo.SerialNo);
        }

        [Fact]
        public void UpdateDevices_PlcSearch_FindsTheIOLinkMaster()
        {
            var devs = this.manager.UpdateDevices(ConetManager.UpdateTypes.IOLinkLG2);

            var master = devs.Values.Single(x => x.DeviceId.ProductId == 0x0C0F02);
            Assert.Equal(ConetEnums.ConnectionTypes.CCLinkIEField, master.ConnectionInfo.Type);
            Assert.Equal("0C0F020000000A1B2C3D4E5F", master.DeviceId.DeviceCodeString);
        }

        [Theory]
        [InlineData(ConetEnums.SecurityOptions.SimpleEncryption)]
        [InlineData(ConetEnums.SecurityOptions.OfficialEncryption)]
        public void RegisterWriteThenRead_NameRoundTrips(ConetEnums.SecurityOptions option)
        {
            // RegisterDevice answers RegWrite and RegRead in whichever security option each
            // request uses.
            this.StartPeer(this.RegisterDevice);
            var comm = new SolriroComm();
            Assert.True(comm.Start(this.manager.GetLocalMachine().ConnectionInfo.IPv4[0].IpAddress));
            try
            {
                var dst = new DeviceId(ConetCode);
                var src = this.manager.GetLocalMachine().DeviceId;
                var security = new SolriroSecurityArea.TSendParameters { SecurityOption = option };
                // Only official encryption takes the AES parameters, and simple encryption passes
                // none.
                var key = option == ConetEnums.SecurityOptions.OfficialEncryption ? this.aes : null;
                // UTF-8 so the Japanese name survives the write and the read.
                this.manager.CharacterCode = ConetEnums.CharacterCodes.UTF_8;

                comm.EnqueueSendCommand(new SolriroRegisterWriteCommand(dst, src,
                    new SolriroRegisterWriteCommand.TSendParameters { RegisterId = ConetEnums.RegisterId.Name, RegisterData = new SolriroRegisterDataObject { Name = "ユニットA" } },
                    security, key));
                var write = (SolriroRegisterWriteCommand)Receive(comm, ConetEnums.ConetCommandCode.RegWrite);
                // An encrypted reply is decrypted before RecvParameters are read. Only the key is
                // passed, since the reply carries its own IV.
                Assert.True(key == null || write.DecryptDataBytes(new AESParameters { Key = key.Key }));
                Assert.Equal(ConetEnums.RegisterResult.Success, write.RecvParameters.ResultStatus);

                comm.EnqueueSendCommand(new SolriroRegisterReadCommand(dst, src,
                    new SolriroRegisterReadCommand.TSendParameters { RegisterId = ConetEnums.RegisterId.Name }, security, key));
                var read = (SolriroRegisterReadCommand)Receive(comm, ConetEnums.ConetCommandCode.RegRead);
                Assert.True(key == null || read.DecryptDataBytes(new AESParameters { Key = key.Key }));
                Assert.Equal("ユニットA", read.RecvParameters.RegisterData.Name);
            }
            finally
            {
                comm.Stop();
            }
        }

        [Fact]
        public void SetMainIpv4_WdIpSetting_CompletesOrRefusesByPassword()
        {
            // The device accepts the password "pass" and refuses any other with error 0x02.
            this.StartPeer(req =>
            {
                if (!IsWd(req, 0x41))
                {
                    return null;
                }
                // The request holds the MAC at bytes 3-8, the user-name length at 9, then the user
                // name, the password length and the password.
                var mac = req.Skip(3).Take(6).ToArray();
                var userLength = req[9];
                var password = Encoding.ASCII.GetString(req, 11 + userLength, req[10 + userLength]);
                return new byte[] { 0x88, 0xC1, (byte)(mac.SequenceEqual(Mac) && password == "pass" ? 0x00 : 0x02) };
            });
            var eo = new EthernetOptions { IpAddress = "192.168.0.50", Subnet = "255.255.255.0", Gateway = "192.168.0.1", MacAddress = "00:C0:8F:12:34:56" };
            // A six-byte prefix with 0x63 followed by the MAC, the same MAC the peer checks.
            var id = new DeviceId(new byte[] { 0, 0x63, 0, 0, 0, 0 }.Concat(Mac).ToArray());

            Assert.Equal(ConetManager.ComProcResult.Comp, this.manager.SetMainIpv4(id, eo, "admin", "pass", null));
            // The device's error 0x02 is reported as UserError.
            Assert.Equal(ConetManager.ComProcResult.UserError, this.manager.SetMainIpv4(id, eo, "admin", "wrong", null));
        }

        [Fact]
        public void FileDownloadReply_WithAFileError_KeepsItsStatus()
        {
            // A 41-byte zero request gives a zero destination. The single data byte is the file
            // error code.
            var reply = ConetReply(new byte[41], 0x13, new byte[] { 0x00, 0x00 }, new byte[] { (byte)ConetEnums.ConetFileErrorCode.Access });

            Assert.True(ConetFileDownloadCommand.ValidResponse(reply));
            Assert.Equal(ConetEnums.ConetFileErrorCode.Access, new ConetFileDownloadCommand(reply, DateTime.Now).RecvParameters.ResultStatus);
        }

        [Fact]
        public void RelaySocketFrame_EncodesAndDecodesAcrossTwoReads()
        {
            var bytes = CRelaySocketCommand.GetInstance(ECommandType.USERDATA, 1234, "dev-01", new byte[] { 1, 2, 3 }).toByteArray();
            // Bytes 04-D2 are 1234 big-endian, followed by the ASCII of "dev-01" and then the user
            // data.
            Assert.Equal("10-00-0F-04-D2-07-64-65-76-2D-30-31-01-02-03", BitConverter.ToString(bytes));

            using (var analyzer = new CMessageAnalyzer())
            {
                // Six bytes are not a whole frame, so Analyze returns null and keeps them. The
                // next read completes the message.
                Assert.Null(analyzer.Analyze(new MemoryStream(bytes.Take(6).ToArray())));
                var msg = analyzer.Analyze(new MemoryStream(bytes.Skip(6).ToArray()));
                Assert.Equal("dev-01", msg.DeviceId);
                Assert.Equal(new byte[] { 1, 2, 3 }, msg.UserData);
            }
        }

        #region device side
        /// <summary>
        /// Sets the broadcast endpoint to the peer before restarting the manager's communication.
        /// </summary>
        private void StartPeer(Func<byte[], byte[]> handler)
        {
            this.peer = new UdpPeer(handler);
            this.manager.BroadcastEndPoint = this.peer.EndPoint;
            this.manager.RestartConetComm();
        }

        private static bool IsWd(byte[] req, byte code)
        {
            return req.Length >= 3 && req[0] == 0x88 && req[1] == code;
        }

        private static bool IsConet(byte[] req, byte code)
        {
            // Conet frames have 0x88 0x30 and the command code at byte 2. They are at least 41
            // bytes because the security option sits at byte 40.
            return req.Length >= 41 && req[0] == 0x88 && req[1] == 0x30 && req[2] == code;
        }

        private static byte[] WdSearchReply()
        {
            var name = Encoding.ASCII.GetBytes("WD-1");
            // 0x88 0xC0 head, then IP, subnet and gateway (4 bytes each), then the MAC.
            var reply = new List<byte> { 0x88, 0xC0, 0x00, 0x00, 192, 168, 0, 10, 255, 255, 255, 0, 192, 168, 0, 1 };
            reply.AddRange(Mac);
            // The bytes 0x63 0x00 become the product id 0x6300, and the name length comes just
            // before the name.
            reply.AddRange(new byte[] { 0x10, 0x00, 0x13, 0x88, 0x01, 0x63, 0x00, 0x00, 0x00, (byte)name.Length });
            reply.AddRange(name);
            reply.AddRange(new byte[] { 0x13, 0x89 });
            return reply.ToArray();
        }

        private static byte[] ConetSearchReply(byte[] req)
        {
            var name = Encoding.UTF8.GetBytes("Sensor-A");
            var data = new List<byte> { 0xFF, 0xFF, 0x00, 0x04, 192, 168, 0, 20, 0x13, 0x88, 0, 0, 0, 0x13, 0x89, 0, 0, 0 };
            data.AddRange(new byte[18 + 12 + 4]);
            // The character-code byte says the name that follows is UTF-8, and a zero byte ends
            // the data.
            data.AddRange(new byte[] { 0, 0, 0, 0x00, 0, 0, 0, 0, 0, (byte)ConetEnums.CharacterCodes.UTF_8, (byte)name.Length });
            data.AddRange(name);
            data.Add(0);
            return ConetReply(req, 0x01, new byte[] { 0x00, 0x00 }, data.ToArray());
        }

        /// <summary>Conet reply: header with the request's source as destination, then security area, then data.</summary>
        private static byte[] ConetReply(byte[] req, byte code, byte[] security, byte[] data, int size = -1)
        {
            // The size, big-endian at bytes 4-5, defaults to the data length. Encrypted replies
            // pass the plaintext length because AES output is padded.
            var reply = new List<byte> { 0x88, 0x30, code, 0x10, (byte)((size < 0 ? data.Length : size) >> 8), (byte)(size < 0 ? data.Length : size) };
            // The request's source (bytes 18-29) becomes the destination and ConetCode the source.
            // Ten zero bytes fill the header to byte 40, where the security area starts.
            reply.AddRange(req.Skip(18).Take(12));
            reply.AddRange(ConetCode);
            reply.AddRange(new byte[10]);
            reply.AddRange(security);
            reply.AddRange(data);
            return reply.ToArray();
        }

        /// <summary>Register device: decrypts RegWrite/RegRead, keeps written registers and answers in the request's security option.</summary>
        private byte[] RegisterDevice(byte[] req)
        {
            if (!IsConet(req, 0x06) && !IsConet(req, 0x08))
            {
                return null;
            }
            var option = (ConetEnums.SecurityOptions)req[40];
            // Big-endian plaintext length, used to cut the padding off the decrypted body.
            var size = (req[4] << 8) | req[5];
            byte[] body;
            if (option.HasFlag(ConetEnums.SecurityOptions.OfficialEncryption))
            {
                // The IV is the 16 bytes from 41. A field the length of an MD5 hash follows it,
                // and the ciphertext comes after that.
                var iv = req.Skip(41).Take(16).ToArray();
                var mac = HashAlgorithmHelper.ComputeHashToBytes(new byte[0], HashAlgorithmHelper.HashAlgorithmTypes.MD5).Length;
                body = AesEncryptHelper.DecryptToBytes(new AESParameters { Key = this.aes.Key, IV = iv }, req.Skip(41 + 16 + mac).ToArray(), size);
            }
            else
            {
                var enc = req.Skip(41).ToArray();
                // Each byte is XORed with 0x5A at index 0, and otherwise with the previous
                // encrypted byte XOR i*7. At i = 1 the key is enc[0] ^ 7.
                body = enc.Select((b, i) => (byte)(b ^ (i == 0 ? 0x5A : enc[i - 1] ^ (byte)(i * 7)))).ToArray();
            }

            // The first two body bytes hold the register id, big-endian.
            var regId = (ushort)((body[0] << 8) | body[1]);
            byte[] data;
            // Code 0x08 is a write: the rest of the body is stored, and the reply echoes the id
            // with result byte 0x00, which the client reads as Success.
            if (req[2] == 0x08)
            {
                this.registers[regId] = body.Skip(2).ToArray();
                data = new byte[] { body[0], body[1], 0x00 };
            }
            else
            {
                // Reading a register never written throws here. The peer loop swallows the
                // exception and sends no reply.
                data = new byte[] { body[0], body[1], 0x00 }.Concat(this.registers[regId]).ToArray();
            }

            if (option.HasFlag(ConetEnums.SecurityOptions.OfficialEncryption))
            {
                // A fixed IV 100 to 115 and an MD5 of the plaintext, padded to 32 bytes, follow
                // the option byte in the security area.
                var iv = Enumerable.Range(100, 16).Select(x => (byte)x).ToArray();
                var mac = HashAlgorithmHelper.ComputeHashToBytes(data, HashAlgorithmHelper.HashAlgorithmTypes.MD5);
                var security = new byte[] { (byte)option, 0x00 }.Concat(iv).Concat(mac).Concat(new byte[32 - mac.Length]).ToArray();
                // The reply code is the request code plus one.
                return ConetReply(req, (byte)(req[2] + 1), security, AesEncryptHelper.EncryptToBytes(new AESParameters { Key = this.aes.Key, IV = iv }, data), data.Length);
            }
            var encrypted = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Uses the same chain as the request decoding, so the client's simple decryption
                // recovers the data.
                encrypted[i] = (byte)(data[i] ^ (i == 0 ? 0x5A : encrypted[i - 1] ^ (byte)(i * 7)));
            }
            return ConetReply(req, (byte)(req[2] + 1), new byte[] { (byte)option, 0x00 }, encrypted);
        }

        private static BroadcastCommand Receive(SolriroComm comm, ConetEnums.ConetCommandCode code)
        {
            // Polls up to 200 times at 10 ms each, about two seconds, for a reply with this code.
            for (int i = 0; i < 200 && comm.GetRecvQueueCount(code) == 0; i++)
            {
                Thread.Sleep(10);
            }
            return comm.DeqeueRecvQueue(code);
        }
        #endregion
    }
}
