/*
 * Reads or writes the response-speed setting held in holding register 1140, with Code choosing a
 * read (RD) or a write (WD). There are two encodings. GetDataSection and SetDataSection use a
 * binary big-endian word. GetData and SetData use ASCII hex text, whose data characters start at
 * index 17 when sending and at index 6 in a reply. Both parse paths store into ResponseSpeed, and
 * DummyResponse fills it with a fixed value instead of parsing a reply.
 */
using System;
using System.Text;
using System.Linq;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComResponseSpeed : CommandBase
    {
        public ComResponseSpeed()
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;

            FirstWordNo = 1140;
            LastWordNo = 1140;

            StartAddres = 1140;
            RegisterCount = 1;
        }

        public ResponseSpeeds ResponseSpeed { get; set; }

        /// <summary>
        /// A write of one register uses PresetSingleRegister; every other Code, RD included, maps
        /// to ReadHoldingRegister.
        /// </summary>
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
                // On a little-endian host GetBytes puts the low byte first, so the swap gives a
                // big-endian word: value 0x000A becomes 00 0A.
                byte[] responseSpeed = BitConverter.GetBytes((short)this.ResponseSpeed);
                data_[0] = responseSpeed[1];
                data_[1] = responseSpeed[0];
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
                    // The caller's array is reversed in place, so a two-byte big-endian word is in
                    // host order for ToInt16 at offset 0.
                    Array.Reverse(data);
                }
                this.ResponseSpeed = (ResponseSpeeds)BitConverter.ToInt16(data, 0);
            }
            return true;
        }

        public override byte[] GetData()
        {
            byte[] dataBytes;
            if (Code == CommandCodeTypes.WD)
            {
                dataBytes = CreateCommandBuffer(4);
                // The cast to byte keeps only the low byte, which formats as two hex characters:
                // value 10 gives "0A", sent as '0','A' and then "00" for the high byte.
                var val = BitConverter.ToString(BitConverter.GetBytes((byte)this.ResponseSpeed)).ToCharArray();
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

                // Characters 6 and 7 are the register's low byte, high nibble first, so "0A" gives
                // 10. The high-byte characters are not read, and a non-hex character makes
                // Convert.ToByte throw.
                byte val = Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);
                val <<= 4;
                cnt++;
                val |= Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);

                this.ResponseSpeed = (ResponseSpeeds)val;
            }
            return true;
        }

        public override void DummyResponse()
        {
            this.ResponseSpeed = ResponseSpeeds.Times16;
        }
    }
}
