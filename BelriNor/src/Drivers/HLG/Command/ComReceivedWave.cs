/*
 * Reads the 512-cell received-light waveform in five chunks, one command per chunk index from 0 to
 * 4, and each chunk appends its cells to ReceivedWave. Chunks 0 to 3 read 123 registers each.
 * Chunk 4 reads the last 20 cells plus 21 trailing registers that carry status, alarm, warning,
 * error, peak cell, peak and measured value. In dummy mode the data comes from ComObject.Instance,
 * and a static frame counter shared by every instance advances once per final chunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solriro.Drivers;
using AldaTia.Logs;

namespace BelriNor.Drivers.HLG.Command
{
  /// <summary>
  /// 受光量波形取得コマンド
  /// </summary>
   public class ComReceivedWave : CommandBase
    {
        /// <summary>
        /// Selects the dummy waveform frame and is shared across all instances and serial numbers.
        /// Only the final chunk advances it, so chunks built before it read the same frame.
        /// </summary>
        private static int dummyWaveIndex = 0;

        /// <summary>
        /// 取得する波形データの最大個数
        /// </summary>
        readonly int registerMax = 123;

        /// <summary>
        /// 受光波形データの先頭アドレス
        /// </summary>
        readonly int startRegisterAddress = 1000;

        /// <summary>
        /// 受光素子個数
        /// </summary>
        readonly int recievedCellNum = 512;

        /// <summary>
        /// その他データ数
        /// </summary>
        readonly int otherDataNum = 21;

        /// <summary>
        /// 取得する個数の最大回数
        /// </summary>
        readonly int orderMax = 4;

        /// <summary>
        /// 受信する状態のインデックス
        /// </summary>
        readonly int statusIndex = 0;

        /// <summary>
        /// 受信するアラーム状態のインデックス
        /// </summary>
        readonly int alarmStatusIndex = 1;

        /// <summary>
        /// 受信する警告IOT状態のインデックス
        /// </summary>
        readonly int warnStatusIndex = 2;

        /// <summary>
        /// 受信するエラーIOT状態のインデックス
        /// </summary>
        readonly int errorStatusIndex = 3;

        /// <summary>
        /// 受信するピーク素子番号のインデックス
        /// </summary>
        readonly int peekCellIndex = 10;

        /// <summary>
        /// 受信するピークのインデックス
        /// </summary>
        readonly int peekIndex = 12;

        /// <summary>
        /// 受信する測定値のインデックス
        /// </summary>
        readonly int measuredValueIndex = 19;

        /// <summary>
        /// コマンドインデックス
        /// </summary>
        private int commandIndex;
        
        /// <summary>
        /// 受信した受光量波形データ
        /// </summary>
        public List<int> ReceivedWave { get; private set; } = new List<int>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="index">取得する開始位置</param>
        public ComReceivedWave(int index)
        {
            // Valid chunk indexes run from 0 to orderMax, which is 4.
            ConetLog.Assert(0 <= index && index <= orderMax, LogTypes.APPLICATION, "受光量取得コマンドのコンストラクタの引数が不正");
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            // Start addresses are 1000, 1123, 1246, 1369 and 1492 for indexes 0 to 4. The last
            // chunk's count is 512 - 492 + 21 = 41, covering 20 cells and 21 extra registers.
            StartAddres = startRegisterAddress + registerMax * index;
            if (index == orderMax)
            {
                RegisterCount = recievedCellNum - registerMax * index + otherDataNum;
            }
            else
            {
                RegisterCount = registerMax;
            }

            // Kept so DummyResponse can find this chunk's cells in the dummy waveform.
            commandIndex = index;
        }

        /// <summary>
        /// ピーク
        /// </summary>
        public int Peek { get; set; }

        /// <summary>
        /// ピーク素子番号
        /// </summary>
        public int PeekCell { get; set; }

        /// <summary>
        /// 状態
        /// </summary>
        public HLGStatus Status { get; set; }

        /// <summary>
        /// アラーム状態
        /// </summary>
        public AlarmStatus AlarmStatus { get; set; }

        /// <summary>
        /// 警告IOT状態
        /// </summary>
        public WarnStatus WarnStatus { get; set; }

        /// <summary>
        /// エラーIOT状態
        /// </summary>
        public ErrorStatus ErrorStatus { get; set; }

        /// <summary>
        /// 測定値
        /// </summary>
        public int MeasuredValue { get; set; }

        /// <summary>
        /// レスポンス取り込みの後処理
        /// </summary>
        /// <param name="data">レスポンス</param>
        /// <returns>結果</returns>
        public override bool SetData(byte[] data)
        {
            // The register count tells the chunks apart: 123 registers are all cells, otherwise 41
            // - 21 = 20 are cells. Each cell is an unsigned big-endian register.
            int receiveWaveCount = RegisterCount == registerMax ? RegisterCount : RegisterCount - otherDataNum;
            for (int i = 0; i < receiveWaveCount; i++)
            {
                ReceivedWave.Add(ToUInt16(data, i * 2));
            }

            if (receiveWaveCount < RegisterCount)
            {
                // Trailing fields are counted in registers from the first extra one. With offset
                // 20, status is register 20, alarm 21, warning 22, error 23, peak cell 30-31, peak
                // 32 and measured value 39-40. Byte offsets are register numbers times two.
                int offset = receiveWaveCount;
                // The (Int16) cast reinterprets the register as signed before the enum cast, so
                // 0xFFFF becomes -1.
                Status = (HLGStatus)(Int16)ToUInt16(data, (offset + statusIndex) * 2);
                this.AlarmStatus = (AlarmStatus)(Int16)ToUInt16(data, (offset + alarmStatusIndex) * 2);
                this.WarnStatus = (WarnStatus)(Int16)ToUInt16(data, (offset + warnStatusIndex) * 2);
                this.ErrorStatus = (ErrorStatus)(Int16)ToUInt16(data, (offset + errorStatusIndex) * 2);
                PeekCell = this.CalcPeekCell(data, (offset + peekCellIndex) * 2);
                Peek = ToUInt16(data, (offset + peekIndex) * 2);
                MeasuredValue = ToInt32(data, (offset + measuredValueIndex) * 2);
            }

            return true;
        }

        /// <summary>
        /// コマンドデータ作成
        /// </summary>
        /// <returns>コマンドデータ</returns>
        public override byte[] GetData()
        {
            return CreateCommandBuffer();
        }

        /// <summary>
        /// ダミーレスポンス処理
        /// </summary>
        /// <param name="serialNo">シリアル番号</param>
        public override void DummyResponse(string serialNo)
        {
            // This chunk's dummy cells start at 123 × commandIndex in the last dimension of
            // waveData. The other two dimensions are the serial's pattern and the shared frame
            // counter.
            int waveindex = registerMax * commandIndex;
            var waveData = ComObject.Instance.GetHLG2WaveData(serialNo);
            // The final chunk takes 41 - 19 = 22 values, at positions 492 to 513. These are 20
            // cells plus two values consumed below.
            for (int i = waveindex; i < waveindex + ((RegisterCount == registerMax) ? RegisterCount : RegisterCount - 19); ++i)
            {
                ReceivedWave.Add(waveData[ComObject.Instance.GetHLG2DummyWavePattern(serialNo), dummyWaveIndex, i]);
            }
            if (RegisterCount != registerMax)
            {
              Status          = (HLGStatus)ComObject.Instance.GetHLG2SensorState(serialNo);
              this.AlarmStatus = (AlarmStatus)ComObject.Instance.GetHLG2AlarmState(serialNo);
              this.WarnStatus  = (WarnStatus)ComObject.Instance.GetHLG2WarnIOTState(serialNo);
              this.ErrorStatus = (ErrorStatus)ComObject.Instance.GetHLG2ErrorIOTState(serialNo);

              // The last value taken (position 513) becomes PeekCell and the one before it (512)
              // becomes Peek. That leaves 20 cells, so the five chunks add up to 512.
              PeekCell = this.ReceivedWave.Last();
              ReceivedWave.RemoveAt(this.ReceivedWave.Count() - 1);
              Peek = this.ReceivedWave.Last();
              ReceivedWave.RemoveAt(this.ReceivedWave.Count() - 1);
              MeasuredValue = ComObject.Instance.GetHLG2MeasuredValue(serialNo);

              // Wraps at waveData.GetLength(0), the length of its first dimension.
              dummyWaveIndex = (dummyWaveIndex + 1) % waveData.GetLength(0);
            }
        }

        /// <summary>
        /// byte配列からint配列に変換
        /// </summary>
        /// <param name="data">レスポンスデータ</param>
        /// <param name="index">参照位置</param>
        /// <returns>変換データ</returns>
        private ushort ToUInt16(byte[] data, int index)
        {
            // Reads two bytes big-endian at data[3 + index], where index is a byte offset past the
            // 3-byte prefix.
            var array = new byte[2];
            array[0] = data[3 + index];
            array[1] = data[4 + index];
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(array);
            }
            return BitConverter.ToUInt16(array, 0);
        }

        /// <summary>
        /// byte配列からint配列に変換
        /// </summary>
        /// <param name="data">レスポンスデータ</param>
        /// <param name="index">参照位置</param>
        /// <returns>変換データ</returns>
        private int ToInt32(byte[] data, int index)
        {
            // The second register becomes the upper half, so registers 0x0005 then 0x0001 give
            // 0x00010005 = 65541.
            var array = new byte[4];
            array[0] = data[5 + index];
            array[1] = data[6 + index];
            array[2] = data[3 + index];
            array[3] = data[4 + index];
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(array);
            }
            return BitConverter.ToInt32(array, 0);
        }

        /// <summary>
        /// ピーク素子番号計算
        /// </summary>
        /// <param name="data">レスポンスデータ</param>
        /// <param name="index">参照位置</param>
        /// <returns>ピーク素子番号</returns>
        private int CalcPeekCell(byte[] data, int index)
        {
            // Orders the two registers with the second as the upper half, as ToInt32 does.
            var array = new byte[4];
            array[0] = data[5 + index];
            array[1] = data[6 + index];
            array[2] = data[3 + index];
            array[3] = data[4 + index];
            int temp1 = array[1] & 0xF0;
            int temp2 = array[1] & 0x0F;
            // Splits the 32-bit value into a 12-bit integer part v1 and a 20-bit fraction v2, then
            // rounds half up. For example, 0x06480000 gives v1 = 100 and v2 = 0x80000, which is
            // 0.5 of 1 << 20, so the result is 101.
            int v1 = (int)(array[0] << 4) | (temp1 >> 4);
            int v2 = (int)(temp2 << 16) | ((int)array[2] << 8) | array[3];
            int val = 1 << 20;
            if ((float)v2 / val >= 0.5)
            {
              ++v1;
            }
            return v1;
        }
    }
}
