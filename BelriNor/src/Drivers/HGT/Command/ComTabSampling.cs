/*
 * Reads or writes SamplingValue, a 16-bit quantity in holding register 2574, with Code choosing a
 * read (RD) or a write (WD). GetDataSection and SetDataSection exchange a big-endian binary word.
 * GetData and SetData exchange four ASCII hex characters with the low byte first. DummyResponse
 * sets the value to 17 instead of parsing a reply.
 */
using System;
using System.Linq;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComTabSampling : CommandBase
    {
        public ComTabSampling()
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;

            FirstWordNo = 2574;
            LastWordNo = 2574;

            StartAddres = 2574;
            RegisterCount = 1;
        }

        public int SamplingValue { get; set; }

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
                // On a little-endian host GetBytes(int) gives four bytes, low byte first. Only the
                // lower two are sent, so bits above 0xFFFF are dropped. For 300 (0x012C), data_
                // becomes 01 2C.
                byte[] val = BitConverter.GetBytes(this.SamplingValue);
                data_[0] = val[1];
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
                    // Reversing the caller's two-byte section in place turns the big-endian word
                    // into host order.
                    Array.Reverse(data);
                }

                // ToUInt16 keeps the value read in the range 0 to 65535.
                SamplingValue = BitConverter.ToUInt16(data, 0);
            }
            return true;
        }

        public override byte[] GetData()
        {
            byte[] dataBytes;
            if (Code == CommandCodeTypes.WD)
            {
                dataBytes = CreateCommandBuffer(4);

                // The four bytes format as "2C-01-00-00" for 300. Picking characters 0, 1, 3 and 4
                // skips the dash and sends "2C01", low byte first.
                var val = BitConverter.ToString(BitConverter.GetBytes(this.SamplingValue)).ToCharArray();

                dataBytes[17] = (byte)val[0];
                dataBytes[18] = (byte)val[1];
                dataBytes[19] = (byte)val[3];
                dataBytes[20] = (byte)val[4];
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
                // val1 is the low byte from characters 6-7 and val2 the high byte from characters
                // 8-9, so "2C01" gives 0x012C, which is 300.
                int cnt = 6;

                int val1 = Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);
                val1 <<= 4;
                cnt++;
                val1 |= Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);
                cnt++;

                int val2 = Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);
                val2 <<= 4;
                cnt++;
                val2 |= Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);
                
                this.SamplingValue = val2 << 8 | val1;
            }

            return true;
        }

        public override void DummyResponse()
        {
            this.SamplingValue = 17;
        }
    }
}
