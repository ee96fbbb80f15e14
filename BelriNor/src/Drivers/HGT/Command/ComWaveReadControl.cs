/*
 * Reads or writes the one-register wave read control at 0x0AC8. It pairs a wave type code with a
 * flag byte whose bit 0 is Lock and bit 1 is DataReady. A write uses the single-register function
 * and carries only the wave type and Lock. DataReady is set only from a reply or by DummyResponse.
 * GetDataSection and SetDataSection use raw bytes with the flag byte first; GetData and SetData
 * use ASCII hex with the wave type first.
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
    public class ComWaveReadControl : CommandBase
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="ComWaveReadControl" /> class.
        /// </summary>
        public ComWaveReadControl()
        {

            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;
            FirstWordNo = 0x0AC8; //2760
            LastWordNo = 0x0AC8; //2760
            StartAddres = 0x0AC8;
            RegisterCount = 0x01;

        }

        /// <summary>
        /// Gets or sets the Instrument Reply Mode
        /// </summary>
        public bool Lock { get; set; }

        public bool DataReady { get; private set; }


        /// <summary>
        /// Gets or sets the  Inspection Wave.
        /// </summary>
        public WaveTypes TargetWave { get; set; }

        #region Overrides of CommandBase

        /// <summary>
        /// 機能コード
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                return Code == CommandCodeTypes.WD ? FunctionCodeTypes.PresetSingleRegister : FunctionCodeTypes.ReadHoldingRegister;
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
                // Convert.ToByte gives 1 for true and 0 for false, so a write never sets the
                // DataReady bit.
                var wkBit = Convert.ToByte(Lock);
                ret[0] = wkBit;
                ret[1] = (byte)TargetWave;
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
                // The array is reversed in place on a little-endian host. A received section
                // {0x03, 0x02} becomes {0x02, 0x03}, giving wave code 2 with Lock and DataReady
                // both true.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(data);
                }
                TargetWave = (WaveTypes)data[0];
                this.Lock = Convert.ToBoolean(data[1] & 0x01);
                this.DataReady = Convert.ToBoolean((data[1] & 0x02) >> 1);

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
                // For wave code 2 and Lock true, "02-00" and "01" place '0', '2', '0', '1' at
                // 0x11-0x14, the four characters counted by CreateCommandBuffer(4). Only the first
                // pair of the short's text is used.
                var valTargetWave = BitConverter.ToString(BitConverter.GetBytes((short)(byte)this.TargetWave)).ToCharArray();
                ret[0x11] = (byte)valTargetWave[0];
                ret[0x12] = (byte)valTargetWave[1];

                var valLock = BitConverter.ToString(BitConverter.GetBytes(this.Lock)).ToCharArray();
                ret[0x13] = (byte)valLock[0];
                ret[0x14] = (byte)valLock[1];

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

                // Reads the wave type pair at 6-7 and the flag pair at 8-9. "0203" gives wave code
                // 2, Lock true and DataReady true; a non-hex character throws FormatException.
                var waveTypeVal = Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                waveTypeVal <<= 0x4;
                readIndex++;
                waveTypeVal |= Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                TargetWave = (WaveTypes)waveTypeVal;

                readIndex++;
                var analogVal = Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);
                analogVal <<= 0x4;
                readIndex++;
                analogVal |= Convert.ToByte(Encoding.ASCII.GetString(data, readIndex, 1), 16);


                this.Lock = Convert.ToBoolean((analogVal & 0x01));
                this.DataReady = Convert.ToBoolean((analogVal & 0x02) >> 1);

            }

            return true;
        }

        #endregion
        public override void DummyResponse()
        {
            // TargetWave is left unchanged; only the two flags are simulated, both true.
            this.DataReady = true;
            this.Lock = true;
        }
    }
}
