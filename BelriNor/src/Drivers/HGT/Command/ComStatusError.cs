/*
 * Reads the 32-bit error status in holding registers 1002 and 1003 into ErrorCode_. Both parse
 * paths treat register 1003 as the high half and 1002 as the low half. The binary path takes
 * big-endian words, and the text path takes eight hex characters starting at index 6.
 * DummyResponse takes its value from Solriro.Drivers.ComObject.Instance.GetErrorStatus instead of
 * parsing a reply.
 */
using System;
using System.Linq;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// エラーステータス読み出しコマンド(RD)
    /// </summary>

    [Serializable]
    public class ComStatusError : CommandBase
    {
        public ComStatusError()
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;

            FirstWordNo = 1002;
            LastWordNo = 1003;
             
            StartAddres = 1002;
            RegisterCount = 2;
        }

        public int ErrorCode_ { get; private set; }

        protected override FunctionCodeTypes CodeType
        {
            get { return FunctionCodeTypes.ReadHoldingRegister; }
        }

        public override byte[] GetDataSection()
        {
            return base.GetDataSection();
        }

        public override bool SetDataSection(byte[] data)
        {
            if (Code == CommandCodeTypes.RD)
            {
                // The two words are swapped so that word 1003 comes first, forming one big-endian
                // 32-bit value. Data 00 05 00 01 becomes 00 01 00 05, which reads as 0x00010005
                // after the host-order reversal.
                byte[] bit = new byte[4];
                bit[0] = data[2];
                bit[1] = data[3];
                bit[2] = data[0];
                bit[3] = data[1];
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(bit);
                }

                ErrorCode_ = BitConverter.ToInt32(bit, 0);
                return true;
            }
            return true;
        }

        public override byte[] GetData()
        {
            byte[] dataBytes;

            // A read sends no data characters, so the data field has zero length.
            dataBytes = CreateCommandBuffer(0);
            WriteFotter(ref dataBytes);

            return dataBytes;
        }

        public override bool SetData(byte[] data)
        {
            if (base.SetData(data) == false)
            {
                return false;
            }
            // The text path reads both words, taking the low byte of each first, with word 1003
            // as the high word, so it yields 32 bits like the binary path.
            int cnt = 6;

            // Characters 6-7, 8-9, 10-11 and 12-13 give val1 through val4. The cnt increment
            // between the two words only steps past the character just read.
            var val1 = Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);
            val1 <<= 4; cnt++;
            val1 |= Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16); cnt++;

            var val2 = Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);
            val2 <<= 4; cnt++;
            val2 |= Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);

            cnt++;

            var val3 = Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);
            val3 <<= 4; cnt++;
            val3 |= Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16); cnt++;

            var val4 = Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);
            val4 <<= 4; cnt++;
            val4 |= Convert.ToByte(Encoding.ASCII.GetString(data, cnt, 1), 16);

            // For "01000200", val1 is 1, val2 is 0, val3 is 2 and val4 is 0, giving 0x00020001. A
            // val4 of 0x80 or more makes the int result negative.
            ErrorCode_ = val4 << 24 | val3 << 16 | val2 << 8 | val1;

            return true;
        }

        public override void DummyResponse()
        {
            this.ErrorCode_ = Solriro.Drivers.ComObject.Instance.GetErrorStatus();
        }
    }
}
