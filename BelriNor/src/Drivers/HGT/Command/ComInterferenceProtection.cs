/*
 * Reads and writes an on/off interference-protection setting held in the single register at word
 * 2552. For WD the bool is encoded as the register's low byte, 1 or 0, either in the raw data
 * section or in four ASCII-hex characters of the frame. For RD, SetDataSection or SetData turns a
 * nonzero byte back into true. DummyResponse reports the setting as off.
 */
namespace BelriNor.Drivers.HGT.Command
{
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// 干渉対策機能のコマンド
    /// </summary>
    [Serializable]
    public class ComInterferenceProtection : CommandBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComInterferenceProtection()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 2552;
            this.LastWordNo = 2552;
            this.StartAddres = 0x09F8;
            this.RegisterCount = (ushort)(this.LastWordNo - this.FirstWordNo + 1);
        }

        /// <summary>
        /// ファンクションコードタイプ
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // WD selects a single-register preset; any other code reads.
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
        /// 干渉対策機能
        /// </summary>
        public bool InterferenceProtect { get; set; }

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
                var data = BitConverter.GetBytes(this.InterferenceProtect);
                // GetBytes of a bool yields one byte, 1 or 0. It goes in as the word's low byte,
                // and buff[0] stays 0 as the high byte.
                buff[1] = data[0];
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
                if (BitConverter.IsLittleEndian)
                {
                    // The caller's array is reversed in place on a little-endian host, so for a
                    // two-byte word index 0 then holds the low byte. Any nonzero value there reads
                    // as true.
                    Array.Reverse(data);
                }

                this.InterferenceProtect = BitConverter.ToBoolean(data, 0);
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
                //// ワード書込みは全パラメータで4byte固定
                buff = this.CreateCommandBuffer(4);
                // The single byte gives the hex pair 01 or 00. The two 0x30 bytes are ASCII zeros
                // for the other byte, so true is sent as 0100.
                var temp = BitConverter.ToString(BitConverter.GetBytes(this.InterferenceProtect)).ToCharArray();
                buff[17] = (byte)temp[0];
                buff[18] = (byte)temp[1];
                buff[19] = (byte)0x30;
                buff[20] = (byte)0x30;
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

            if (this.Code == CommandCodeTypes.RD)
            {
                // データスタート部分から読込み
                var pos = 6;
                // Only the first hex pair is decoded: 0100 gives 0x01 and so true, and the next
                // pair is ignored.
                byte temp = Convert.ToByte(Encoding.ASCII.GetString(data, pos, 1), 16);
                temp = (byte)(temp << 4);
                pos++;
                temp |= Convert.ToByte(Encoding.ASCII.GetString(data, pos, 1), 16);

                this.InterferenceProtect = Convert.ToBoolean(temp);
            }

            return true;
        }

        /// <summary>
        /// ダミー返答を作成
        /// </summary>
        public override void DummyResponse()
        {
            this.InterferenceProtect = false;
        }
    }
}
