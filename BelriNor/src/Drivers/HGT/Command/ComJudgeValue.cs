/*
 * Reads a signed 32-bit judgement value from the registers at words 1032-1033. A reply is decoded
 * into JudgeValue either from the raw data section (low word first, each word high byte first) or
 * from the ASCII-hex frame (low word first, each word low byte first). GetData sends no data
 * characters for any Code. The WD data section is built from JudgeValue, which only the two
 * decoders assign, so it carries the last value read, or 0.
 */
namespace BelriNor.Drivers.HGT.Command
{
    using System;
    using System.Text;

    /// <summary>
    /// 判定値のコマンド
    /// </summary>
    [Serializable]
    public class ComJudgeValue : CommandBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComJudgeValue()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 1032;
            this.LastWordNo = 1033;
            this.StartAddres = 0x0408;
            this.RegisterCount = (ushort)(this.LastWordNo - this.FirstWordNo + 1);
        }

        /// <summary>
        /// ファンクションコードタイプ
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // WD selects a multiple-register write; any other code reads.
                if (this.Code == CommandCodeTypes.WD)
                {
                    return FunctionCodeTypes.ForceMultipleRegisters;
                }
                else
                {
                    return FunctionCodeTypes.ReadHoldingRegister;
                }
            }
        }

        /// <summary>
        /// 判定値
        /// </summary>
        public int JudgeValue { get; private set; }

        /// <summary>
        /// データセクションを取得
        /// </summary>
        /// <returns>データセクション分の配列</returns>
        public override byte[] GetDataSection()
        {
            var buff = new byte[this.DataSectionSize];
            if (this.Code == CommandCodeTypes.WD)
            {
                // ワードデータ書込み
                var data = BitConverter.GetBytes(this.JudgeValue);
                // On a little-endian host the int's bytes are regrouped low word first, each word
                // high byte first: 0x00012345 becomes 23 45 00 01.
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
                // Inverse of GetDataSection: 23 45 00 01 gives tmp 00 01 23 45, which is reversed
                // on a little-endian host so that ToInt32 yields 0x00012345.
                tmp[0] = data[2];
                tmp[1] = data[3];
                tmp[2] = data[0];
                tmp[3] = data[1];
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(tmp);
                }

                this.JudgeValue = BitConverter.ToInt32(tmp, 0);
            }

            return true;
        }

        /// <summary>
        /// コマンド取得
        /// </summary>
        /// <returns>命令配列返却</returns>
        public override byte[] GetData()
        {
            // The frame gets a zero-length data part whatever Code is.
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
            // Runs for every Code once the base check passes. 34120100 gives value1 0x1234 and
            // value2 0x0001, so JudgeValue is 0x00011234; non-hex characters throw
            // FormatException.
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
            // A high word of 0x8000 or more gives a negative value.
            this.JudgeValue = ((int)value2 << 16) | value1;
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
