/*
 * Reads or writes a byte-sized level held in the single register at 0x09F2, with WD writing
 * DesicionLevel and any other code reading it. GetDataSection and SetDataSection carry it as two
 * binary bytes, high byte first. GetData and SetData carry it as two ASCII hex digits padded with
 * '0' characters. Each path keeps just one byte of the value. DummyResponse sets 25 without any
 * exchange.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComDecisionLevel : CommandBase
    {
        #region"Constractor"
        public ComDecisionLevel()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;

            // 2546
            this.FirstWordNo = this.LastWordNo = this.StartAddres = 0x09F2;
            this.RegisterCount = 1;
        }
        #endregion

        #region //public property
        /// <summary>
        /// 判定
        /// </summary>
        public byte DesicionLevel { get; set; }
        #endregion

        #region //public functions
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // Only WD is treated as a write; RD and any other code produce a read request.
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
                // The ushort widening makes the high section byte 0, so 25 is sent as 00 19.
                byte[] bytes = BitConverter.GetBytes((ushort)this.DesicionLevel);
                ret[0] = bytes[1];
                ret[1] = bytes[0];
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
                // The array is reversed in place, making the last two received bytes a 16-bit
                // value, and the byte cast drops its upper half, so 00 19 reads as 25.
                this.DesicionLevel = (byte)BitConverter.ToUInt16(data, 0);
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
                char[] ctmp = BitConverter.ToString(BitConverter.GetBytes((ushort)this.DesicionLevel)).ToCharArray();
                // ToString of the little-endian ushort bytes looks like "19-00", so indexes 0 and
                // 1 hold the low byte as hex. The high byte is not sent, and '0' fillers take its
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
            // Decoding is skipped and false returned when the base class rejects the reply.
            if (!base.SetData(data)) return false;

            if (this.Code == CommandCodeTypes.RD)
            {
                int offset = 6;

                // Positions 6 and 7 hold the high and low hex digits, so "19" gives 25. A non-hex
                // character throws FormatException.
                byte tmp = Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //上位バイト
                tmp <<= 4;
                offset++;
                tmp |= Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //下位バイト

                this.DesicionLevel = tmp;
            }
            return true;
        }

        /// <summary>
        /// ダミーレスポンスを生成する
        /// </summary>
        public override void DummyResponse()
        {
            DesicionLevel = (byte)25; //(2546)
        }
        #endregion
    }
}
