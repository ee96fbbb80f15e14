/*
 * Reads or writes an InputFunctions setting in the single register at 0x047E, where WD writes
 * ExternalInput and any other code reads it. The binary section path sends the enum's low 16 bits
 * high byte first and reads back only the low byte. The ASCII path sends and parses just the low
 * byte as two hex digits padded with '0'. Neither path checks that a decoded number is a defined
 * member. DummyResponse sets PRT.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComExternalInput : CommandBase
    {
        #region"Constractor"
        public ComExternalInput()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;

            // 1150
            this.FirstWordNo = this.LastWordNo = this.StartAddres = 0x047E;
            this.RegisterCount = 1;
        }
        #endregion

        #region //public property
        /// <summary>
        /// 外部入力(設定)
        /// </summary>
        public InputFunctions ExternalInput { get; set; }
        #endregion

        #region //public functions
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // WD alone is a write; every other code reads.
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
                // Cast through short so the section has two bytes, high first; a value of 4
                // becomes 00 04.
                byte[] num = BitConverter.GetBytes((short)this.ExternalInput);
                ret[0] = num[1];
                ret[1] = num[0];
            }
            else
            {
                // A read carries no section and returns null.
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
                // After the in-place reverse, the last two received bytes form a 16-bit value, and
                // its low byte alone is cast to the enum.
                this.ExternalInput=(InputFunctions)(byte)BitConverter.ToUInt16(data, 0);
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
                char[] ctmp = BitConverter.ToString(BitConverter.GetBytes((short)this.ExternalInput)).ToCharArray();
                // On a little-endian host ToString gives text like "04-00", so indexes 0 and 1 are
                // the low byte in hex. The high byte is left out and the '0' fillers follow.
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
            // A rejected reply returns false before any decoding.
            if (!base.SetData(data)) return false;

            if (this.Code == CommandCodeTypes.RD)
            {
                int offset = 6;

                // Positions 6 and 7 are the high and low hex digits; a non-hex character throws
                // FormatException.
                byte tmp = Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //上位バイト
                tmp <<= 4;
                offset++;
                tmp |= Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //下位バイト

                this.ExternalInput = (InputFunctions)tmp;
            }
            return true;
        }

        /// <summary>
        /// ダミーレスポンスを生成する
        /// </summary>
        public override void DummyResponse()
        {
            ExternalInput = InputFunctions.PRT; //外部信号(入力)(1150）
        }
        #endregion
    }
}
