/*
 * Reads or writes the teaching mode, a TeachingModes value stored in holding register 1146, with
 * Code choosing a read (RD) or a write (WD). GetDataSection and SetDataSection use the binary
 * big-endian word. GetData and SetData carry only the low byte as two hex characters.
 * DummyResponse sets Point1 without a reply.
 */
using System;
using System.Text;
using System.Linq;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComTeaching : CommandBase
    {
        public ComTeaching()
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;

            FirstWordNo = 1146;
            LastWordNo = 1146;

            StartAddres = 1146;
            RegisterCount = 1;
        }

        public TeachingModes Teaching { get; set; }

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
                // The enum goes through short so that exactly two bytes result; swapping them
                // gives the big-endian order of the binary word.
                byte[] teaching = BitConverter.GetBytes((short)this.Teaching);
                data_[0] = teaching[1];
                data_[1] = teaching[0];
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
                    // The caller's two-byte array is reversed in place so that ToInt16 reads the
                    // big-endian word correctly.
                    Array.Reverse(data);
                }
                this.Teaching = (TeachingModes)BitConverter.ToInt16(data, 0);
            }
            return true;
        }

        public override byte[] GetData()
        {
            byte[] dataBytes;
            if (Code == CommandCodeTypes.WD)
            {
                dataBytes = CreateCommandBuffer(4);

                // A mode value of 2 formats as "02-00". Only characters 0 and 1, the low byte, are
                // sent, and the high byte is always written as "00".
                var val = BitConverter.ToString(BitConverter.GetBytes((short)this.Teaching)).ToCharArray();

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

                // Only characters 6 and 7 are parsed, so "02" gives mode value 2, and a high byte
                // in the reply is ignored.
                byte val = Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);
                val <<= 4;
                cnt++;
                val |= Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);

                this.Teaching = (TeachingModes)val;
            }
            return true;
        }

        public override void DummyResponse()
        {
            this.Teaching = TeachingModes.Point1;
        }
    }
}
