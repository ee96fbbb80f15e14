/*
 * Reads a 128-register waveform in two halves of 64 registers, 0x0ACA-0x0B09 and then
 * 0x0B0A-0x0B49, chosen by IsFirstData. The bytes are gathered in WaveDataList. A first-half read
 * clears the list before appending, so the caller sets IsFirstData true for the first request and
 * false for the second to get both halves in order. Each reply is decoded into a staging list
 * first, in raw byte form by SetDataSection or from ASCII hex by SetData.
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
    public class ComWaveRead : CommandBase
    {
        /// <summary>
        /// 生データ格納用の一時格納テーブル
        /// </summary>
        private List<byte> tmpWaveDataList = new List<byte>();

        public ComWaveRead()
        {
            WaveDataList = new List<byte>();
            Header = HeaderTypes.Extension;
            CommandDataCode = DataCodeTypes.Data;
            // 0x40 = 64 registers per request, matching each of the address ranges below.
            RegisterCount = 0x40;

        }

        /// <summary>
        /// Selects the half for the next request and decides whether a reply restarts WaveDataList.
        /// </summary>
        public bool IsFirstData { get; set; }

        /// <summary>
        /// Gets or sets the  Inspection Wave.
        /// </summary>
        public WaveTypes TargetWave { get; set; }

        public List<byte> WaveDataList { get; private set; }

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
            // IsFirstData must already hold the intended half here. GetData sets the word numbers
            // from the same flag, so both calls must see the same value.
            if (IsFirstData)
            {
                StartAddres = 0x0ACA;
            }
            else
            {
                StartAddres = 0x0B0A;
            }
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
                int readIndex = 0;
                tmpWaveDataList.Clear();
                // Bytes are copied four at a time, so the section length must be a multiple of
                // four or the index past the end throws. Because staging happens first, a throw
                // leaves WaveDataList as it was.
                while (readIndex < data.Length)
                {
                    tmpWaveDataList.Add(data[readIndex]);
                    tmpWaveDataList.Add(data[readIndex + 1]);
                    tmpWaveDataList.Add(data[readIndex + 2]);
                    tmpWaveDataList.Add(data[readIndex + 3]);
                    readIndex += 4;
                }
                //最初のデータの受信の場合、前のデータを削除して始めから保持するようにしておく。
                if (IsFirstData)
                {
                    WaveDataList.Clear();
                }
                WaveDataList.AddRange(tmpWaveDataList);
            }

            return true;
        }
        /// <summary>
        /// このオブジェクトが保有するデータをsslp通信データに変換
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            if (IsFirstData)
            {
                FirstWordNo = 0x0ACA; //2762
                LastWordNo = 0x0B09;
            }
            else
            {
                FirstWordNo = 0x0B0A; //2826
                LastWordNo = 0x0B49;//2889
            }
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
            tmpWaveDataList.Clear();
            // Each pass decodes two hex pairs (four characters) into two bytes, kept in text order
            // without swapping.
            while (readIndex < footerIndex)
            {
                var tmpByte = Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                tmpByte <<= 0x4;
                readIndex++;
                tmpByte |= Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                tmpWaveDataList.Add(tmpByte);
                readIndex++;

                tmpByte = Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                tmpByte <<= 0x4;
                readIndex++;
                tmpByte |= Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                tmpWaveDataList.Add(tmpByte);
                readIndex++;
            }
            //最初のデータの受信の場合、前のデータを削除して始めから保持するようにしておく。
            if (IsFirstData)
            {
                WaveDataList.Clear();
            }
            WaveDataList.AddRange(tmpWaveDataList);
            return true;
        }

        #endregion

        public override void DummyResponse()
        {
            // 128 values are requested with bounds 0 and 256 and appended without clearing, so
            // repeated calls grow the list.
            var source = UniqueRandomArray(0, (int)Math.Pow(2d, 8), 128).ToArray();
            for (int i = 0; i < 128; i++)
            {
                WaveDataList.Add((byte)source[i]);
            }
        }

    }
}
