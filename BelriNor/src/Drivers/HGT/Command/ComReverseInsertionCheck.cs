/*
 * Reads or writes one on/off flag, UseWorkDirectionCheck, stored in holding register 2610, with
 * Code selecting a read (RD) or a write (WD). GetDataSection and SetDataSection put the flag in
 * the low byte of a big-endian word. GetData and SetData send and parse it as ASCII hex, low byte
 * first. DummyResponse sets the flag to true without any reply.
 */
using System;
using System.Text;
using System.Linq;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComReverseInsertionCheck : CommandBase
    {
        public ComReverseInsertionCheck()
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;

            FirstWordNo = 2610;
            LastWordNo = 2610;

            StartAddres = 2610;
            RegisterCount = 1;
        }

        public bool UseWorkDirectionCheck { get; set; }

        protected override FunctionCodeTypes CodeType
        {
            get
            {
                if (Code == CommandCodeTypes.WD)
                {
                    return FunctionCodeTypes.PresetSingleRegister;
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
                // GetBytes(bool) returns a single byte, 1 or 0, placed in data_[1], the low byte
                // of the big-endian word; data_[0] stays 0.
                byte[] val = BitConverter.GetBytes(this.UseWorkDirectionCheck);
                data_[1] = val[0];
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
                if (BitConverter.IsLittleEndian)
                {
                    // After the in-place reversal of a two-byte section, index 0 holds the former
                    // low byte, and ToBoolean treats any non-zero byte as true.
                    Array.Reverse(data);
                }

                UseWorkDirectionCheck = BitConverter.ToBoolean(data, 0);
            }
            return true;
        }

        public override byte[] GetData()
        {
            byte[] dataBytes;
            if (Code == CommandCodeTypes.WD)
            {
                dataBytes = CreateCommandBuffer(4);

                // The single bool byte formats as "01" or "00" and fills characters 17 and 18;
                // characters 19 and 20 carry the zero high byte.
                var val = BitConverter.ToString(BitConverter.GetBytes(this.UseWorkDirectionCheck)).ToCharArray();

                dataBytes[17] = (byte)val[0];
                dataBytes[18] = (byte)val[1];
                dataBytes[19] = 0x30;
                dataBytes[20] = 0x30;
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

                byte val = Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);
                val <<= 4;
                cnt++;
                val |= Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);

                // Any non-zero byte from characters 6 and 7, such as "01" or "FF", reads as true.
                UseWorkDirectionCheck = Convert.ToBoolean(val);
            }

            return true;
        }

        public override void DummyResponse()
        {
            this.UseWorkDirectionCheck = true;
        }
    }
}
