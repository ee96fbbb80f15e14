/*
 * Reads or writes a 16-bit timer value in the single register at 0x04A0: WD writes DelayTimer and
 * any other code reads it. Unlike the one-byte settings, the ASCII frame carries four hex
 * characters with the low byte pair first, and SetData rebuilds the value from both pairs. The
 * binary section sends the low 16 bits high byte first. DummyResponse sets 100.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComDelayTimer : CommandBase
    {
        #region"Constractor"
        public ComDelayTimer()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;

            // 1184
            this.FirstWordNo = this.LastWordNo = this.StartAddres = 0x04A0;
            this.RegisterCount = 1;
        }
        #endregion

        #region //public property
        /// <summary>
        /// ﾃﾞｨﾚｲﾀｲﾏｰ(設定)
        /// </summary>
        public int DelayTimer { get; set; }
        #endregion

        #region //public functions
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // Only WD maps to the single-register write; every other code reads.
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
                // GetBytes on the int gives four bytes, low first on a little-endian host, and
                // only the lower two are sent. So 300 (0x012C) goes out as 01 2C, and any value
                // above 65535 loses its upper bits.
                byte[] num = BitConverter.GetBytes(DelayTimer);
                ret[0] = num[1];
                ret[1] = num[0];
            }
            else
            {
                // A read request carries no section, so null is returned.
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
                // An unsigned 16-bit read, so values of 0x8000 or above stay positive, as SetData
                // yields them.
                DelayTimer = BitConverter.ToUInt16(data, 0);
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
                char[] ctmp = BitConverter.ToString(BitConverter.GetBytes(DelayTimer)).ToCharArray();
                // ToString of the four int bytes looks like "2C-01-00-00" for 300. Indexes 0 and 1
                // hold the low byte and indexes 3 and 4 the next byte, skipping the dash at index
                // 2, so the characters sent are '2','C','0','1'.
                cmd[17] = (byte)ctmp[0];//最上位ビット
                cmd[18] = (byte)ctmp[1];//中上位ビット
                cmd[19] = (byte)ctmp[3];//中下位ビット
                cmd[20] = (byte)ctmp[4];//最下位ビット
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
            // A reply the base class rejects returns false with DelayTimer unchanged.
            if (!base.SetData(data)) return false;

            if (this.Code == CommandCodeTypes.RD)
            {
                int offset = 6;

                // The pair at positions 6 and 7 is the low byte and the pair at 8 and 9 the high
                // byte, the same order GetData writes them.
                byte tmph = Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //上位バイト
                tmph <<= 4;
                offset++;
                tmph |= Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //下位バイト
                offset++;
                ushort temp = Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //上位バイト
                temp <<= 4;
                offset++;
                temp |= Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //下位バイト

                // The shift binds before the OR, so "2C01" gives 0x2C | (0x01 << 8) = 300. The
                // ushort cast keeps the result within 0 to 65535.
                DelayTimer = (ushort)(tmph | temp << 8); //共有用変数に代入
            }
            return true;
        }

        /// <summary>
        /// ダミーレスポンスを生成する
        /// </summary>
        public override void DummyResponse()
        {
            DelayTimer = 100; //(1184)
        }
        #endregion
    }
}
