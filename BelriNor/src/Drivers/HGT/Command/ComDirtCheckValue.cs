/*
 * Reads or writes a numeric setting in the single register at 0x0A02, WD writing DirtCheckValue
 * and any other code reading it. The two encodings differ in range. The binary section sends and
 * reads a signed 16-bit value. The ASCII frame holds one byte as two hex digits, so GetData drops
 * everything above the low 8 bits and SetData yields 0 to 255. DummyResponse sets 55.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComDirtCheckValue : CommandBase
    {
        #region"Constractor"
        public ComDirtCheckValue()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;

            // 2562
            this.FirstWordNo = this.LastWordNo = this.StartAddres = 0x0A02;
            this.RegisterCount = 1;
        }
        #endregion

        #region //public property
        /// <summary>
        /// 値の取得(設定)
        /// </summary>
        public int DirtCheckValue { get; set; }
        #endregion

        #region //public functions
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // Only WD writes; any other code reads.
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
                // On a little-endian host num[1] and num[0] are the int's second and lowest bytes,
                // so 55 is sent as 00 37.
                byte[] num = BitConverter.GetBytes(DirtCheckValue);
                ret[0] = num[1];
                ret[1] = num[0];
            }
            else
            {
                // A read request has no section, so null is returned.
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
                // The reversed array is read as a signed 16-bit value from the last two received
                // bytes, so FF FE gives -2.
                DirtCheckValue = BitConverter.ToInt16(data, 0);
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
                char[] ctmp = BitConverter.ToString(BitConverter.GetBytes((short)(byte)DirtCheckValue)).ToCharArray();
                // The byte cast keeps only the low 8 bits before the value is widened to short. So
                // 300 is sent as 0x2C: ToString gives "2C-00", and the characters '2','C' are
                // followed by the '0' fillers.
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

                // Only the two hex digits at positions 6 and 7 are read, so the result lies
                // between 0 and 255; "37" gives 55.
                byte tmph = Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //上位バイト
                tmph <<= 4;
                offset++;
                tmph |= Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //下位バイト

                DirtCheckValue = (int)tmph; //共有用変数に代入
            }
            return true;
        }

        /// <summary>
        /// ダミーレスポンスを生成する
        /// </summary>
        public override void DummyResponse()
        {
            this.DirtCheckValue = 55; //(2562)
        }
        #endregion
    }
}
