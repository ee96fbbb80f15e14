/*
 * Reads or writes a DigitTypes selection held in the single register at 0x0488, with WD writing
 * DisplayDigit and any other code reading it. The binary section sends the enum's low 16 bits high
 * byte first and reads back only the low byte. The ASCII frame sends and parses just the low byte
 * as two hex digits. SetData decodes on any code other than WD, while SetDataSection decodes only
 * on RD. DummyResponse sets Digit3.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 小数点選択
    /// </summary>
    [Serializable]
    public class ComDisplayDigit : CommandBase
    {
        #region"Constractor"
        public ComDisplayDigit()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;

            // 1160
            this.FirstWordNo = this.LastWordNo = this.StartAddres = 0x0488;
            this.RegisterCount = 1;
        }
        #endregion

        #region //public property
        /// <summary>
        /// 小数点選択(設定)
        /// </summary>
        public DigitTypes DisplayDigit { get; set; }
        #endregion

        #region //public functions
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // WD is the only write; every other code reads.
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
                // Cast through short so a value of 3 becomes the section 00 03.
                byte[] num = BitConverter.GetBytes((short)this.DisplayDigit);
                ret[0] = num[1];
                ret[1] = num[0];
            }
            else
            {
                // Reads return null because they send no section.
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
                if (BitConverter.IsLittleEndian) Array.Reverse(data); //ネットワークバイトオーダー
                // The array is reversed in place, the last two received bytes form a 16-bit value,
                // and only its low byte reaches the enum, unchecked.
                this.DisplayDigit = (DigitTypes)(byte)BitConverter.ToUInt16(data, 0);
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
                char[] ctmp = BitConverter.ToString(BitConverter.GetBytes((short)this.DisplayDigit)).ToCharArray();
                // The little-endian short gives ToString text like "03-00", so indexes 0 and 1 are
                // the low byte's hex digits. The high byte is not sent, and '0' fillers take its
                // place.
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
            // The value is decoded only for a read; a write reply leaves DisplayDigit as it is.
            if (!base.SetData(data)) return false;
            // Any code other than WD is decoded, not only RD as in SetDataSection.
            if (this.Code == CommandCodeTypes.WD) return true;

            int offset = 6;

            // Positions 6 and 7 hold the high and low hex digits; a non-hex character throws
            // FormatException.
            byte tmp = Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //上位バイト
            tmp <<= 4;
            offset++;
            tmp |= Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //下位バイト

            // The enum cast accepts any number from 0 to 255, defined member or not.
            this.DisplayDigit = (DigitTypes)tmp;//共有用変数に代入
            return true;
        }

        /// <summary>
        /// ダミーレスポンスを生成する
        /// </summary>
        public override void DummyResponse()
        {
            this.DisplayDigit = DigitTypes.Digit3; //(1160)
        }
        #endregion
    }
}
