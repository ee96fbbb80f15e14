/*
 * Reads or writes an on/off flag in the single register at 0x042A: WD writes Enabled and any other
 * code reads it. GetDataSection and SetDataSection carry the flag as a binary two-byte section
 * with the value in the low byte. GetData and SetData carry it as the hex digits "01" or "00"
 * followed by two '0' fillers. When reading, any nonzero value counts as on. DummyResponse sets
 * the flag to false.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// エコ機能
    /// </summary>
    [Serializable]
    public class ComEcoMode : CommandBase
    {
        #region"Constractor"
        public ComEcoMode()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;

            // 1066
            this.FirstWordNo = this.LastWordNo = this.StartAddres = 0x042A;
            this.RegisterCount = 1;
        }
        #endregion

        #region //public property
        /// <summary>
        /// ON / OFF
        /// </summary>
        public bool Enabled { get; set; }
        #endregion

        #region //public functions
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // Only WD maps to a write; other codes read.
                if (Code == CommandCodeTypes.WD) return FunctionCodeTypes.PresetSingleRegister;
                return FunctionCodeTypes.ReadHoldingRegister;
            }
        }

        /// <summary>
        /// サブセクションのデータ取得
        /// </summary>
        /// <returns></returns>
        public override byte[] GetDataSection()
        {
            byte[] ret = new byte[DataSectionSize];

            if (this.Code == CommandCodeTypes.WD)
            {
                byte[] num = BitConverter.GetBytes(this.Enabled);
                // GetBytes on a bool gives a single byte, 1 or 0, placed in the low position, so
                // true is sent as 00 01.
                ret[1] = num[0];
            }
            else
            {
                // A read request returns null because it has no section.
                return null;
            }
            return ret;
        }

        /// <summary>
        /// サブセクションのデータ設定
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool SetDataSection(byte[] data)
        {
            if (this.Code == CommandCodeTypes.RD)
            {
                // The in-place reverse moves the last received byte to index 0, and ToBoolean
                // treats any nonzero value there as true; 00 01 reads true.
                if (BitConverter.IsLittleEndian) Array.Reverse(data); //ネットワークバイトオーダー
                this.Enabled = BitConverter.ToBoolean(data, 0);
            }
            return true;
        }

        /// <summary>
        /// コマンドのデータ部を返す
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            byte[] cmd;

            // Write
            if (this.Code == CommandCodeTypes.WD)
            {
                cmd = this.CreateCommandBuffer(4);

                //添付アドレス
                char[] ctmp = BitConverter.ToString(BitConverter.GetBytes(this.Enabled)).ToCharArray();
                // The bool's one byte becomes the text "01" or "00", and its two characters are
                // sent ahead of the '0' fillers.
                cmd[17] = (byte)ctmp[0];//最上位ビット
                cmd[18] = (byte)ctmp[1];//最下位ビット
                cmd[19] = 0x30;
                cmd[20] = 0x30;
            }
            // Read
            else
            {
                cmd = this.CreateCommandBuffer(0);
            }
            this.WriteFotter(ref cmd);

            //送信データ返し
            return cmd;
        }

        /// <summary>
        /// コマンドのデータ部を設定する
        /// </summary>
        /// <returns></returns>
        public override bool SetData(byte[] data)
        {
            // Returns false, leaving Enabled unchanged, when the base class rejects the reply.
            if (!base.SetData(data)) return false;

            if (this.Code == CommandCodeTypes.RD)
            {
                int offset = 6;

                // Two hex digits at positions 6 and 7 form the byte, and Convert.ToBoolean makes
                // any nonzero result true. Non-hex input throws FormatException.
                byte tmp = Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //上位バイト
                tmp <<= 4;
                offset++;
                tmp |= Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //下位バイト

                this.Enabled = Convert.ToBoolean(tmp); //共有用変数に代入
            }
            return true;
        }

        /// <summary>
        /// ダミーレスポンスを生成する
        /// </summary>
        public override void DummyResponse()
        {
            this.Enabled = false; //エコ機能(1066)
        }
        #endregion
    }
}
