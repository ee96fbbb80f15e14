/*
 * Reads and writes a six-character ASCII label spread over words 1136-1139: characters 0-3 fill
 * words 0 and 1, word 2 is zero, and characters 4-5 fill word 3. Writing pads the label with
 * spaces to six bytes and drops anything past six. Reading rebuilds the six characters from either
 * the raw data section or the ASCII-hex frame. The two paths order bytes differently, and each
 * decoder is the inverse of its own encoder. DummyResponse takes the label from
 * ComObject.Instance.
 */
namespace BelriNor.Drivers.HGT.Command
{
    using Solriro.Drivers;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// ラベルのコマンド
    /// </summary>
    [Serializable]
    public class ComLabel : CommandBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComLabel()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 1136;
            this.LastWordNo = 1139;
            this.StartAddres = 0x0470;
            this.RegisterCount = (ushort)(this.LastWordNo - this.FirstWordNo + 1);
        }

        /// <summary>
        /// ファンクションコードタイプ
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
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
        /// ラベル
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// データセクションを取得
        /// </summary>
        /// <returns>データセクション分の配列</returns>
        public override byte[] GetDataSection()
        {
            var buff = new byte[this.DataSectionSize];

            if (this.Code == CommandCodeTypes.WD)
            {
                // Encoding.ASCII replaces characters outside ASCII with '?' and throws
                // ArgumentNullException for a null Label.
                var data = Encoding.ASCII.GetBytes(this.Label).ToList();
                if (data.Count < 6)
                {
                    // ラベルが6バイトに満たないものは半角スペースで調整
                    for (int i = data.Count; i < 6; i++)
                    {
                        data.Add((byte)DecodeOfAscii.Space);
                    }
                }

                // The layout is c2 c3 c0 c1 0 0 c4 c5, so ABCDEF becomes CDAB, two zero bytes,
                // then EF.
                buff[0] = data[2];
                buff[1] = data[3];
                buff[2] = data[0];
                buff[3] = data[1];
                buff[4] = 0;
                buff[5] = 0;
                buff[6] = data[4];
                buff[7] = data[5];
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
                var tmp = new byte[6];
                // Inverse of GetDataSection: bytes 4-5 are skipped, so CDAB, zeros, EF reads back
                // as ABCDEF. The array needs at least eight bytes.
                tmp[0] = data[2];
                tmp[1] = data[3];
                tmp[2] = data[0];
                tmp[3] = data[1];
                tmp[4] = data[6];
                tmp[5] = data[7];
                this.Label = Encoding.ASCII.GetString(tmp);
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
                //// ワード書込みは全パラメータで16byte固定
                buff = this.CreateCommandBuffer(16);
                var data = Encoding.ASCII.GetBytes(this.Label).ToList();
                if (data.Count < 6)
                {
                    // ラベルが6バイトに満たないものは半角スペースで調整
                    for (int i = data.Count; i < 6; i++)
                    {
                        data.Add((byte)DecodeOfAscii.Space);
                    }
                }

                var tmp = new byte[8];
                // Here each word's characters are reversed. ABCDEF gives bytes 44 43 42 41 00 00
                // 46 45, the ASCII codes of D C B A, two zeros, then F E.
                tmp[0] = data[3];
                tmp[1] = data[2];
                tmp[2] = data[1];
                tmp[3] = data[0];
                tmp[4] = 0;
                tmp[5] = 0;
                tmp[6] = data[5];
                tmp[7] = data[4];
                for (int i = 0; i < tmp.Length; i++)
                {
                    // The byte is widened to a short so that GetBytes yields two bytes, the first
                    // of which on a little-endian host is the byte itself. Characters 0 and 1 of
                    // ToString are then its two hex digits: 0x44 gives 44-00, and 44 is written.
                    var temp = BitConverter.ToString(BitConverter.GetBytes((short)tmp[i])).ToCharArray();
                    buff[17 + (i * 2)] = (byte)temp[0];
                    buff[17 + (i * 2) + 1] = (byte)temp[1];
                }
            }
            else
            {
                // ワード読込みはデータセクションが固定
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
                // Every hex pair from character 6 up to three characters before the end is
                // collected; those last three characters are not parsed.
                var loopEnd = data.Length - 3;
                var values = new List<byte>();
                for (; pos < loopEnd; pos++)
                {
                    byte temp = Convert.ToByte(Encoding.ASCII.GetString(data, pos, 1), 16);
                    temp = (byte)(temp << 4);
                    pos++;
                    temp |= Convert.ToByte(Encoding.ASCII.GetString(data, pos, 1), 16);
                    values.Add(temp);
                }

                var tmp = new byte[6];
                // Inverse of GetData's order: bytes 44 43 42 41 00 00 46 45 give ABCDEF. Fewer
                // than eight parsed pairs makes the list index throw ArgumentOutOfRangeException.
                tmp[0] = values[3];
                tmp[1] = values[2];
                tmp[2] = values[1];
                tmp[3] = values[0];
                tmp[4] = values[7];
                tmp[5] = values[6];
                this.Label = Encoding.ASCII.GetString(tmp);
            }

            return true;
        }

        /// <summary>
        /// ダミー返答を作成
        /// </summary>
        public override void DummyResponse()
        {
            // The label comes from ComObject.Instance, not from a decoded reply.
            this.Label = ComObject.Instance.GetLabel();
        }
    }
}
