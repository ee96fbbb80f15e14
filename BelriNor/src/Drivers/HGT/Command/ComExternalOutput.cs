/*
 * Reads or writes an OutputFunctions setting in the single register at 0x0480: WD writes
 * ExternalOutput and any other code reads it. GetDataSection and SetDataSection use two binary
 * bytes, high byte first, keeping only the low byte on the way back. GetData and SetData use two
 * ASCII hex digits for the low byte, padded with '0' characters. Decoded numbers are cast to the
 * enum unchecked. DummyResponse sets Val3.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComExternalOutput : CommandBase
    {
        #region"Constractor"
        public ComExternalOutput()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;

            // 1152
            this.FirstWordNo = this.LastWordNo = this.StartAddres = 0x0480;
            this.RegisterCount = 1;
        }
        #endregion

        #region //public property
        /// <summary>
        /// 外部信号(設定)
        /// </summary>
        public OutputFunctions ExternalOutput { get; set; }
        #endregion

        #region //public functions
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // Only WD selects the single-register write; all other codes read.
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
                // The enum goes through short; a value of 3 becomes the section 00 03.
                byte[] num = BitConverter.GetBytes((short)this.ExternalOutput);
                ret[0] = num[1];
                ret[1] = num[0];
            }
            else
            {
                // Reads return null because no section is sent.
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
                // and only its low byte is cast to the enum.
                this.ExternalOutput=(OutputFunctions)(byte)BitConverter.ToUInt16(data, 0);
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
                char[] ctmp = BitConverter.ToString(BitConverter.GetBytes((short)this.ExternalOutput)).ToCharArray();
                // ToString of the little-endian short reads like "03-00", so characters 0 and 1
                // carry the low byte. The high byte is replaced by the '0' fillers.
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
            // Returns false and skips decoding when the base class rejects the reply.
            if (!base.SetData(data)) return false;

            if (this.Code == CommandCodeTypes.RD)
            {
                int offset = 6;

                // The byte is built from the hex digits at positions 6 and 7, high nibble first.
                // Non-hex input throws FormatException.
                byte tmp = Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //上位バイト
                tmp <<= 4;
                offset++;
                tmp |= Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //下位バイト

                this.ExternalOutput = (OutputFunctions)tmp;//共有用変数に代入
            }
            return true;
        }

        /// <summary>
        /// ダミーレスポンスを生成する
        /// </summary>
        public override void DummyResponse()
        {
            ExternalOutput = OutputFunctions.Val3; //外部信号(出力)（1152)
        }
        #endregion
    }
}
