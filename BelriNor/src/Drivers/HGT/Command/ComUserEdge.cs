/*
 * Reads or writes two edge numbers, Edge1 and Edge2, held in holding registers 2540 to 2543. Here
 * the constructor fixes Code: the parameterless one makes a read (RD), and the two-argument one
 * makes a write (WD) carrying the given edges. Edge1 sits in word 2540 and Edge2 in word 2542,
 * with words 2541 and 2543 written as zero. The binary pair uses big-endian words, and the text
 * pair uses four hex characters per word with the low byte first.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComUserEdge : CommandBase
    {
        public ComUserEdge()
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;

            FirstWordNo = 2540;
            LastWordNo = 2543;

            // Edge1 and Edge2 have private setters, so a read instance gets them only from a reply
            // or from DummyResponse.
            this.Code = CommandCodeTypes.RD;

            StartAddres = 2540;
            RegisterCount = 4;
        }

        public ComUserEdge(EdgeNums edge1, EdgeNums edge2)
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;

            FirstWordNo = 2540;
            LastWordNo = 2543;

            this.Code = CommandCodeTypes.WD;

            this.Edge1 = edge1;
            this.Edge2 = edge2;

            StartAddres = 2540;
            RegisterCount = 4;
        }

        public EdgeNums Edge1 { get; private set; }

        public EdgeNums Edge2 { get; private set; }

        protected override FunctionCodeTypes CodeType
        {
            get
            {
                if (Code == CommandCodeTypes.WD)
                {
                    // All four registers are written in one request, so a write needs the
                    // multiple-register function code.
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

            if (this.Code == CommandCodeTypes.WD)
            {
                if (BitConverter.IsLittleEndian)
                {
                    // On a little-endian host each edge is a big-endian word followed by a zero
                    // word: Edge1 3 and Edge2 5 give 00 03 00 00 00 05 00 00. This needs a
                    // DataSectionSize of at least eight bytes.
                    data_[0] = BitConverter.GetBytes(((short)Edge1))[1];
                    data_[1] = BitConverter.GetBytes(((short)Edge1))[0];
                    data_[2] = 0x00;
                    data_[3] = 0x00;

                    data_[4] = BitConverter.GetBytes(((short)Edge2))[1];
                    data_[5] = BitConverter.GetBytes(((short)Edge2))[0];
                    data_[6] = 0x00;
                    data_[7] = 0x00;
                }
                else
                {
                    data_[0] = BitConverter.GetBytes(((short)Edge1))[0];
                    data_[1] = BitConverter.GetBytes(((short)Edge1))[1];

                    data_[2] = BitConverter.GetBytes(((short)Edge2))[0];
                    data_[3] = BitConverter.GetBytes(((short)Edge2))[1];
                }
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
                    // Each adjacent byte pair is swapped in place to turn big-endian words into
                    // host order, and an odd trailing byte stays put. For example, 00 03 00 00 00
                    // 05 00 00 becomes 03 00 00 00 05 00 00 00, so Edge1 is 3 from offset 0 and
                    // Edge2 is 5 from offset 4, word 2542.
                    for (int i = 0; i < data.Length / 2; i++)
                    {
                        var tmp = data[i * 2];
                        data[i * 2] = data[i * 2 + 1];
                        data[i * 2 + 1] = tmp;
                    }
                }
                this.Edge1 = (EdgeNums)BitConverter.ToInt16(data, 0);
                this.Edge2 = (EdgeNums)BitConverter.ToInt16(data, 4);
            }
            return true;
        }

        public override byte[] GetData()
        {
            byte[] dataBytes;
            if (Code == CommandCodeTypes.WD)
            {
                dataBytes = CreateCommandBuffer(16);

                // An Edge1 of 3 formats as "03-00", and removing the dash gives "0300", low byte
                // first.
                var val1 = BitConverter.ToString(BitConverter.GetBytes((short)Edge1)).Replace("-", string.Empty).ToCharArray();
                var val2 = BitConverter.ToString(BitConverter.GetBytes((short)Edge2)).Replace("-", string.Empty).ToCharArray();

                // Characters 17 to 24 cover words 2540 and 2541, and characters 25 to 32 cover
                // words 2542 and 2543, sixteen characters in all.
                dataBytes[17] = (byte)val1[0];
                dataBytes[18] = (byte)val1[1];
                dataBytes[19] = (byte)val1[2];
                dataBytes[20] = (byte)val1[3];
                dataBytes[21] = 0x30;
                dataBytes[22] = 0x30;
                dataBytes[23] = 0x30;
                dataBytes[24] = 0x30;

                dataBytes[25] = (byte)val2[0];
                dataBytes[26] = (byte)val2[1];
                dataBytes[27] = (byte)val2[2];
                dataBytes[28] = (byte)val2[3];
                dataBytes[29] = 0x30;
                dataBytes[30] = 0x30;
                dataBytes[31] = 0x30;
                dataBytes[32] = 0x30;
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

                // Only the low byte of each edge word is parsed: characters 6-7 for word 2540 and
                // 14-15, eight characters later, for word 2542. Edge values above 255 therefore
                // cannot come back through the text path.
                var val1 = Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 2), 16);
                var val2 = Convert.ToByte(Encoding.ASCII.GetString(data, cnt + 8, 2), 16);

                this.Edge1 = (EdgeNums)val1;
                this.Edge2 = (EdgeNums)val2;
            }

            return true;
        }

        public override void DummyResponse()
        {
            this.Edge1 = EdgeNums.Val01;
            this.Edge2 = EdgeNums.Val02;
        }
    }
}
