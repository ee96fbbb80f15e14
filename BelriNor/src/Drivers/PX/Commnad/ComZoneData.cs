/*
 * Builds the frame that reads or writes one zone area, chosen by zone set and area number. The
 * read and write constructors differ in code type and base word number. GetData fills a buffer
 * from CreateCommandBuffer, packs the points for a write and stores a CRC after the parameters,
 * while the reply and dummy handlers do nothing with data.
 */
using System;
using System.Collections.Generic;
using AldaTia.Utilities.Helpers;
using BelriNor.Model;

namespace BelriNor.Drivers.PX.Commnad
{
    /// <summary>
    /// ゾーンデータR/Wコマンド
    /// </summary>
    public class ComZoneData : CommandBase
    {
        private readonly short zoneSetNo;
        private readonly short areaNo;

        /// <summary>
        /// 読込用コンストラン
        /// </summary>
        /// <param name="zoneSetNo"></param>
        /// <param name="areaNo"></param>
        public ComZoneData(short zoneSetNo, short areaNo)
        {
            this.zoneSetNo = zoneSetNo;
            this.areaNo = areaNo;
            CodeType = CommandCodeTypes.RD;
            // Word number = 4352 + zoneSetNo × 3 + areaNo, e.g. zone set 2, area 1 gives 4359.
            FirstWordNo = (short)(4352 + (short)(zoneSetNo * 3) + areaNo);
            ReceiveParameterSize = 1122;
        }

        /// <summary>
        /// 書込用コンストラン
        /// </summary>
        /// <param name="zoneSetNo"></param>
        /// <param name="areaNo"></param>
        /// <param name="value"></param>
        public ComZoneData(short zoneSetNo, short areaNo, List<PXPoint> value)
        {
            DataPoints = value;
            CodeType = CommandCodeTypes.WD;
            // Same layout from base 8448, so zone set 2, area 1 gives 8455.
            FirstWordNo = (short)(8448 + (short)(zoneSetNo * 3) + areaNo);
            ParameterSize = 1122;
        }

        /// <summary>
        /// ゾーンデータ
        /// </summary>
        public List<PXPoint> DataPoints { get; private set; }

        /// <summary>
        /// 受信データセット
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool SetData(byte[] data)
        {
            // Returns true without reading data, so DataPoints is not filled from a read reply.
            return true;
        }

        /// <summary>
        /// 送信データの取得
        /// </summary>
        /// <returns>送信データ</returns>
        public override byte[] GetData()
        {
            var writeData = CreateCommandBuffer();
            // WriteCode
            if (CodeType == CommandCodeTypes.WD)
            {
                for (int i=0;i<DataPoints.Count;i++)
                {
                    // Each point's R is truncated to short and stored as two bytes from offset 8,
                    // in BitConverter's byte order for the running machine.
                    writeData[8 + i * 2] = BitConverter.GetBytes((short)DataPoints[i].R)[0];
                    writeData[8 + i * 2 +1] = BitConverter.GetBytes((short)DataPoints[i].R)[1];
                }
            }
            // The CRC covers the buffer minus its last two bytes and goes at offsets 8 +
            // ParameterSize and the next one; for a write that is 1130 and 1131.
            var crc = CRCHelper.GetCRC(writeData, 0, writeData.Length - 2, ushort.MaxValue);
            writeData[8 + ParameterSize] = crc[0];
            writeData[8 + ParameterSize + 1] = crc[1];
            return writeData;
        }

        /// <summary>
        /// ドライバー通信処理
        /// </summary>
        /// <param name="serialNo"></param>
        public override void DummyResponse(string serialNo)
        {
        }
    }
}
