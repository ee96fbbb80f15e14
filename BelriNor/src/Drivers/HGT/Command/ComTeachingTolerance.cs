/*
 * Reads or writes the 32-bit Tolerance across holding registers 1170 and 1171, with Code picking a
 * read (RD) or a write (WD). A write uses ForceMultipleRegisters because two registers change
 * together. In both encodings register 1170 holds the low 16 bits and 1171 the high 16 bits. The
 * binary pair sends each word big-endian, the text pair sends the four bytes as hex with the
 * lowest first, and DummyResponse sets 1000.
 */
using System;
using System.Text;
using System.Linq;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComTeachingTolerance : CommandBase
    {
        public ComTeachingTolerance()
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;

            FirstWordNo = 1170;
            LastWordNo = 1171;

            StartAddres = 1170;
            RegisterCount = 2;
        }

        public UInt32 Tolerance { get; set; }

        protected override FunctionCodeTypes CodeType
        {
            get
            {
                if (Code == CommandCodeTypes.WD)
                {
                    return FunctionCodeTypes.ForceMultipleRegisters;
                }
                else
                {
                    return FunctionCodeTypes.ReadHoldingRegister;
                }
            }
        }

        public override byte[] GetDataSection()
        {
            byte[] data_ = new byte[DataSectionSize];

            if (Code == CommandCodeTypes.WD)
            {
                // For 100000 (0x000186A0), GetBytes gives A0 86 01 00 on a little-endian host. The
                // swaps give 86 A0 00 01: the low word then the high word, each big-endian.
                byte[] tolerance = BitConverter.GetBytes(this.Tolerance);
                data_[0] = tolerance[1];
                data_[1] = tolerance[0];
                data_[2] = tolerance[3];
                data_[3] = tolerance[2];
            }
            else
            {
                return null;
            }

            return data_;
        }

        public override bool SetDataSection(byte[] data)
        {
            if (Code == CommandCodeTypes.RD)
            {
                // Placing word 1171 ahead of word 1170 forms one big-endian 32-bit value: 86 A0 00
                // 01 becomes 00 01 86 A0, and the reversal plus ToUInt32 give 100000.
                byte[] bit = new byte[4];
                bit[0] = data[2];
                bit[1] = data[3];
                bit[2] = data[0];
                bit[3] = data[1];
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(bit);
                }

                Tolerance = BitConverter.ToUInt32(bit, 0);
            }
            return true;
        }

        public override byte[] GetData()
        {
            byte[] dataBytes;
            if (Code == CommandCodeTypes.WD)
            {
                // The eight data characters from index 17 hold the four bytes.
                dataBytes = CreateCommandBuffer(8);

                // For 100000 the string is "A0-86-01-00". Characters 0, 1, 3, 4, 6, 7, 9 and 10
                // skip the dashes and send "A0860100".
                var val = BitConverter.ToString(BitConverter.GetBytes(Tolerance)).ToCharArray();

                dataBytes[17] = (byte)val[0];
                dataBytes[18] = (byte)val[1];
                dataBytes[19] = (byte)val[3];
                dataBytes[20] = (byte)val[4];
                dataBytes[21] = (byte)val[6];
                dataBytes[22] = (byte)val[7];
                dataBytes[23] = (byte)val[9];
                dataBytes[24] = (byte)val[10];
            }
            else
            {
                dataBytes = CreateCommandBuffer(0);
            }

            WriteFotter(ref dataBytes);

            return dataBytes;
        }

        public override bool SetData(byte[] data)
        {
            if (base.SetData(data) == false)
            {
                return false;
            }

            if (Code == CommandCodeTypes.RD)
            {
                int cnt = 6;

                // Characters 6-9 give val1 and val2, which form the low word val3, and characters
                // 10-13 give val4 and val5, which form the high word val6.
                int val1 = Convert.ToInt32(Encoding.ASCII.GetString(data, cnt, 1), 16);
                val1 <<= 4;
                cnt++;
                val1 |= Convert.ToInt32(Encoding.ASCII.GetString(data, cnt, 1), 16);
                cnt++;

                int val2 = Convert.ToInt32(Encoding.ASCII.GetString(data, cnt, 1), 16);
                val2 <<= 4;
                cnt++;
                val2 |= Convert.ToInt32(Encoding.ASCII.GetString(data, cnt, 1), 16);

                int val3 = val2 << 8 | val1;
                cnt++;

                int val4 = Convert.ToInt32(Encoding.ASCII.GetString(data, cnt, 1), 16);
                val4 <<= 4;
                cnt++;
                val4 |= Convert.ToInt32(Encoding.ASCII.GetString(data, cnt, 1), 16);
                cnt++;

                int val5 = Convert.ToInt32(Encoding.ASCII.GetString(data, cnt, 1), 16);
                val5 <<= 4;
                cnt++;
                val5 |= Convert.ToInt32(Encoding.ASCII.GetString(data, cnt, 1), 16);

                int val6 = val5 << 8 | val4;
                // For "A0860100", val3 is 0x86A0 and val6 is 0x0001, so Tolerance becomes
                // 0x000186A0, which is 100000.
                this.Tolerance = (UInt32)((val6 << 16) | val3);
            }

            return true;
        }

        public override void DummyResponse()
        {
            this.Tolerance = 1000;
        }
    }
}
