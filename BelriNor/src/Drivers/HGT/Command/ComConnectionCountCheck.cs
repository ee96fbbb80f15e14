/*
 * Reads or writes one on/off flag held in the single register at 0x0A2E. Code picks the direction:
 * WD writes UseConnectionCountCheck and any other code reads it. The flag travels in one of two
 * encodings. GetDataSection and SetDataSection carry it as a binary two-byte section, high byte
 * first. GetData and SetData carry it as ASCII hex characters inside the buffer that
 * CreateCommandBuffer returns. DummyResponse sets the flag to false without any exchange.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 本体と接続するセンサの台数を確認する
    /// </summary>
    [Serializable]
    public class ComConnectionCountCheck : CommandBase
    {
        #region"Constractor"
        public ComConnectionCountCheck()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;

            // 2606
            this.FirstWordNo = this.LastWordNo = this.StartAddres = 0x0A2E;
            // A single register is covered, which is why FirstWordNo and LastWordNo both equal the
            // start address.
            this.RegisterCount = 1;
        }
        #endregion

        #region //public property
        /// <summary>
        /// 本体と接続されるセンサの台数を確認(設定)
        /// </summary>
        public bool UseConnectionCountCheck { get; set; }
        #endregion

        #region //public functions
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // Only WD maps to a write; RD and every other code fall through to a read request.
                if (this.Code == CommandCodeTypes.WD) return FunctionCodeTypes.PresetSingleRegister;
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
                byte[] num = BitConverter.GetBytes(this.UseConnectionCountCheck);
                // BitConverter.GetBytes on a bool yields one byte, 1 or 0. It goes in the second
                // (low) byte, so true is sent as 00 01; a read returns null and carries no
                // section.
                ret[1] = num[0];
            }
            else
            {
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
                // Array.Reverse works in place, so the caller's array is left reversed. ToBoolean
                // then tests the last byte received: 00 01 becomes 01 00 and reads true, and any
                // nonzero last byte counts as true.
                if (BitConverter.IsLittleEndian) Array.Reverse(data); //ネットワークバイトオーダー
                this.UseConnectionCountCheck = BitConverter.ToBoolean(data, 0);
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
                char[] ctmp = BitConverter.ToString(BitConverter.GetBytes(this.UseConnectionCountCheck)).ToCharArray();
                // BitConverter.ToString of the single bool byte is "01" or "00", so true is sent
                // as the characters '0','1', followed by the two ASCII '0' fillers below.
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
            // If the base class rejects the reply, nothing is decoded and false is returned.
            if (!base.SetData(data)) return false;

            if (this.Code == CommandCodeTypes.RD)
            {
                int offset = 6;

                // The value is two ASCII hex digits at positions 6 and 7, high nibble first. For
                // example, "01" gives 0x01, and Convert.ToBoolean turns any nonzero byte into
                // true. A non-hex character makes Convert.ToByte throw FormatException.
                byte tmp = Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //上位バイト
                tmp <<= 4;
                offset++;
                tmp |= Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //下位バイト

                this.UseConnectionCountCheck = Convert.ToBoolean(tmp); //共有用変数に代入
            }
            return true;
        }

        /// <summary>
        /// ダミーレスポンスを生成する
        /// </summary>
        public override void DummyResponse()
        {
            this.UseConnectionCountCheck = false; //連結台数の確認（2606）
        }
        #endregion
    }
}
