/*
 * Reads or writes a DelayTimerTypes selection in the single register at 0x049E, where WD writes
 * DelayTimerSelection and any other code reads it. The binary section path sends the enum's low 16
 * bits high byte first and reads back only the low byte. The ASCII path sends and parses just the
 * low byte as two hex digits. DummyResponse sets Off.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// ﾃﾞｨﾚｲﾀｲﾏｰ選択
    /// </summary>
    [Serializable]
    public class ComDelayTimerSelection : CommandBase
    {
        #region"Constractor"
        public ComDelayTimerSelection()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;

            // 1182
            this.FirstWordNo = this.LastWordNo = this.StartAddres = 0x049e;
            this.RegisterCount = 1;
        }
        #endregion

        #region //public property
        /// <summary>
        /// ﾃﾞｨﾚｲﾀｲﾏｰ選択(設定)
        /// </summary>
        public DelayTimerTypes DelayTimerSelection { get; set; }
        #endregion

        #region //public functions
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // Only WD is a write; RD and any other code read.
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
                // The enum goes through short, so a value of 2 becomes the section 00 02.
                byte[] num = BitConverter.GetBytes((short)this.DelayTimerSelection);
                ret[0] = num[1];
                ret[1] = num[0];
            }
            else
            {
                // A read has no section and returns null.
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
                // After the in-place reverse the last two received bytes form a 16-bit value, and
                // only its low byte is kept. The enum cast checks nothing, so an undefined number
                // passes through as it is.
                this.DelayTimerSelection = (DelayTimerTypes)(byte)BitConverter.ToUInt16(data, 0);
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
                char[] ctmp = BitConverter.ToString(BitConverter.GetBytes((short)this.DelayTimerSelection)).ToCharArray();
                // ToString of the little-endian short reads like "02-00", so characters 0 and 1
                // are the low byte in hex. The high byte is dropped in favour of the '0' fillers.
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
            // Returns false without decoding when the base class rejects the reply.
            if (!base.SetData(data)) return false;

            if (this.Code == CommandCodeTypes.RD)
            {
                int offset = 6;

                // Two hex digits at positions 6 and 7, high nibble first, form the byte. A non-hex
                // character throws FormatException.
                byte tmp = Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //上位バイト
                tmp <<= 4;
                offset++;
                tmp |= Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //下位バイト

                // The byte is cast to the enum without checking that it names a defined member.
                this.DelayTimerSelection = (DelayTimerTypes)tmp;//共有用変数に代入
            }
            return true;
        }

        /// <summary>
        /// ダミーレスポンスを生成する
        /// </summary>
        public override void DummyResponse()
        {
            DelayTimerSelection = DelayTimerTypes.Off; //(1182)
        }
        #endregion
    }
}
