/*
 * Tests HG controller and PX sensor commands against in-memory devices. Each test seeds a device's
 * word or code map, hands the bytes a command builds (GetData, or the Modbus header plus data
 * section) to the device's Answer, and passes the reply back through SetData or SetDataSection.
 * Writes run before reads, so the asserts can check both the words the device stored and the
 * values the read commands decode. xUnit builds a new class instance for each test, so each test
 * starts with its own empty HG word map.
 */
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;

    using AldaTia.Utilities.Helpers;
    using BelriNor.Drivers.HGT.Command;
    using BelriNor.Drivers.PX.Commnad;
    using CommandBase = BelriNor.Drivers.HGT.Command.CommandBase;
    using BelriNor.Model;
    using Xunit;

    /// <summary>
    /// An HG controller on its ASCII link: takes the frame a command sends ("%01#RDD0114601146" + data + BCC + CR)
    /// and answers from its word map as HgSerialPort hands the reply back ("%01$RD" + "LLHH" per word + BCC + CR).
    /// </summary>
    public class HgAsciiDevice
    {
        /// <summary>
        /// Word address to 16-bit value. A request that touches any address missing from this map
        /// gets the error reply, so a test must seed every word its commands read or write.
        /// </summary>
        public readonly Dictionary<int, ushort> Words = new Dictionary<int, ushort>();

        /// <summary>
        /// Checks the BCC, parses the start and end addresses at fixed positions, then reads or
        /// writes. Example: "%01#RDD0114601146" gives first = 1146 and count = 1146 - 1146 + 1 = 1.
        /// </summary>
        public byte[] Answer(byte[] request)
        {
            string text = Encoding.ASCII.GetString(request);
            // The last three characters are two hex BCC digits and CR, and the BCC covers
            // everything before them.
            Assert.EndsWith(Bcc(text.Substring(0, text.Length - 3)) + "\r", text);
            // The first three characters, such as "%01" or "<01", are echoed at the start of the
            // reply.
            string head = text.Substring(0, 3);
            int first = int.Parse(text.Substring(7, 5)), count = int.Parse(text.Substring(12, 5)) - first + 1;
            // Only the D area is served. Any other area or any unseeded word gets "!61", and
            // Exchange then fails because the reply's fourth character is not '$'.
            if (text[6] != 'D' || !Enumerable.Range(first, count).All(this.Words.ContainsKey))
            {
                return Frame(head + "!61");
            }
            if (text.Substring(4, 2) == "RD")
            {
                Assert.Equal(20, text.Length);
                // Each word is sent low byte first, so 0x1234 goes out as "3412".
                return Frame(head + "$RD" + string.Concat(Enumerable.Range(first, count).Select(w => ((byte)this.Words[w]).ToString("X2") + (this.Words[w] >> 8).ToString("X2"))));
            }
            // A write carries 4 characters per word between the 17-character head and the BCC and
            // CR, so one word gives 24 characters.
            Assert.Equal(20 + 4 * count, text.Length);
            for (int i = 0; i < count; i++)
            {
                // The request uses the same low-byte-first order, so characters 19-20 are put
                // before 17-18. For example, "7856" stores 0x5678.
                this.Words[first + i] = Convert.ToUInt16(text.Substring(19 + 4 * i, 2) + text.Substring(17 + 4 * i, 2), 16);
            }
            return Frame(head + "$WD");
        }

        public static byte[] Frame(string body)
        {
            return Encoding.ASCII.GetBytes(body + Bcc(body) + "\r");
        }

        private static string Bcc(string text)
        {
            // XOR of all character codes, written as two upper-case hex digits. Answer checks
            // incoming frames with the same function.
            return text.Aggregate(0, (x, c) => x ^ c).ToString("X2");
        }
    }

    /// <summary>
    /// A PX sensor: checks a frame's length and CRC, keeps the payload of each write code (0x2xxx) and answers the
    /// matching read code (0x1xxx) with it.
    /// </summary>
    public class PxDevice
    {
        /// <summary>
        /// Write code to the last payload written under it. A read of code c looks up c + 0x1000,
        /// so a read before its matching write throws KeyNotFoundException.
        /// </summary>
        public readonly Dictionary<int, byte[]> Written = new Dictionary<int, byte[]>();

        public byte[] Answer(byte[] request)
        {
            // Checks the frame layout: two 0xAA bytes, then a little-endian 16-bit length equal to
            // the frame length minus 2, then the code at bytes 4-5.
            Assert.Equal(new byte[] { 0xAA, 0xAA }, request.Take(2));
            Assert.Equal(request.Length - 2, BitConverter.ToInt16(request, 2));
            // The last two bytes must be the CRC of everything before them.
            Assert.Equal(CRCHelper.GetCRC(request, 0, request.Length - 2), request.Skip(request.Length - 2));
            int code = BitConverter.ToUInt16(request, 4);
            // The payload lies between the 8-byte header and the 2-byte CRC, so its length is the
            // frame length minus 10.
            byte[] payload = request.Skip(8).Take(request.Length - 10).ToArray();
            // Codes from 0x2000 up are writes, and they are answered with an empty payload.
            if (code >= 0x2000)
            {
                this.Written[code] = payload;
                payload = new byte[0];
            }
            else
            {
                // A read answers with the payload of its write code, e.g. read 0x1135 returns what
                // 0x2135 stored.
                payload = this.Written[code + 0x1000];
            }
            // The reply echoes the request's code. Its length bytes and trailing CRC start as zero
            // and are filled in next.
            var reply = new byte[] { 0xAA, 0xAA, 0, 0, request[4], request[5], 0, 0 }.Concat(payload).Concat(new byte[2]).ToArray();
            BitConverter.GetBytes((short)(reply.Length - 2)).CopyTo(reply, 2);
            // The CRC is written last because it covers the length just set.
            CRCHelper.GetCRC(reply, 0, reply.Length - 2).CopyTo(reply, reply.Length - 2);
            return reply;
        }
    }

    /// <summary>
    /// Mono's SerialPort cannot open a pseudo-terminal (it sets DTR, which a pty refuses), so the serial drivers do not run
    /// here: each exchange hands the frame a command builds to the device and the device's reply back to the command, as
    /// HgSerialPort and PXComm do.
    /// </summary>
    public class BelriNorSerialTests
    {
        private readonly HgAsciiDevice hg = new HgAsciiDevice();

        /// <summary>
        /// Sets the code first because GetData builds an RD or WD frame from it. A reply without
        /// '$' at index 3 fails the test, and the command's type name labels a SetData rejection.
        /// </summary>
        private void Exchange(CommandBase command, CommandBase.CommandCodeTypes code = CommandBase.CommandCodeTypes.RD)
        {
            command.Code = code;
            var reply = this.hg.Answer(command.GetData());
            Assert.Equal('$', (char)reply[3]);
            Assert.True(command.SetData(reply), command.GetType().Name);
        }

        /// <summary>
        /// The Modbus RTU/ASCII drivers send header and data section of a command and hand back the reply's bytes after
        /// its 3-byte header; the device here answers the same PDU.
        /// </summary>
        private static void ExchangeModbus(ModbusDevice device, CommandBase command, CommandBase.CommandCodeTypes code)
        {
            command.Code = code;
            // A null data section, as a read may give, is sent as an empty one.
            var reply = device.Answer(command.CreateModbusCommandHeader().Concat(command.GetDataSection() ?? new byte[0]).ToArray());
            // The reply length past its 3-byte header must match GetResponseSize minus 2. Only
            // those bytes are handed to SetDataSection.
            Assert.Equal(command.GetResponseSize(reply) - 2, (uint)reply.Length - 3);
            Assert.True(command.SetDataSection(reply.Skip(3).ToArray()));
        }

        [Fact]
        public void HgTeaching_SetsModeRunsThePointAndReadsTheThreshold()
        {
            this.hg.Words[1146] = 0;
            // Seeded to 0xFFFF so that the 0 in the final assert shows the execution command wrote
            // it.
            this.hg.Words[1174] = 0xFFFF;
            // The threshold is read low word first: 0x5678 then 0x1234 gives 0x12345678.
            this.hg.Words[0x0412] = 0x5678;
            this.hg.Words[0x0413] = 0x1234;

            this.Exchange(new ComTeaching { Teaching = TeachingModes.Point2 }, CommandBase.CommandCodeTypes.WD);
            this.Exchange(new ComTeachingExecution(TeachingModes.Point2), CommandBase.CommandCodeTypes.WD);
            var mode = new ComTeaching();
            var high = new ComThreshold(true);
            this.Exchange(mode);
            this.Exchange(high);

            // Point2 is stored in word 1146 as 1.
            Assert.Equal(new ushort[] { 1, 0 }, new[] { this.hg.Words[1146], this.hg.Words[1174] });
            Assert.Equal(TeachingModes.Point2, mode.Teaching);
            Assert.Equal(0x12345678, high.ThresholdValue);
        }

        [Fact]
        public void HgCalibration_WritesTargetsAndMeasuredValuesThenRuns()
        {
            // Every word starts at 0xFFFF, so each value asserted below must have been written by
            // a command.
            foreach (var word in new[] { 1166, 1167, 2956, 2957, 1168 })
            {
                this.hg.Words[word] = 0xFFFF;
            }

            this.Exchange(new ComCalibrationTargetValue(false) { CalibrationTargetValue = -250000 }, CommandBase.CommandCodeTypes.WD);
            this.Exchange(new ComCalibrationMeasuredValue(false) { CalibrationMeasuredValue = 70000 }, CommandBase.CommandCodeTypes.WD);
            this.Exchange(new ComCalibrationExecution(false), CommandBase.CommandCodeTypes.WD);
            var target = new ComCalibrationTargetValue(false);
            var measured = new ComCalibrationMeasuredValue(false);
            this.Exchange(target);
            this.Exchange(measured);

            // -250000 is 0xFFFC2F70, which gives low word 0x2F70 in 1166 and high word 0xFFFC in
            // 1167. 70000 is 0x00011170, which gives 0x1170 and 1 in 2956 and 2957.
            Assert.Equal(new ushort[] { 0x2F70, 0xFFFC, 0x1170, 1, 0 }, new[] { 1166, 1167, 2956, 2957, 1168 }.Select(w => this.hg.Words[w]));
            Assert.Equal(-250000, target.CalibrationTargetValue);
            Assert.Equal(70000, measured.CalibrationMeasuredValue);
        }

        [Fact]
        public void HgBankOperation_WritesThenReadsTheBankNumber()
        {
            this.hg.Words[1060] = 0;
            this.Exchange(new ComBankOperation(true) { BankNo = Solriro.Models.BankNumbers.Bank3 }, CommandBase.CommandCodeTypes.WD);
            var bank = new ComBankOperation(true);
            this.Exchange(bank);

            // Bank3 is stored as 3.
            Assert.Equal(3, this.hg.Words[1060]);
            Assert.Equal(Solriro.Models.BankNumbers.Bank3, bank.BankNo);
        }

        [Fact]
        public void HgReferenceWave_RegistersReadsStateAndTheExtendedInfoFrame()
        {
            this.hg.Words[2732] = 0xFFFF;
            this.hg.Words[2734] = (ushort)ReferenceWaveRegistStatus.Registering;
            // Word 0xC814 is read low byte first, giving FirstPoint 0x14 and EndPoint 0xC8.
            this.hg.Words[2890] = 0xC814;
            this.hg.Words[2891] = 0;

            this.Exchange(new ComReferenceWaveRegist(), CommandBase.CommandCodeTypes.WD);
            var state = new ComReferenceWaveRegistState();
            var info = new ComReferenceWaveInfo();
            this.Exchange(state);
            // The info frame starts with '<'. Answer echoes it and parses the same fixed positions
            // as a '%' frame.
            Assert.Equal((byte)'<', info.GetData()[0]);
            this.Exchange(info);

            Assert.Equal(0, this.hg.Words[2732]);
            Assert.Equal(ReferenceWaveRegistStatus.Registering, state.ReferenceWaveRegistState);
            Assert.Equal(new byte[] { 0x14, 0xC8 }, new[] { info.FirstPoint, info.EndPoint });
        }

        [Fact]
        public void HgStatusError_TextReplyGivesBothWords()
        {
            this.hg.Words[1002] = 0x0004;
            this.hg.Words[1003] = 0x0100;
            var status = new ComStatusError();

            this.Exchange(status);

            // Words 1002 and 1003 combine low then high: 0x0004 and 0x0100 give 0x01000004.
            Assert.Equal(0x01000004, status.ErrorCode_);
        }

        [Fact]
        public void HgReply_WithBadBccOrNoCr_IsRejected()
        {
            this.hg.Words[1146] = 1;
            var reply = this.hg.Answer(new ComTeaching().GetData());

            var corrupted = (byte[])reply.Clone();
            // Flipping one bit of the first data character breaks the BCC, and the next check
            // drops the final CR. Since the untouched reply is accepted, each rejection comes from
            // framing, not content.
            corrupted[6] ^= 0x01;
            Assert.False(new ComTeaching().SetData(corrupted));
            Assert.False(new ComTeaching().SetData(reply.Take(reply.Length - 1).ToArray()));
            Assert.True(new ComTeaching().SetData(reply));
        }

        [Fact]
        public void HgModbus_SendsWordSwapped32BitValuesAndReadsThemBack()
        {
            var device = new ModbusDevice();
            device.SetInt32(1166, 0);
            device.Registers[1146] = 0;

            ExchangeModbus(device, new ComCalibrationTargetValue(false) { CalibrationTargetValue = -250000 }, CommandBase.CommandCodeTypes.WD);
            ExchangeModbus(device, new ComTeaching { Teaching = TeachingModes.Point3 }, CommandBase.CommandCodeTypes.WD);
            var target = new ComCalibrationTargetValue(false);
            var mode = new ComTeaching();
            ExchangeModbus(device, target, CommandBase.CommandCodeTypes.RD);
            ExchangeModbus(device, mode, CommandBase.CommandCodeTypes.RD);

            // Over Modbus the 32-bit value also lands low word first, and Point3 is stored as 2.
            Assert.Equal(new ushort[] { 0x2F70, 0xFFFC, 2 }, new[] { 1166, 1167, 1146 }.Select(a => device.Registers[a]));
            Assert.Equal(-250000, target.CalibrationTargetValue);
            Assert.Equal(TeachingModes.Point3, mode.Teaching);
        }

        [Fact]
        public void PxDataPoints_WriteThenReadBackThroughTheMatchingCode()
        {
            var px = new PxDevice();
            var polygon = new List<PXPoint> { new PXPoint(0, 0, 0, 1500, 45.5), new PXPoint(0, 0, 1, 2500, 180), new PXPoint(0, 0, 2, 800, 300.5) };
            var circle = new List<PXPoint> { new PXPoint(0, 0, 0, 1200, 60), new PXPoint(0, 0, 1, 1200, 250) };
            var write = new ComDataPoints(1, 2, AreaSettingModes.Polygon, polygon, circle, new decimal[] { 600, 900, 100, 200 }, true, false, true, -12.5);

            px.Answer(write.GetData());
            // The write frame's payload is kept under 0x2135, and the read command is answered
            // with that same payload.
            var payload = px.Written[0x2135];
            var read = new ComDataPoints(1, 2);
            read.SetData(px.Answer(read.GetData()));

            Assert.Equal(200, payload.Length);
            Assert.Equal(new byte[] { 0x13, 3 }, new[] { payload[0], payload[17] });
            // The mount angle -12.5 is held at byte 9 as the 16-bit value -125, scaled by 10.
            Assert.Equal(-125, BitConverter.ToInt16(payload, 9));
            Assert.False(read.IsInital);
            Assert.Equal(new object[] { true, false, true, AreaSettingModes.Polygon, -12.5 }, new object[] { read.IsAreaEnabled, read.IsAgvEnabled, read.IsUpsideDown, read.AreaSettingMode, read.MountAngle });
            Assert.Equal(new decimal[] { 600, 900, 100, 200 }, read.AgvSize);
            Assert.Equal(new[] { 1500, 45.5, 2500, 180, 800, 300.5 }, read.DataPoints.SelectMany(p => new[] { p.R, p.Th }));
            Assert.Equal(new[] { 1200, 60, 1200, 250.0 }, read.CircleData.SelectMany(p => new[] { p.R, p.Th }));
        }

        [Fact]
        public void PxZoneData_SendsOneRadiusPerAngleWithItsCrc()
        {
            var px = new PxDevice();
            var zone = PXPoint.PolarConverterForArc(new ObservableCollection<PXPoint> { new PXPoint(0, 0, 0, 2000, 100), new PXPoint(0, 0, 1, 2000, 110) });

            px.Answer(new ComZoneData(2, 1, zone.ToList()).GetData());

            // The payload is 561 little-endian 16-bit radii, 1122 bytes in all. Only indices 120
            // to 140 (21 radii) carry 2000, and the rest are 0.
            var radii = Enumerable.Range(0, 561).Select(i => BitConverter.ToInt16(px.Written[0x2107], 2 * i)).ToArray();
            Assert.Equal(1122, px.Written[0x2107].Length);
            Assert.Equal(Enumerable.Range(0, 561).Select(i => (short)(i >= 120 && i <= 140 ? 2000 : 0)), radii);
        }
    }
}
