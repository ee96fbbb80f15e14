/*
 * Reads or writes the Enabled flag kept in holding register 2544, with Code choosing a read (RD)
 * or a write (WD). In binary form the flag is the low byte of a big-endian word, and in text form
 * it is the first two hex characters of the data. DummyResponse sets Enabled to false.
 */
using System;
using System.Text;
using System.Linq;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComSensitibityAdjustment : CommandBase
    {
        public ComSensitibityAdjustment()
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;

            FirstWordNo = 2544;
            LastWordNo = 2544;

            StartAddres = 2544;
            RegisterCount = 1;
        }

        public bool Enabled { get; set; }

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
                // The flag becomes one byte, 1 or 0, in data_[1], so true is sent as the word 00
                // 01.
                byte[] val = BitConverter.GetBytes(this.Enabled);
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
                    // For a two-byte section the in-place reversal moves the low byte to index 0,
                    // where ToBoolean gives true for any non-zero value.
                    Array.Reverse(data);
                }
                Enabled = BitConverter.ToBoolean(data, 0);
            }
            return true;
        }

        public override byte[] GetData()
        {
            byte[] dataBytes;
            if (Code == CommandCodeTypes.WD)
            {
                dataBytes = CreateCommandBuffer(4);

                // True formats as "01" and false as "00"; these two characters are the low byte,
                // followed by "00" for the high byte.
                var val = BitConverter.ToString(BitConverter.GetBytes(this.Enabled)).ToCharArray();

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

                // Two hex characters from index 6 form one byte, high nibble first, and
                // Convert.ToBoolean gives true for any non-zero value.
                byte val = Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);
                val <<= 4;
                cnt++;
                val |= Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);

                Enabled = Convert.ToBoolean(val);
            }

            return true;
        }

        public override void DummyResponse()
        {
            this.Enabled = false;
        }
    }
}
