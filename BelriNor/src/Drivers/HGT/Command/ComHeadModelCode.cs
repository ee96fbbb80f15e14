/*
 * Reads a head model code from one of two single registers. The isRecv argument picks the register
 * once, in the constructor, and the address stays fixed for that instance. GetData builds a read
 * with no data characters whatever Code holds, and SetData decodes every reply the base class
 * accepts. ModelCode has a private setter, so only the decoding methods and DummyResponse change
 * it.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComHeadModelCode : CommandBase
    {
        #region"Constractor"
        public ComHeadModelCode(bool isRecv)
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;

            // 1006 / 1026
            if (isRecv)
            {
                this.FirstWordNo = this.LastWordNo = this.StartAddres = 0x03ee;
                // Both choices cover one register, so first and last word numbers share the start
                // address.
                this.RegisterCount = 1;
            }
            else
            {
                this.FirstWordNo = this.LastWordNo = this.StartAddres = 0x0402;
                this.RegisterCount = 1;
            }
        }
        #endregion

        #region //public property
        /// <summary>
        /// ヘッドのModelCode
        /// </summary>
        public int ModelCode { get; private set; }
        #endregion

        #region //public functions
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // WD maps to a write and any other code to a read, although GetData itself sends
                // no data.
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
                byte[] bytes = BitConverter.GetBytes(this.ModelCode);
                // The int's low 16 bits go out high byte first on a little-endian host; 0x1001
                // gives 10 01.
                ret[0] = bytes[1];
                ret[1] = bytes[0];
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
                if (BitConverter.IsLittleEndian) Array.Reverse(data); //ネットワークバイトオーダー
                // The reversed array is read as a signed 16-bit value, so the last two received
                // bytes from 0x8000 up give a negative code, unlike in SetData.
                ModelCode = BitConverter.ToInt16(data, 0);
            }
            return true;
        }

        /// <summary>
        /// コマンドのデータ部を返す
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            // There is no Code check, so the request never carries data characters.
            byte[] cmd = this.CreateCommandBuffer(0);
            this.WriteFotter(ref cmd);
            return cmd;
        }

        /// <summary>
        /// コマンドのデータ部を設定する
        /// </summary>
        /// <returns></returns>
        public override bool SetData(byte[] data)
        {
            if (!base.SetData(data)) return false;

            int offset = 6;

            // The first hex pair, at positions 6 and 7, is the low byte; the second, at 8 and 9,
            // is the high byte.
            byte tmph = Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //上位バイト
            tmph <<= 4;
            offset++;
            tmph |= Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //下位バイト
            offset++;
            ushort temp = Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //上位バイト
            temp <<= 4;
            offset++;
            temp |= Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //下位バイト

            // For example, "0110" gives 0x01 | (0x10 << 8) = 4097. The ushort cast keeps the code
            // within 0 to 65535.
            this.ModelCode = (ushort)(tmph | (temp << 8));

            return true;
        }

        /// <summary>
        /// ダミーレスポンスを生成する
        /// </summary>
        public override void DummyResponse()
        {
            // The dummy code comes from ComObject.Instance rather than from a fixed number in this
            // class.
            this.ModelCode = Solriro.Drivers.ComObject.Instance.GetDummyHeadModelCode();
        }
        #endregion
    }
}
