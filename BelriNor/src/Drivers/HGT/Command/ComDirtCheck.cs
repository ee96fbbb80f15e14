/*
 * Reads or writes a DirtyCheckTypes setting in the single register at 0x0A00: WD writes DirtCheck
 * and any other code reads it. GetDataSection and SetDataSection use two binary bytes, high byte
 * first. GetData and SetData use two ASCII hex digits padded with '0' characters. Only the low
 * byte of the enum's number is kept when reading back and on the ASCII path. DummyResponse sets
 * Low.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// ﾀﾞｰﾄﾁｪｯｸ設定
    /// </summary>
    [Serializable]
    public class ComDirtCheck : CommandBase
    {
        #region"Constractor"
        public ComDirtCheck()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;

            // 2560
            this.FirstWordNo = this.LastWordNo = this.StartAddres = 0x0A00;
            this.RegisterCount = 1;
        }
        #endregion

        #region //public property
        /// <summary>
        /// ﾀﾞｰﾄﾁｪｯｸ設定(設定)
        /// </summary>
        public DirtyCheckTypes DirtCheck { get; set; }
        #endregion

        #region //public functions
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // WD alone selects the write function; all other codes read.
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
                // Cast through short so the section is two bytes; a value of 1 becomes 00 01.
                byte[] num = BitConverter.GetBytes((short)this.DirtCheck);
                ret[0] = num[1];
                ret[1] = num[0];
            }
            else
            {
                // A read request returns null because it sends no section.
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
                // The in-place reverse makes the last two received bytes a 16-bit value, and only
                // its low byte is kept. The cast then accepts any number, defined member or not.
                this.DirtCheck = (DirtyCheckTypes)(byte)BitConverter.ToUInt16(data, 0);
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
                char[] ctmp = BitConverter.ToString(BitConverter.GetBytes((short)this.DirtCheck)).ToCharArray();
                // With a little-endian short, ToString gives text like "01-00", so indexes 0 and 1
                // are the low byte's hex digits. The high byte is replaced by the '0' fillers.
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
            // A rejected reply returns false and DirtCheck keeps its value.
            if (!base.SetData(data)) return false;

            if (this.Code == CommandCodeTypes.RD)
            {
                int offset = 6;

                // Positions 6 and 7 are the high and low hex digits of the byte. Non-hex input
                // throws FormatException.
                byte tmp = Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //上位バイト
                tmp <<= 4;
                offset++;
                tmp |= Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //下位バイト

                // The enum cast does not validate the number.
                this.DirtCheck = (DirtyCheckTypes)tmp; //共有用変数に代入
            }
            return true;
        }

        /// <summary>
        /// ダミーレスポンスを生成する
        /// </summary>
        public override void DummyResponse()
        {
            this.DirtCheck = DirtyCheckTypes.Low; //(2560)
        }
        #endregion
    }
}
