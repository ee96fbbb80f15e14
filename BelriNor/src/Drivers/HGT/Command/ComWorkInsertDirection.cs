/*
 * Reads the one-register work insertion direction at 0x0A34, and in ASCII form can also write it.
 * SetDataSection reads the raw register as a big-endian 16-bit value, and SetData takes the first
 * ASCII hex pair of the reply; both cast the number to WorkInsertDirections. CodeType reports a
 * read for every Code, while GetData adds a four-character payload only when Code is WD.
 */
using System;
using System.Linq;
using System.Text;
using Solriro.Drivers;
using AldaTia.Logs;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComWorkInsertDirection : CommandBase
    {

        public ComWorkInsertDirection()
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;
            FirstWordNo = 0x0A34; //2612
            LastWordNo = 0x0A34;
            StartAddres = 0x0A34;
            RegisterCount = 0x01;
        }


        /// <summary>
        /// ワーク挿入方向
        /// </summary>
        public WorkInsertDirections ControllerWorkDirections { get; set; }

        #region Overrides of CommandBase

        /// <summary>
        /// 機能コード
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                return FunctionCodeTypes.ReadHoldingRegister;
            }
        }

        /// <summary>
        /// データ列の作成
        /// </summary>
        /// <returns>バイト配列</returns>
        public override byte[] GetDataSection()
        {
            // Defers entirely to CommandBase for the byte section.
            return base.GetDataSection();
        }

        /// <summary>
        /// データ列の変換
        /// </summary>
        /// <param name="data">バイト配列</param>
        /// <returns>正常終了でtrue</returns>
        public override bool SetDataSection(byte[] data)
        {
            if (Code == CommandCodeTypes.RD)
            {
                // Reverses the passed array in place on a little-endian host. For a two-byte
                // section {0x00, 0x01}, ToInt16 then reads 1.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(data);
                }
                this.ControllerWorkDirections = (WorkInsertDirections)BitConverter.ToInt16(data, 0);

            }

            return true;
        }
        /// <summary>
        /// このオブジェクトが保有するデータをsslp通信データに変換
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            byte[] ret;

            if (Code == CommandCodeTypes.WD)
            {
                ret = CreateCommandBuffer(4);
                // Direction value 1 gives "01-00". Its first two characters go to 0x11-0x12, and
                // 0x30 (ASCII '0') fills 0x13-0x14, so the payload is "0100": low byte first, with
                // the high byte forced to zero.
                var val = BitConverter.ToString(BitConverter.GetBytes((short)(byte)this.ControllerWorkDirections)).ToCharArray();
                ret[0x11] = (byte)val[0];
                ret[0x12] = (byte)val[1];
                ret[0x13] = 0x30;
                ret[0x14] = 0x30;
            }
            else
            {
                ret = CreateCommandBuffer(0);
            }
            WriteFotter(ref ret);
            return ret;
        }
        /// <summary>
        /// 入力した値を保持します
        /// </summary>
        /// <param name="data"></param>
        public override bool SetData(byte[] data)
        {
            if (!base.SetData(data))
            {
                return false;
            }

            if (Code == CommandCodeTypes.RD)
            {
                int readIndex = 6;

                // Only the first hex pair is read, so the direction is limited to one byte; "01"
                // gives 1.
                var tmp1 = Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                tmp1 <<= 0x4;
                readIndex++;
                tmp1 |= Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);

                this.ControllerWorkDirections = (WorkInsertDirections)tmp1;

            }

            return true;
        }

        #endregion
        public override void DummyResponse()
        {
            // Simulated replies always report Top.
            this.ControllerWorkDirections = WorkInsertDirections.Top;
        }
    }

}
