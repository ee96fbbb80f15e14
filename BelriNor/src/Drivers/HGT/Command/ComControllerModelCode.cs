/*
 * Reads the controller's model code from the single register at 0x03EC. GetData builds a read
 * request with no data characters whatever Code holds, and SetData decodes every reply the base
 * class accepts. ModelCode has a private setter, so it changes only through SetData or
 * SetDataSection. The binary section path still encodes a WD write of the low 16 bits.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComControllerModelCode : CommandBase
    {
        #region"Constractor"
        public ComControllerModelCode()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;

            // 1004
            this.FirstWordNo = this.LastWordNo = this.StartAddres = 0x03EC;
            this.RegisterCount = 1;
        }
        #endregion

        #region //public property
        /// <summary>
        /// コントローラのModelCode
        /// </summary>
        public int ModelCode { get; private set; }
        #endregion

        #region //public functions
        protected override FunctionCodeTypes CodeType
        {
            get
            {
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
                // On a little-endian host bytes[1] and bytes[0] are the second and lowest bytes of
                // the int. The section therefore carries the low 16 bits high byte first, so
                // 0x1234 gives 12 34.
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
                // The section is reversed in place and read as a signed 16-bit value, so the last
                // two bytes received form the code. Values from 0x8000 up come out negative here,
                // unlike in SetData.
                ModelCode = (int)BitConverter.ToInt16(data, 0);
            }
            return true;
        }

        /// <summary>
        /// コマンドのデータ部を返す
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            // There is no Code check, so this frame never carries data characters.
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

            // Four hex characters are read from position 6: the first pair is the low byte and the
            // second pair the high byte.
            int offset = 6;

            byte tmph = Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //上位バイト
            tmph <<= 4;
            offset++;
            tmph |= Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //下位バイト
            offset++;
            ushort temp = Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //上位バイト
            temp <<= 4;
            offset++;
            temp |= Convert.ToByte(Encoding.ASCII.GetString(data, offset, 1), 16); //下位バイト

            // For example, "3412" gives tmph 0x34 and temp 0x12, so ModelCode becomes 0x1234
            // (4660). The result stays within 0 to 65535.
            this.ModelCode = (int)(tmph | (temp << 8));

            return true;
        }
        #endregion
    }
}
