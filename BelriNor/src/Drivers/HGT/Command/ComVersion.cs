/*
 * Reads twelve registers, 0x03F6 to 0x0401, and extracts three four-character version strings for
 * the controller, emitter and receiver. Each version sits in an eight-byte block of four
 * registers, and only the first and fourth registers of each block are used. SetDataSection works
 * on raw bytes with each register high byte first. SetData decodes the ASCII hex reply and swaps
 * the two bytes of each register back. DummyResponse sets all three versions to the same fixed
 * text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Solriro.Drivers;
using AldaTia.Logs;
using BelriNor.Drivers.HGT.Command;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComVersion : CommandBase
    {
        public ComVersion()
        {

            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;
            FirstWordNo = 0x03F6;
            LastWordNo = 0x0401;
            StartAddres = 0x03F6;
            RegisterCount = 12;
        }

        /// <summary>
        /// Gets the version of the Controller. ex) 2.10
        /// </summary>
        public string ControllerVersion { get; private set; }

        /// <summary>
        /// Gets the version of the Emitter. ex) 2.10
        /// </summary>
        public string EmitterVersion { get; private set; }

        /// <summary>
        /// Gets the version of the Receiver. ex) 2.10
        /// </summary>
        public string ReceiverVersion { get; private set; }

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
            //このコマンドでは必要なし
            return base.GetDataSection();
        }

        /// <summary>
        /// データ列の変換
        /// </summary>
        /// <param name="data">バイト配列</param>
        /// <returns>正常終了でtrue</returns>
        public override bool SetDataSection(byte[] data)
        {
            // Only a read reply is decoded; any other code leaves the three versions untouched and
            // still returns true.
            if (Code == CommandCodeTypes.RD)
            {
                var cnv = new byte[4];

                // Bytes 0-1 and 6-7 give the controller text: if they hold '2', '.', '1', '0', the
                // result is "2.10". Emitter and receiver use the same offsets plus 8 and plus 16.
                cnv[0] = data[0];
                cnv[1] = data[1];
                cnv[2] = data[6];
                cnv[3] = data[7];

                this.ControllerVersion = Encoding.ASCII.GetString(cnv);

                var cnv2 = new byte[4];
                cnv2[0] = data[8];
                cnv2[1] = data[9];
                cnv2[2] = data[14];
                cnv2[3] = data[15];

                this.EmitterVersion = Encoding.ASCII.GetString(cnv2);
                var cnv3 = new byte[4];

                cnv3[0] = data[16];
                cnv3[1] = data[17];
                cnv3[2] = data[22];
                cnv3[3] = data[23];

                this.ReceiverVersion = Encoding.ASCII.GetString(cnv3);


            }

            return true;
        }
        /// <summary>
        /// このオブジェクトが保有するデータをsslp通信データに変換
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            byte[] ret = CreateCommandBuffer(0);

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

            int readIndex = 6;

            // Everything between index 6 and the last three bytes is decoded as hex pairs, one
            // byte per pair.
            var foterIndex = data.Length - 0x03;
            var tmp = new List<byte>();

            // Each pass turns two ASCII hex characters into one byte, the first one high; a
            // non-hex character throws FormatException.
            while (readIndex < foterIndex)
            {
                var bin = Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                bin <<= 0x4;
                readIndex++;
                bin |= Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);

                tmp.Add(bin);
                readIndex++;
            }

            // In the text form each register's bytes come low byte first, so the pairs are
            // swapped: tmp[1], tmp[0], tmp[7] and tmp[6] equal bytes 0, 1, 6 and 7 of
            // SetDataSection. At least 24 decoded bytes are needed, or the indexing throws.
            var tmpVal = new byte[4];
            tmpVal[0] = tmp[1];
            tmpVal[1] = tmp[0];
            tmpVal[2] = tmp[7];
            tmpVal[3] = tmp[6];
            this.ControllerVersion = Encoding.ASCII.GetString(tmpVal);


            var tmpVal2 = new byte[4];
            tmpVal2[0] = tmp[9];
            tmpVal2[1] = tmp[8];
            tmpVal2[2] = tmp[15];
            tmpVal2[3] = tmp[14];
            this.EmitterVersion = Encoding.ASCII.GetString(tmpVal2);


            var tmpVal3 = new byte[4];
            tmpVal3[0] = tmp[17];
            tmpVal3[1] = tmp[16];
            tmpVal3[2] = tmp[23];
            tmpVal3[3] = tmp[22];
            this.ReceiverVersion = Encoding.ASCII.GetString(tmpVal3);



            return true;
        }

        #endregion
        public override void DummyResponse()
        {
            this.ControllerVersion = "1.20";
            this.ReceiverVersion = "1.20";
            this.EmitterVersion = "1.20";
        }

    }

}
