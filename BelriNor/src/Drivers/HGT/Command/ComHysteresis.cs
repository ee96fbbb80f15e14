/*
 * Reads and writes a signed 32-bit judgement hysteresis held in words 1048-1049. For WD, CodeType
 * selects a multiple-register write, and the caller-settable Hysteresis is encoded either into a
 * raw data section or into eight ASCII-hex characters of the frame. For RD, SetDataSection or
 * SetData decodes the reply back into Hysteresis. Both encodings put the low word first. Within
 * each word, the raw section puts the high byte first and the ASCII frame the low byte first.
 */
namespace BelriNor.Drivers.HGT.Command
{
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// 判定ヒステリシス値のコマンド
    /// </summary>
    [Serializable]
    public class ComHysteresis : CommandBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComHysteresis()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 1048;
            this.LastWordNo = 1049;
            this.StartAddres = 0x0418;
            this.RegisterCount = (ushort)(this.LastWordNo - this.FirstWordNo + 1);
        }

        /// <summary>
        /// ファンクションコードタイプ
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // WD writes both words with one multiple-register request; any other code reads.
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
        /// 判定ヒステリシス値
        /// </summary>
        public int Hysteresis { get; set; }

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
                var data = BitConverter.GetBytes(this.Hysteresis);
                // On a little-endian host, 30 (bytes 1E 00 00 00) becomes 00 1E 00 00: low word
                // first, each word high byte first.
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
                // Bytes 2-3 form the high word and bytes 0-1 the low word, so 00 1E 00 00 decodes
                // back to 30. At least four bytes are required.
                tmp[0] = data[2];
                tmp[1] = data[3];
                tmp[2] = data[0];
                tmp[3] = data[1];
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(tmp);
                }

                this.Hysteresis = BitConverter.ToInt32(tmp, 0);
            }

            return true;
        }

        /// <summary>
        /// コマンド取得
        /// </summary>
        /// <returns>命令配列返却</returns>
        public override byte[] GetData()
        {
            byte[] buff;

            if (this.Code == CommandCodeTypes.WD)
            {
                //// ワード書込みは全パラメータで8byte固定
                buff = this.CreateCommandBuffer(8);
                // ToString of the four host-order bytes puts dashes at indices 2, 5 and 8, which
                // the picked indices skip. On a little-endian host 30 gives 1E-00-00-00, so
                // 1E000000 is written at indices 17-24.
                var temp = BitConverter.ToString(BitConverter.GetBytes(this.Hysteresis)).ToCharArray();
                buff[17] = (byte)temp[0];
                buff[18] = (byte)temp[1];
                buff[19] = (byte)temp[3];
                buff[20] = (byte)temp[4];
                buff[21] = (byte)temp[6];
                buff[22] = (byte)temp[7];
                buff[23] = (byte)temp[9];
                buff[24] = (byte)temp[10];
            }
            else
            {
                //// ワード読込みはデータセクションが固定
                buff = this.CreateCommandBuffer(0);
            }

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

            // Only RD replies are decoded; a WD reply only passes the base check.
            if (this.Code == CommandCodeTypes.RD)
            {
                // データスタート部分から読込み
                var pos = 6;
                // This is the inverse of GetData: four hex pairs from character 6, low word first
                // and the low byte first within each word. 1E000000 gives value1 0x001E and value2
                // 0, so Hysteresis is 30.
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
                // A high word of 0x8000 or more makes the result negative.
                this.Hysteresis = ((int)value2 << 16) | value1;
            }

            return true;
        }

        /// <summary>
        /// ダミー返答を作成
        /// </summary>
        public override void DummyResponse()
        {
            // This fixed value stands in for a device reply; GetData would encode it as 1E000000.
            this.Hysteresis = 30;
        }
    }
}
