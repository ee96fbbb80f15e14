/*
 * Reads the one-register judgement state at word 0x0B88 as a ThresInfo value, and can also encode
 * it as bytes. Two encodings are handled. GetDataSection and SetDataSection work on raw bytes with
 * the register's high byte first. GetData and SetData build a request buffer and parse a reply
 * whose payload is ASCII hex starting at index 6. DummyResponse fills the property without any
 * exchange.
 */
using System;
using System.Linq;
using System.Text;
using Solriro.Drivers;
using AldaTia.Logs;
using BelriNor.Drivers.HGT.Command;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComThresInfo : CommandBase
    {
        public ComThresInfo()
        {

            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;
            FirstWordNo = 0x0B88; //2952
            LastWordNo = 0x0B88;
            StartAddres = 0x0B88;
            RegisterCount = 1;
        }

        /// <summary>
        /// 判定状態
        /// </summary>
        public ThresInfo ThresInfo { get; set; }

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
            var ret = new byte[DataSectionSize];

            // Only a write has a payload, and any other code returns null. On a little-endian
            // host, ThresInfo value 2 gives wkBytes {0x02, 0x00} and the section {0x00, 0x02},
            // high byte first.
            if (Code == CommandCodeTypes.WD)
            {
                var wkBytes = BitConverter.GetBytes((short)(byte)this.ThresInfo);
                ret[0] = wkBytes[1];
                ret[1] = wkBytes[0];
            }
            else
            {
                return null;
            }

            return ret;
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
                // The passed array is reversed in place. For a two-byte section, {0x00, 0x02}
                // becomes {0x02, 0x00}, which ToInt16 reads as 2 on a little-endian host.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(data);
                }
                this.ThresInfo = (ThresInfo)BitConverter.ToInt16(data, 0);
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

            // Two ASCII hex characters form one byte, the first one high: "1A" gives 0x1A. A
            // non-hex character makes Convert.ToByte throw FormatException.
            var thresInfoVal = Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);
            thresInfoVal <<= 0x4;
            readIndex++;
            thresInfoVal |= Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);

            this.ThresInfo = (ThresInfo)(thresInfoVal);

            return true;
        }

        #endregion

        public override void DummyResponse()
        {
            this.ThresInfo = (ThresInfo)UniqueRandomArray(0, 4, 1).ToArray()[0];
            // Non and Unknown are replaced with Go, so the simulated state is never either of
            // them.
            if (this.ThresInfo == BelriNor.Drivers.HGT.Command.ThresInfo.Non || this.ThresInfo == BelriNor.Drivers.HGT.Command.ThresInfo.Unknown)
            {
                this.ThresInfo = BelriNor.Drivers.HGT.Command.ThresInfo.Go;
            }
        }

    }
}
