/*
 * Exercises HLGModbusTcpComm against an in-process Modbus TCP server on loopback. ModbusDevice
 * keeps holding registers in a dictionary and builds each reply from the request bytes.
 * ModbusTcpPeer accepts one connection at a time on a background thread and frames each reply with
 * the request's transaction id; it can split a reply across two TCP segments or reset the
 * connection. Tests map the registers their commands use, send the commands through the client,
 * then check the decoded properties or the registers the client wrote. A command that reaches an
 * unmapped register gets exception 02, so a missing map entry makes Send fail.
 */
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    using BelriNor.Drivers.HLG;
    using BelriNor.Drivers.HLG.Command;
    using Solriro.Models;
    using Xunit;

    /// <summary>
    /// A Modbus device: holding registers in a map, function codes 03, 06 and 10 answered from the request PDU.
    /// A register outside the map gets exception 02; a malformed write gets exception 03.
    /// </summary>
    public class ModbusDevice
    {
        /// <summary>
        /// Keyed by register address. Only keys present here are readable or writable, so this map
        /// is the device's whole address space.
        /// </summary>
        public readonly Dictionary<int, ushort> Registers = new Dictionary<int, ushort>();

        /// <summary>Sets 32-bit values as the devices hold them: low word in the lower register.</summary>
        public void SetInt32(int address, params int[] values)
        {
            // Each value takes two consecutive registers, so values[i] lands at address + 2i.
            // Example: -2500 is 0xFFFFF63C, which gives 0xF63C at the lower address and 0xFFFF
            // above it.
            for (int i = 0; i < values.Length; i++)
            {
                this.Registers[address + 2 * i] = (ushort)values[i];
                this.Registers[address + 2 * i + 1] = (ushort)(values[i] >> 16);
            }
        }

        /// <summary>
        /// The array is the frame after the six-byte TCP header: unit id, function code, then a
        /// big-endian address and a second 16-bit field. That field is a register count for 03 and
        /// 10, but the value itself for 06.
        /// </summary>
        public byte[] Answer(byte[] pdu)
        {
            int fc = pdu[1], address = pdu[2] << 8 | pdu[3], n = pdu[4] << 8 | pdu[5];
            // The address check runs before the function code is looked at, so one missing
            // register in the span gives exception 02 even for a function code the switch does not
            // handle. For 06 only one register is checked, because n is the value there.
            if (!Enumerable.Range(address, fc == 6 ? 1 : n).All(this.Registers.ContainsKey))
            {
                // Exception reply: unit id, function code with the high bit set, then the
                // exception code.
                return new byte[] { pdu[0], (byte)(fc | 0x80), 2 };
            }
            switch (fc)
            {
                case 3:
                    // Read reply: the byte count 2n, then each register high byte first, in
                    // address order. Example: reading 3 registers from 100 returns 6 data bytes.
                    return new byte[] { pdu[0], 3, (byte)(n * 2) }
                        .Concat(Enumerable.Range(address, n).SelectMany(a => new[] { (byte)(this.Registers[a] >> 8), (byte)this.Registers[a] })).ToArray();
                case 6:
                    // Write single register: the reply is the request echoed unchanged.
                    this.Registers[address] = (ushort)n;
                    return pdu;
                case 0x10:
                    // The byte count at offset 6 must equal 2n, and the frame must hold exactly
                    // that many data bytes. Otherwise the reply is exception 03 under function
                    // code 0x90 (0x10 | 0x80), and nothing is written.
                    if (pdu[6] != n * 2 || pdu.Length != 7 + n * 2)
                    {
                        return new byte[] { pdu[0], 0x90, 3 };
                    }
                    for (int i = 0; i < n; i++)
                    {
                        // Data starts at offset 7, with two big-endian bytes per register.
                        this.Registers[address + i] = (ushort)(pdu[7 + 2 * i] << 8 | pdu[8 + 2 * i]);
                    }
                    // The reply echoes the unit id, function code, start address and quantity.
                    return pdu.Take(6).ToArray();
            }
            // A function code other than 03, 06 or 10 whose registers are all mapped gets
            // exception 01.
            return new byte[] { pdu[0], (byte)(fc | 0x80), 1 };
        }
    }

    /// <summary>
    /// An HL-G2 on loopback: the Modbus device behind a Modbus TCP server.
    /// </summary>
    public sealed class ModbusTcpPeer : ModbusDevice, IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port. Connection reads it back from LocalEndpoint, so
        /// test instances never compete for a fixed port.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Shared by two threads: the accept thread replaces it on each connection, and the test
        /// thread uses it in Drop.
        /// </summary>
        private TcpClient client;

        /// <summary>Sends each reply in two TCP segments: the header and one byte, then the rest.</summary>
        public bool SplitReplies;

        /// <summary>
        /// The listener starts before the thread, so a client created right after the constructor
        /// can connect at once. IsBackground keeps the thread from holding the test process open.
        /// </summary>
        public ModbusTcpPeer()
        {
            this.listener.Start();
            new Thread(this.Loop) { IsBackground = true }.Start();
        }

        /// <summary>The connection a controller built from discovery carries: 127.0.0.1 and Port2 = the peer's port.</summary>
        public ConnectionInfo Connection
        {
            get
            {
                var info = new ConnectionInfo();
                info.IPv4[0].IpAddress = "127.0.0.1";
                // Only the first IPv4 entry is filled, and Port2 carries the listener's chosen
                // port.
                info.IPv4[0].Port2.Number = (ushort)((IPEndPoint)this.listener.LocalEndpoint).Port;
                return info;
            }
        }

        /// <summary>Drops the open connection, as a device that is switched off.</summary>
        public void Drop()
        {
            // A linger time of zero makes Close reset the connection instead of shutting it down
            // gracefully. The client's next operation then fails instead of seeing a normal end of
            // stream.
            this.client.Client.LingerState = new LingerOption(true, 0);
            this.client.Close();
        }

        /// <summary>
        /// Serves one connection at a time: accept, answer requests until the stream ends or
        /// throws, close, then accept again. Dispose stops the listener, which makes
        /// AcceptTcpClient throw and ends the thread.
        /// </summary>
        private void Loop()
        {
            while (true)
            {
                try
                {
                    this.client = this.listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    var stream = this.client.GetStream();
                    // The header holds the transaction id, the protocol id, and the length of what
                    // follows; that length includes the unit id.
                    var header = new byte[6];
                    while (ReadFull(stream, header))
                    {
                        // Header bytes 4 and 5 size the rest of the frame, so pdu[0] is the unit
                        // id that Answer expects.
                        var pdu = new byte[header[4] << 8 | header[5]];
                        ReadFull(stream, pdu);
                        var reply = this.Answer(pdu);
                        // The reply header copies the transaction id, sets protocol id 0 and gives
                        // the reply's length, which lets the client match each reply to its
                        // request.
                        var frame = new byte[] { header[0], header[1], 0, 0, (byte)(reply.Length >> 8), (byte)reply.Length }.Concat(reply).ToArray();
                        // With SplitReplies, the first write is the six header bytes plus the unit
                        // id. The pause before the rest makes the client receive the frame in two
                        // reads.
                        int first = this.SplitReplies ? 7 : frame.Length;
                        stream.Write(frame, 0, first);
                        if (first < frame.Length)
                        {
                            Thread.Sleep(100);
                            stream.Write(frame, first, frame.Length - first);
                        }
                    }
                }
                catch (Exception)
                {
                    // connection dropped: wait for the next one
                }
                finally
                {
                    // Runs after a normal end, an error or a Drop, so the loop always returns to
                    // accept with the old client closed.
                    this.client.Close();
                }
            }
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so this loops until the buffer is full.
        /// It returns false when Read returns 0, which means the other side closed the connection.
        /// </summary>
        private static bool ReadFull(Stream stream, byte[] buffer)
        {
            for (int count = 0, n; count < buffer.Length; count += n)
            {
                if ((n = stream.Read(buffer, count, buffer.Length - count)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        public void Dispose()
        {
            this.listener.Stop();
        }
    }

    public class BelriNorHLGTests : IDisposable
    {
        /// <summary>
        /// xUnit constructs the class once per test, so every test gets a fresh peer and a fresh
        /// client.
        /// </summary>
        private readonly ModbusTcpPeer peer = new ModbusTcpPeer();
        private readonly HLGModbusTcpComm comm;

        public BelriNorHLGTests()
        {
            // The client is built from the same kind of ConnectionInfo that discovery gives,
            // pointing at the loopback peer.
            this.comm = new HLGModbusTcpComm(this.peer.Connection);
        }

        public void Dispose()
        {
            this.comm.Dispose();
            this.peer.Dispose();
        }

        /// <summary>
        /// If SendCommand returns false, the failure message names the command type and its result.
        /// The second assert also requires OkResponse.
        /// </summary>
        private void Send(CommandBase command)
        {
            Assert.True(this.comm.SendCommand(command), command.GetType().Name + ": " + command.Result);
            Assert.Equal(CommandBase.CommandResultTypes.OkResponse, command.Result);
        }

        [Fact]
        public void SettingsRead_DecodesThresholdsAndSingleRegisters()
        {
            // Registers 100 to 105 hold the high value, low value and hysteresis, each with its
            // low word first. Registers 113 and 57 are single registers.
            this.peer.SetInt32(100, 123456, -2500, 70);
            this.peer.Registers[113] = (ushort)AverageTimeTypes.Average5;
            this.peer.Registers[57] = 3;

            var threshold = new ComThreshold();
            var average = new ComAverageTimes();
            var bank = new ComBankNumber();
            this.Send(threshold);
            this.Send(average);
            this.Send(bank);

            Assert.Equal(new[] { 123456, -2500, 70 }, new[] { threshold.HighValue, threshold.LowValue, threshold.Hysteresis });
            Assert.Equal(AverageTimeTypes.Average5, average.ResponseSpeed);
            Assert.Equal(BankNumbers.Bank3, bank.BankNumber);

            // Repeats the read with every reply split across two segments, to check that the
            // client waits for the whole frame.
            this.peer.SplitReplies = true;
            this.Send(threshold);
            Assert.Equal(-2500, threshold.LowValue);
        }

        [Fact]
        public void SettingsWriteAndBankSwitch_StoreRegistersAsTheDeviceHoldsThem()
        {
            // Every register a command writes must already be in the map, or the peer refuses the
            // write with exception 02.
            this.peer.SetInt32(100, 0, 0, 0);
            this.peer.Registers[57] = 1;
            this.peer.Registers[53] = 0;

            this.Send(new ComThreshold(-123456, 2000, 15));
            this.Send(new ComBankNumber(BankNumbers.Bank4));
            this.Send(new ComSave());

            // -123456 is 0xFFFE1DC0, so the low word 0x1DC0 comes first and 0xFFFE sits above it,
            // the same layout SetInt32 uses.
            Assert.Equal(new ushort[] { 0x1DC0, 0xFFFE, 2000, 0, 15, 0 }, Enumerable.Range(100, 6).Select(a => this.peer.Registers[a]));
            Assert.Equal(4, this.peer.Registers[57]);
            Assert.Equal(1, this.peer.Registers[53]);
        }

        [Fact]
        public void ZeroSet_WritesOnThenReadsStateAndOffset()
        {
            // Register 51 receives the switch written by ComZeroSet(true). Registers 1778 and 1779
            // hold the 32-bit offset that is read back.
            this.peer.Registers[51] = 0;
            this.peer.SetInt32(1778, -4321);

            this.Send(new ComZeroSet(true));
            var state = new ComZeroSet();
            var value = new ComZeroSetValue();
            this.Send(state);
            this.Send(value);

            Assert.Equal(1, this.peer.Registers[51]);
            Assert.True(state.IsZeroSetOn);
            Assert.Equal(-4321, value.ZeroSetValue);
        }

        [Fact]
        public void TwoPointTuning_StartsEachPointAndReadsTheStatus()
        {
            // 145 and 147 are mapped so that both start commands can write 1 there. 143 holds the
            // status to be read.
            this.peer.Registers[145] = 0;
            this.peer.Registers[147] = 0;
            this.peer.Registers[143] = (ushort)TwoTuningStatus.SecondTuneSucceed;

            this.Send(new ComTwoTuningFirst());
            this.Send(new ComTwoTuningSecond());
            var status = new ComTwoTuningStatus();
            this.Send(status);

            Assert.Equal(new ushort[] { 1, 1 }, new[] { this.peer.Registers[145], this.peer.Registers[147] });
            Assert.Equal(TwoTuningStatus.SecondTuneSucceed, status.Status);
        }

        [Fact]
        public void Buffering_StartsPollsAndReadsSamplesAndInfo()
        {
            // The three write targets start at 0. 12000 holds the status, 13000 to 13005 hold
            // three 32-bit samples, and 14000 to 14002 hold the info values 10, 11 and 12.
            this.peer.Registers[11500] = 0;
            this.peer.Registers[12500] = 0;
            this.peer.Registers[13500] = 0;
            this.peer.Registers[12000] = (ushort)HLGBufferingStatus.Success;
            this.peer.SetInt32(13000, 5, -70000, 1 << 20);
            foreach (var info in new[] { 14000, 14001, 14002 })
            {
                this.peer.Registers[info] = (ushort)(info - 13990);
            }

            // Writes the sample count 3 to register 11500, which is checked below.
            this.Send(new ComStartBuffering(3));
            var state = new ComBuffState();
            this.Send(state);
            this.Send(new ComSetBuffMeasuredValue(0));
            var samples = new ComBuffMeasuredValue(3);
            this.Send(samples);
            this.Send(new ComSetBuffInfo(0));
            var infos = new ComBuffInfo(3);
            this.Send(infos);

            Assert.Equal(3, this.peer.Registers[11500]);
            Assert.Equal(HLGBufferingStatus.Success, state.Status);
            Assert.Equal(new[] { 5, -70000, 1 << 20 }, samples.MeasuredValue);
            Assert.Equal(new byte[] { 10, 11, 12 }, infos.BuffInfo);
        }

        [Fact]
        public void SlmpSettings_WriteThenReadBack_AndRemoteRun()
        {
            foreach (var address in new[] { 1601, 1602, 1607, 1608, 1609, 1610, 1615, 1616 })
            {
                this.peer.Registers[address] = 0;
            }

            // The address is stored one octet per register, last octet first: 40, 3, 168, 192 at
            // 1607 to 1610. Network 1 and node 2 share register 1615 as 0x0102, and port 5000 goes
            // to 1616. The run request writes 1 to 1601.
            this.Send(new ComSLMPDstIpAddress("192.168.3.40"));
            this.Send(new ComSLMPServerNetworkSetting(1, 2, 5000));
            this.Send(new ComSLMPDemandRunRequest(SLMPDemandRunRequestStatus.RequestingRUN));
            Assert.Equal(new ushort[] { 40, 3, 168, 192, 0x0102, 5000 }, new[] { 1607, 1608, 1609, 1610, 1615, 1616 }.Select(a => this.peer.Registers[a]));
            Assert.Equal(1, this.peer.Registers[1601]);

            // Sets the status register directly, as the device would report it, before everything
            // is read back.
            this.peer.Registers[1602] = (ushort)SLMPDemandRunStatus.InAction;
            var ip = new ComSLMPDstIpAddress();
            var network = new ComSLMPServerNetworkSetting();
            var run = new ComSLMPDemandRunStatus();
            this.Send(ip);
            this.Send(network);
            this.Send(run);
            Assert.Equal("192.168.3.40", ip.IpAddress);
            Assert.Equal(new[] { 1, 2, 5000 }, new int[] { network.NetworkNo, network.NodeNo, network.PortNo });
            Assert.Equal(SLMPDemandRunStatus.InAction, run.Status);
        }

        [Fact]
        public void ExceptionReply_GivesItsResultAndFalse()
        {
            // No register is mapped, so the read gets exception 02. The client reports this as
            // DataAddressError and returns false.
            var threshold = new ComThreshold();

            Assert.False(this.comm.SendCommand(threshold));
            Assert.Equal(CommandBase.CommandResultTypes.DataAddressError, threshold.Result);
        }

        [Fact]
        public void LostConnection_FailsThenReconnectsInTheBackground()
        {
            this.peer.Registers[57] = 2;
            this.Send(new ComBankNumber());

            // Drop resets the connection. The short sleep lets the reset reach the client before
            // the next send.
            this.peer.Drop();
            Thread.Sleep(100);
            var lost = new ComBankNumber();
            Assert.False(this.comm.SendCommand(lost));
            Assert.Equal(CommandBase.CommandResultTypes.Exception, lost.Result);
            // A send right after the failure also fails; recovery shows up only later.
            Assert.False(this.comm.SendCommand(new ComBankNumber()));

            var bank = new ComBankNumber();
            // Retries up to 50 times at 100 ms, about 5 s, until the reconnect to the peer's next
            // accept succeeds. Register 57 still holds 2 at that point.
            for (int i = 0; i < 50 && !this.comm.SendCommand(bank); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(BankNumbers.Bank2, bank.BankNumber);
        }
    }
}
