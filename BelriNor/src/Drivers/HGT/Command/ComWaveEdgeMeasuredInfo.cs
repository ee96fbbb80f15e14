/*
 * Reads the 22 registers from 0x0B4A to 0x0B5F, which hold edge detection results. First comes one
 * status byte with the edge direction, edge count status and alarm flags; then come measured
 * values, each paired with two edge pixel positions. SetDataSection decodes raw bytes and takes
 * only the first value. SetData decodes the ASCII hex reply and takes every record up to the
 * footer. Values and pixels are appended only when the status reports one or two edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solriro.Drivers;
using AldaTia.Logs;

namespace BelriNor.Drivers.HGT.Command
{
    [Serializable]
    public class ComWaveEdgeMeasuredInfo : CommandBase
    {
        public ComWaveEdgeMeasuredInfo()
        {
            // The lists are created once here and this class only appends to them. Clearing them
            // between reads is left to the caller, which can also replace them through the
            // setters.
            MeasuredValues = new List<int>();
            MeasuredEdgePixels = new List<byte>();
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;
            FirstWordNo = 0x0B4A; //2890
            LastWordNo = 0x0B5F; //2911
            StartAddres = 0x0B4A;
            RegisterCount = 0x16;
        }

        /// <summary>
        /// 検出対象ウェーブ
        /// </summary>
        public WaveTypes TargetWave { get; set; }

        /// <summary>
        /// エッジ情報
        /// </summary>
        public EdgeDirection EdgeInfo1 { get; private set; }

        /// <summary>
        /// エッジ情報
        /// </summary>
        public EdgeStatus EdgeInfo2 { get; private set; }

        /// <summary>
        /// エッジ情報
        /// </summary>
        public Alarms Alarm { get; private set; }

        /// <summary>
        /// 測定値
        /// </summary>
        public List<int> MeasuredValues { get; set; }

        /// <summary>
        /// エッジ検出ピクセル
        /// </summary>
        public List<byte> MeasuredEdgePixels { get; set; }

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
            if (Code == CommandCodeTypes.RD)
            {

                // Byte 1 holds the status: bit 7 is the direction, bits 6-5 the edge status and
                // bits 4-0 the alarm flags. For 0xC8 this gives Rising, TwoEdge and Dirt.
                EdgeInfo1 = (EdgeDirection)((data[1] & 0x80) >> 7);
                EdgeInfo2 = (EdgeStatus)((data[1] & 0x60) >> 5);
                Alarm = (Alarms)(data[1] & 0x1F);


                // Disabled and Undef add nothing. Otherwise bytes 4-7 {0x00, 0x64, 0x00, 0x01}
                // give 0x00010064, and pixel bytes 8-9 are added second byte first.
                if (EdgeInfo2 != EdgeStatus.Disabled && EdgeInfo2 != EdgeStatus.Undef)
                {
                    // Each register is byte-swapped and the first register is the lower word, as in SetData.
                    MeasuredValues.Add(data[6] << 24 | data[7] << 16 | data[4] << 8 | data[5]);
                    MeasuredEdgePixels.Add(data[9]);
                    this.MeasuredEdgePixels.Add(data[8]);
                }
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
            int footerIndex = data.Length - 3;


            // The first hex pair is the status byte, laid out as in SetDataSection.
            var tmp1 = Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);
            tmp1 <<= 0x4;
            readIndex++;
            tmp1 |= Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);

            EdgeInfo1 = (EdgeDirection)((tmp1 & 0x80) >> 7);
            EdgeInfo2 = (EdgeStatus)((tmp1 & 0x60) >> 5);
            Alarm = (Alarms)(tmp1 & 0x1F);

            // readIndex is 7 here, so adding 7 lands on index 14; this skips the rest of the first
            // two registers (characters 6 to 13).
            readIndex += 7;

            //エッジ検出している場合のみ読む
            int cnt = 0;
            if (EdgeInfo2 != EdgeStatus.Disabled && EdgeInfo2 != EdgeStatus.Undef)
            {
                // Each record takes 16 characters: four hex pairs for the value, two pairs for the
                // pixels, then four skipped characters.
                while (readIndex < footerIndex)
                {
                    var tmpInt1 = Convert.ToInt32(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                    tmpInt1 <<= 0x4;
                    readIndex++;
                    tmpInt1 |= Convert.ToInt32(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                    readIndex++;
                    var tmpInt2 = Convert.ToInt32(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                    tmpInt2 <<= 0x4;
                    readIndex++;
                    tmpInt2 |= Convert.ToInt32(Encoding.ASCII.GetString(data, readIndex, 1), 16);

                    // Pairs come lowest byte first. "64000100" gives high = 0x0064, low = 0x0001
                    // and the value 0x00010064, the same number SetDataSection reads from {00 64
                    // 00 01}.
                    var high = (tmpInt2 << 0x8 | tmpInt1);

                    readIndex++;
                    tmpInt1 = Convert.ToInt32(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                    tmpInt1 <<= 0x4;
                    readIndex++;
                    tmpInt1 |= Convert.ToInt32(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                    readIndex++;
                    tmpInt2 = Convert.ToInt32(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                    tmpInt2 <<= 0x4;
                    readIndex++;
                    tmpInt2 |= Convert.ToInt32(Encoding.ASCII.GetString(data, readIndex, 1), 16);

                    var low = (tmpInt2 << 0x8 | tmpInt1);
                    MeasuredValues.Add(low << 0x10 | high);
                    readIndex++;
                    var tmpByte = Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                    tmpByte <<= 0x4;
                    readIndex++;
                    tmpByte |= Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                    MeasuredEdgePixels.Add(tmpByte);
                    readIndex++;
                    tmpByte = Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                    tmpByte <<= 0x4;
                    readIndex++;
                    tmpByte |= Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                    MeasuredEdgePixels.Add(tmpByte);
                    // readIndex sits on the last pixel character, so adding 5 skips one unused
                    // register and starts the next record.
                    readIndex += 5;

                    cnt++;
                }
            }

            return true;
        }

        #endregion


        public override void DummyResponse()
        {
            EdgeInfo1 = (EdgeDirection)UniqueRandomArray(0, 1, 1).ToArray()[0];
            // The status is random, and the pixel count follows it: one pixel for OneEdge, none
            // for Disabled or Undef. TwoEdge gets two pixels, from the 0-127 call and then the
            // 128-255 call.
            EdgeInfo2 = (EdgeStatus)UniqueRandomArray(0, 3, 1).ToArray()[0];
            switch (EdgeInfo2)
            {
                case EdgeStatus.OneEdge:
                    MeasuredEdgePixels.Add((byte)UniqueRandomArray(0, 255, 1).ToArray()[0]);
                    break;
                case EdgeStatus.TwoEdge:
                    MeasuredEdgePixels.Add((byte)UniqueRandomArray(0, 127, 1).ToArray()[0]);
                    MeasuredEdgePixels.Add((byte)UniqueRandomArray(128, 255, 1).ToArray()[0]);
                    break;
                case EdgeStatus.Disabled:

                    break;
                case EdgeStatus.Undef:

                    break;
            }
            // The alarm bits come from the shared ComObject status. One fixed value of 100000 is
            // added whatever the edge status is.
            Alarm = (Alarms)ComObject.Instance.GetAlarmStatus();

            this.MeasuredValues.Add(100000);
        }
    }
}
