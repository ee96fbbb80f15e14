/*
 * Reads a signed 32-bit head value held in the two registers at words 1038-1039. The constructor
 * fixes that register range, and CodeType picks the function from Code. GetData builds the
 * outgoing frame. A reply is decoded into HeadValue either from its raw data section by
 * SetDataSection or from the ASCII-hex frame by SetData. HeadValue has a private setter and only
 * the two decoders assign it, so a WD data section carries the last value read, or 0.
 */
namespace BelriNor.Drivers.HGT.Command
{
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// ヘッド値のコマンド
    /// </summary>
    [Serializable]
    public class ComHeadValue : CommandBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComHeadValue()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 1038;
            this.LastWordNo = 1039;
            this.StartAddres = 0x040E;
            // Inclusive word range, so 1038..1039 gives two registers.
            this.RegisterCount = (ushort)(this.LastWordNo - this.FirstWordNo + 1);
        }

        /// <summary>
        /// ファンクションコードタイプ
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // WD selects a single-register preset; every other code, RD included, selects a
                // holding-register read.
                if (this.Code == CommandCodeTypes.WD)
                {
                    return FunctionCodeTypes.PresetSingleRegister;
                }
                else
                {
                    return FunctionCodeTypes.ReadHoldingRegister;
                }
            }
        }

        /// <summary>
        /// ヘッド値
        /// </summary>
        public int HeadValue { get; private set; }

        /// <summary>
        /// データセクションを取得
        /// </summary>
        /// <returns>データセクション分の配列</returns>
        public override byte[] GetDataSection()
        {
            var buff = new byte[this.DataSectionSize];
            // Only WD produces a data section; any other code returns null instead of the zeroed
            // buffer.
            if (this.Code == CommandCodeTypes.WD)
            {
                // ワードデータ書込み
                var data = BitConverter.GetBytes(this.HeadValue);
                // The int's host-order bytes are regrouped low word first, each word high byte
                // first. On a little-endian host 0x00012345 gives bytes 45 23 01 00, and so the
                // buffer 23 45 00 01.
                buff[0] = data[1];
                buff[1] = data[0];
                buff[2] = data[3];
                buff[3] = data[2];
            }
            else
            {
                // 読込みの際は返却なし
                return null;
            }

            return buff;
        }

        /// <summary>
        /// データセクションをセット
        /// </summary>
        /// <param name="data">データ配列</param>
        /// <returns>データが異常ならfalse</returns>
        public override bool SetDataSection(byte[] data)
        {
            if (this.Code == CommandCodeTypes.RD)
            {
                // ワードデータ読込み
                var tmp = new byte[4];
                // Inverse of GetDataSection: bytes 2-3 become the high word and bytes 0-1 the low
                // word. Data 23 45 00 01 gives tmp 00 01 23 45, which is reversed on a
                // little-endian host to 45 23 01 00 and read as 0x00012345. The array needs at
                // least four bytes.
                tmp[0] = data[2];
                tmp[1] = data[3];
                tmp[2] = data[0];
                tmp[3] = data[1];
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(tmp);
                }

                this.HeadValue = BitConverter.ToInt32(tmp, 0);
            }

            return true;
        }

        /// <summary>
        /// コマンド取得
        /// </summary>
        /// <returns>命令配列返却</returns>
        public override byte[] GetData()
        {
            // The frame gets a zero-length data part whatever Code is, and WriteFotter then writes
            // the footer into it.
            var buff = this.CreateCommandBuffer(0);
            this.WriteFotter(ref buff);
            return buff;
        }

        /// <summary>
        /// コマンドセット
        /// </summary>
        /// <param name="data">命令配列</param>
        /// <returns>異常ならfalse</returns>
        public override bool SetData(byte[] data)
        {
            if (!base.SetData(data))
            {
                return false;
            }

            // データスタート部分から読込み
            var pos = 6;
            // Decoding runs for every Code once the base check passes. From character 6, four
            // pairs of hex digits are read, and within each word the first pair is the low byte.
            // Characters 34120100 give value1 0x1234 and value2 0x0001, so HeadValue is
            // 0x00011234; a non-hex character makes Convert throw FormatException.
            int temp = Convert.ToInt32(Encoding.ASCII.GetString(data, pos, 1), 16);
            temp = temp << 4;
            pos++;
            temp |= Convert.ToInt32(Encoding.ASCII.GetString(data, pos, 1), 16);
            pos++;
            int temp2 = Convert.ToInt32(Encoding.ASCII.GetString(data, pos, 1), 16);
            temp2 = temp2 << 4;
            pos++;
            temp2 |= Convert.ToInt32(Encoding.ASCII.GetString(data, pos, 1), 16);

            int value1 = (temp2 << 8) | temp;
            pos++;
            temp = Convert.ToInt32(Encoding.ASCII.GetString(data, pos, 1), 16);
            temp = temp << 4;
            pos++;
            temp |= Convert.ToInt32(Encoding.ASCII.GetString(data, pos, 1), 16);
            pos++;
            temp2 = Convert.ToInt32(Encoding.ASCII.GetString(data, pos, 1), 16);
            temp2 = temp2 << 4;
            pos++;
            temp2 |= Convert.ToInt32(Encoding.ASCII.GetString(data, pos, 1), 16);

            int value2 = (temp2 << 8) | temp;
            // value2 is the high word; a high word of 0x8000 or more gives a negative HeadValue.
            this.HeadValue = ((int)value2 << 16) | value1;
            return true;
        }

        /// <summary>
        /// ダミー返答を作成
        /// </summary>
        public override void DummyResponse()
        {
        }
    }
}
