/*
 * Reads or writes a nine-register block from 1651 that holds a span adjustment type and four
 * measurements: angle, horizontal, vertical and hypotenuse. The type fills one register. Each
 * measurement fills two, stored as a signed 32-bit count of thousandths with the low word in the
 * first register and each register high byte first. SetData decodes a reply into the properties,
 * GetData encodes them after ParameterIndex, and DummyResponse keeps simulated copies per serial
 * number in five static dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// スパン補正パラメータ
    /// </summary>
    public class ComSpanAdjustmentParameters : CommandBase
    {
        public ComSpanAdjustmentParameters()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 1651;
            RegisterCount = 9;
        }

        /// <summary>
        /// Builds a write. The doubles are kept as given and are only scaled and rounded when
        /// GetData encodes them.
        /// </summary>
        public ComSpanAdjustmentParameters(HLG2SpanAdjustmentTypes type, double angle, double horizontal, double vertical, double hypotenuse)
        {
            CodeType = FunctionCodeTypes.ForceMultipleRegisters;
            StartAddres = 1651;
            RegisterCount = 9;
            Type = type;
            Angle = angle;
            Horizontal = horizontal;
            Vertical = vertical;
            Hypotenuse = hypotenuse;
        }

        public HLG2SpanAdjustmentTypes Type
        { get; private set; }

        public double Angle
        { get; private set; }

        public double Horizontal
        { get; private set; }

        public double Vertical
        { get; private set; }

        public double Hypotenuse
        { get; private set; }

        /// <summary>
        /// Returns true for every reply. The reply to a write command is not decoded and leaves the
        /// properties as constructed.
        /// </summary>
        public override bool SetData(byte[] data)
        {
            if(CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // Reply layout: type in data[3..4], angle in data[5..8], horizontal in
                // data[9..12], vertical in data[13..16] and hypotenuse in data[17..20]. A reply
                // shorter than 21 bytes throws IndexOutOfRangeException in the copies below.
                byte[] tmpType = new byte[2];
                byte[] tmpAngle = new byte[4];
                byte[] tmpHorizontal = new byte[4];
                byte[] tmpVertical = new byte[4];
                byte[] tmpHypotenuse = new byte[4];

                // On a little-endian host each 4-byte value is rebuilt least significant byte
                // first from its two registers. For the angle, data[6] and data[5] give the low
                // word and data[8] and data[7] the high word.
                if (BitConverter.IsLittleEndian)
                {
                    tmpType[0] = data[4];
                    tmpType[1] = data[3];
                    tmpAngle[0] = data[6];
                    tmpAngle[1] = data[5];
                    tmpAngle[2] = data[8];
                    tmpAngle[3] = data[7];
                    tmpHorizontal[0] = data[10];
                    tmpHorizontal[1] = data[9];
                    tmpHorizontal[2] = data[12];
                    tmpHorizontal[3] = data[11];
                    tmpVertical[0] = data[14];
                    tmpVertical[1] = data[13];
                    tmpVertical[2] = data[16];
                    tmpVertical[3] = data[15];
                    tmpHypotenuse[0] = data[18];
                    tmpHypotenuse[1] = data[17];
                    tmpHypotenuse[2] = data[20];
                    tmpHypotenuse[3] = data[19];
                }
                else
                {
                    tmpType[0] = data[3];
                    tmpType[1] = data[4];
                    tmpAngle[0] = data[5];
                    tmpAngle[1] = data[6];
                    tmpAngle[2] = data[7];
                    tmpAngle[3] = data[8];
                    tmpHorizontal[0] = data[9];
                    tmpHorizontal[1] = data[10];
                    tmpHorizontal[2] = data[11];
                    tmpHorizontal[3] = data[12];
                    tmpVertical[0] = data[13];
                    tmpVertical[1] = data[14];
                    tmpVertical[2] = data[15];
                    tmpVertical[3] = data[16];
                    tmpHypotenuse[0] = data[17];
                    tmpHypotenuse[1] = data[18];
                    tmpHypotenuse[2] = data[19];
                    tmpHypotenuse[3] = data[20];
                }
                // The type register is read as 16 bits and then cut to its low byte, so 0x0102
                // yields 2. The enum cast does not check that the result is a defined member.
                Type = (HLG2SpanAdjustmentTypes)(byte)BitConverter.ToUInt16(tmpType, 0);
                // Each measurement is a count of thousandths. An angle pair holding 12500 (0x30D4
                // in the first register, 0 in the second) gives 12.5, and a negative integer gives
                // a negative value.
                Angle = BitConverter.ToInt32(tmpAngle, 0) / 1000.0;
                Horizontal = BitConverter.ToInt32(tmpHorizontal, 0) / 1000.0;
                Vertical = BitConverter.ToInt32(tmpVertical, 0) / 1000.0;
                Hypotenuse = BitConverter.ToInt32(tmpHypotenuse, 0) / 1000.0;
            }
            return true;
        }
        public override byte[] GetData()
        {
            byte[] sendbuffer = CreateCommandBuffer();
            if (CodeType == FunctionCodeTypes.ForceMultipleRegisters)
            {
                // The type is widened from its low byte to a whole register, so the register's
                // high byte is always sent as 0 on either host byte order.
                byte[] tmpType = BitConverter.GetBytes((ushort)(byte)Type);
                // The scaled value is rounded to the nearest integer, so 1.2346 sends 1235 and reads back as
                // 1.235; more than three decimals are lost.
                byte[] tmpAngle = BitConverter.GetBytes((int)Math.Round(Angle * 1000));
                // Each scaled value must fit an int, which limits each measurement to about
                // ±2147483.647.
                byte[] tmpHorizontal = BitConverter.GetBytes((int)Math.Round(Horizontal * 1000));
                byte[] tmpVertical = BitConverter.GetBytes((int)Math.Round(Vertical * 1000));
                byte[] tmpHypotenuse = BitConverter.GetBytes((int)Math.Round(Hypotenuse * 1000));
                // The pairing matches SetData: within each 4-byte value the low word's bytes go
                // first, each pair swapped to high byte first. For example, 12.5 becomes 12500 =
                // 0x000030D4 and is sent as 0x30, 0xD4, 0x00, 0x00. That makes eighteen bytes in
                // all for the nine registers.
                if (BitConverter.IsLittleEndian)
                {
                    sendbuffer[ParameterIndex]      = tmpType[1];
                    sendbuffer[ParameterIndex + 1]  = tmpType[0];
                    sendbuffer[ParameterIndex + 2]  = tmpAngle[1];
                    sendbuffer[ParameterIndex + 3]  = tmpAngle[0];
                    sendbuffer[ParameterIndex + 4]  = tmpAngle[3];
                    sendbuffer[ParameterIndex + 5]  = tmpAngle[2];
                    sendbuffer[ParameterIndex + 6]  = tmpHorizontal[1];
                    sendbuffer[ParameterIndex + 7]  = tmpHorizontal[0];
                    sendbuffer[ParameterIndex + 8]  = tmpHorizontal[3];
                    sendbuffer[ParameterIndex + 9]  = tmpHorizontal[2];
                    sendbuffer[ParameterIndex + 10] = tmpVertical[1];
                    sendbuffer[ParameterIndex + 11] = tmpVertical[0];
                    sendbuffer[ParameterIndex + 12] = tmpVertical[3];
                    sendbuffer[ParameterIndex + 13] = tmpVertical[2];
                    sendbuffer[ParameterIndex + 14] = tmpHypotenuse[1];
                    sendbuffer[ParameterIndex + 15] = tmpHypotenuse[0];
                    sendbuffer[ParameterIndex + 16] = tmpHypotenuse[3];
                    sendbuffer[ParameterIndex + 17] = tmpHypotenuse[2];
                }
                else
                {
                    sendbuffer[ParameterIndex]      = tmpType[0];
                    sendbuffer[ParameterIndex + 1]  = tmpType[1];
                    sendbuffer[ParameterIndex + 2]  = tmpAngle[0];
                    sendbuffer[ParameterIndex + 3]  = tmpAngle[1];
                    sendbuffer[ParameterIndex + 4]  = tmpAngle[2];
                    sendbuffer[ParameterIndex + 5]  = tmpAngle[3];
                    sendbuffer[ParameterIndex + 6]  = tmpHorizontal[0];
                    sendbuffer[ParameterIndex + 7]  = tmpHorizontal[1];
                    sendbuffer[ParameterIndex + 8]  = tmpHorizontal[2];
                    sendbuffer[ParameterIndex + 9]  = tmpHorizontal[3];
                    sendbuffer[ParameterIndex + 10] = tmpVertical[0];
                    sendbuffer[ParameterIndex + 11] = tmpVertical[1];
                    sendbuffer[ParameterIndex + 12] = tmpVertical[2];
                    sendbuffer[ParameterIndex + 13] = tmpVertical[3];
                    sendbuffer[ParameterIndex + 14] = tmpHypotenuse[0];
                    sendbuffer[ParameterIndex + 15] = tmpHypotenuse[1];
                    sendbuffer[ParameterIndex + 16] = tmpHypotenuse[2];
                    sendbuffer[ParameterIndex + 17] = tmpHypotenuse[3];
                }
            }
            return sendbuffer;
        }

        public override void DummyResponse(string serialNo)
        {
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // Simulated reads start the type and every measurement at zero for a new serial
                // number.
                if (false == mockSpanAdjustmentTypes.ContainsKey(serialNo)) mockSpanAdjustmentTypes.Add(serialNo, (HLG2SpanAdjustmentTypes)(byte)0);
                if (false == mockSpanAdjustmentAngle.ContainsKey(serialNo)) mockSpanAdjustmentAngle.Add(serialNo, 0);
                if (false == mockSpanAdjustmentHorizontal.ContainsKey(serialNo)) mockSpanAdjustmentHorizontal.Add(serialNo, 0);
                if (false == mockSpanAdjustmentVertical.ContainsKey(serialNo)) mockSpanAdjustmentVertical.Add(serialNo, 0);
                if (false == mockSpanAdjustmentHypotenuse.ContainsKey(serialNo)) mockSpanAdjustmentHypotenuse.Add(serialNo, 0);

                Type = mockSpanAdjustmentTypes[serialNo];
                Angle = mockSpanAdjustmentAngle[serialNo];
                Horizontal = mockSpanAdjustmentHorizontal[serialNo];
                Vertical = mockSpanAdjustmentVertical[serialNo];
                Hypotenuse = mockSpanAdjustmentHypotenuse[serialNo];
            }
            else
            {
                // Written doubles are stored without the thousandths rounding that GetData
                // applies. A simulated write of 1.2346 therefore reads back as 1.2346, while
                // encoding through GetData and decoding through SetData gives 1.235.
                if (false == mockSpanAdjustmentTypes.ContainsKey(serialNo)) mockSpanAdjustmentTypes.Add(serialNo, Type);
                else mockSpanAdjustmentTypes[serialNo] = Type;
                if (false == mockSpanAdjustmentAngle.ContainsKey(serialNo)) mockSpanAdjustmentAngle.Add(serialNo, Angle);
                else mockSpanAdjustmentAngle[serialNo] = Angle;
                if (false == mockSpanAdjustmentHorizontal.ContainsKey(serialNo)) mockSpanAdjustmentHorizontal.Add(serialNo, Horizontal);
                else mockSpanAdjustmentHorizontal[serialNo] = Horizontal;
                if (false == mockSpanAdjustmentVertical.ContainsKey(serialNo)) mockSpanAdjustmentVertical.Add(serialNo, Vertical);
                else mockSpanAdjustmentVertical[serialNo] = Vertical;
                if (false == mockSpanAdjustmentHypotenuse.ContainsKey(serialNo)) mockSpanAdjustmentHypotenuse.Add(serialNo, Hypotenuse);
                else mockSpanAdjustmentHypotenuse[serialNo] = Hypotenuse;
            }
        }
        /// <summary>
        /// These are five parallel static dictionaries keyed by serial number, and each
        /// DummyResponse call touches all five for the same key.
        /// </summary>
        static Dictionary<string, HLG2SpanAdjustmentTypes> mockSpanAdjustmentTypes = new Dictionary<string, HLG2SpanAdjustmentTypes>();
        static Dictionary<string, double> mockSpanAdjustmentAngle = new Dictionary<string, double>();
        static Dictionary<string, double> mockSpanAdjustmentHorizontal = new Dictionary<string, double>();
        static Dictionary<string, double> mockSpanAdjustmentVertical = new Dictionary<string, double>();
        static Dictionary<string, double> mockSpanAdjustmentHypotenuse = new Dictionary<string, double>();
    }
}
