/*
 * Reads or writes a 32-bit threshold stored in two consecutive registers; the constructor flag
 * chooses the pair at 0x0412 or the pair at 0x0410. The raw byte form (GetDataSection,
 * SetDataSection) puts the lower word first and keeps each register high byte first. The ASCII
 * form (GetData, SetData) writes and reads the four bytes lowest first. Both forms round-trip the
 * same integer. Code decides whether a payload is built and whether replies are decoded.
 * DummyResponse returns a fixed value for each register pair.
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
    public class ComThreshold : CommandBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isHighValue">閾値の場合、true 感度閾値の場合、false</param>
        public ComThreshold(bool isHighValue)
        {

            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;
            if (isHighValue)
            {
                FirstWordNo = 0x0412;  //1042
                LastWordNo = 0x0413;
                StartAddres = 0x0412;
            }
            else
            {
                FirstWordNo = 0x0410;  //1040
                LastWordNo = 0x0411;
                StartAddres = 0x0410;
            }
            RegisterCount = 2;
        }

        /// <summary>
        /// Sets nothing, so the word numbers and register count keep whatever CommandBase gives
        /// them.
        /// </summary>
        public ComThreshold()
        {
        }
        /// <summary>
        /// 閾値
        /// </summary>
        public int ThresholdValue { get; set; }

        #region Overrides of CommandBase

        /// <summary>
        /// 機能コード
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // Writes use the multiple-register function because the value spans two registers;
                // every other code reads.
                return Code == CommandCodeTypes.WD ? FunctionCodeTypes.ForceMultipleRegisters : FunctionCodeTypes.ReadHoldingRegister;
            }
        }

        /// <summary>
        /// データ列の作成
        /// </summary>
        /// <returns>バイト配列</returns>
        public override byte[] GetDataSection()
        {
            var ret = new byte[DataSectionSize];

            if (Code == CommandCodeTypes.WD)
            {
                // On a little-endian host, 0x00012345 gives wkBytes {45 23 01 00} and the section
                // {23 45 00 01}: the lower word 0x2345 comes first, and each word is high byte
                // first.
                var wkBytes = BitConverter.GetBytes(ThresholdValue);

                ret[0] = wkBytes[1];
                ret[1] = wkBytes[0];
                ret[2] = wkBytes[3];
                ret[3] = wkBytes[2];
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
                // This is the inverse of GetDataSection. {23 45 00 01} is regrouped to {00 01 23
                // 45}, reversed on a little-endian host to {45 23 01 00}, and read as 0x00012345.
                var wkBytes = new byte[4];

                wkBytes[0] = data[2];
                wkBytes[1] = data[3];
                wkBytes[2] = data[0];
                wkBytes[3] = data[1];

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(wkBytes);
                }

                ThresholdValue = BitConverter.ToInt32(wkBytes, 0);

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
                ret = CreateCommandBuffer(8);

                // BitConverter.ToString gives "45-23-01-00" for 0x00012345 on a little-endian
                // host. Characters 0, 1, 3, 4, 6, 7, 9 and 10 skip the dashes, so "45230100" fills
                // the eight positions from 0x11, matching the count passed to CreateCommandBuffer.
                char[] val = BitConverter.ToString(BitConverter.GetBytes(ThresholdValue)).ToCharArray();
                ret[0x11] = (byte)val[0];
                ret[0x12] = (byte)val[1];
                ret[0x13] = (byte)val[3];
                ret[0x14] = (byte)val[4];
                ret[0x15] = (byte)val[6];
                ret[0x16] = (byte)val[7];
                ret[0x17] = (byte)val[9];
                ret[0x18] = (byte)val[10];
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


                // The payload text from index 6 holds four hex pairs, lowest byte first.
                // "45230100" gives high = 0x23 << 8 | 0x45 = 0x2345 and low = 0x0001, so
                // ThresholdValue = 0x00012345. A top byte of 0x80 or more makes the final shift
                // set the sign bit, which gives a negative int.
                int highUp = Convert.ToInt32(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                highUp <<= 0x4;
                readIndex++;
                highUp |= Convert.ToInt32(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                readIndex++;
                int highLow = Convert.ToInt32(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                highLow <<= 0x4;
                readIndex++;
                highLow |= Convert.ToInt32(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                int high = (highLow << 0x8 | highUp);

                readIndex++;
                int lowUp = Convert.ToInt32(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                lowUp <<= 0x4;
                readIndex++;
                lowUp |= Convert.ToInt32(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                readIndex++;
                int lowLow = Convert.ToInt32(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                lowLow <<= 0x4;
                readIndex++;
                lowLow |= Convert.ToInt32(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                int low = (lowLow << 0x8 | lowUp);
                ThresholdValue = (low << 0x10 | high);
            }
            return true;
        }

        #endregion


        public override void DummyResponse()
        {
            // The 0x0410 pair gets 10000; every other FirstWordNo, including 0x0412, gets 50000.
            if (FirstWordNo == 0x0410)
            {
                ThresholdValue = 10000;
            }
            else
            {
                ThresholdValue = 50000;
            }
        }

    }
}
