/*
 * Reads or writes a byte-sized setting in the single register at 0x09F4: WD writes DesicionFilter
 * and any other code reads it. The value moves either as a binary two-byte section, high byte
 * first, through GetDataSection and SetDataSection, or as ASCII hex characters in the frame that
 * GetData builds and SetData parses. Because the property is a byte, only one byte is kept on each
 * path. DummyResponse sets 9.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComDecisionFilter : CommandBase
    {
        #region"Constractor"
        public ComDecisionFilter()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;

            // 2548
            this.FirstWordNo = this.LastWordNo = this.StartAddres = 0x09F4;
            this.RegisterCount = 1;
        }
        #endregion

        #region //public property
        /// <summary>
        /// 判断フィルター(設定)
        /// </summary>
        public byte DesicionFilter { get; set; }
        #endregion

        #region //public functions
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // WD alone selects the single-register write; every other code reads.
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
                // Widening to ushort gives the section two bytes whose high one is 0, so 9 goes
                // out as 00 09.
                byte[] num = BitConverter.GetBytes((ushort)this.DesicionFilter);
                ret[0] = num[1];
                ret[1] = num[0];
            }
            else
            {
                // A read carries no section, so null is returned instead of the zeroed buffer.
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
                // After the in-place reverse, the last two bytes received form a 16-bit value and
                // the cast keeps only its low byte. For example, 01 05 yields 5.
                this.DesicionFilter = (byte)BitConverter.ToUInt16(data, 0);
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
                char[] ctmp = BitConverter.ToString(BitConverter.GetBytes((ushort)this.DesicionFilter)).ToCharArray();
                // On a little-endian host ToString of the two ushort bytes reads like "09-00", so
                // characters 0 and 1 are the low byte in hex. The high byte is replaced by the '0'
                // fillers at 19 and 20.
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
            // A reply the base class rejects returns false before any decoding.
            if (!base.SetData(data)) return false;

            if (this.Code == CommandCodeTypes.RD)
            {
                int offset = 6;

                // Only the two hex digits at positions 6 and 7 are read, high nibble first, so
                // "19" gives 0x19 = 25. A non-hex character throws FormatException.
                byte tmp = Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //上位バイト
                tmp <<= 4;
                offset++;
                tmp |= Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //下位バイト

                this.DesicionFilter = tmp;
            }
            return true;
        }

        /// <summary>
        /// ダミーレスポンスを生成する
        /// </summary>
        public override void DummyResponse()
        {
            this.DesicionFilter = (byte)9; //(2548)
        }
        #endregion
    }
}
