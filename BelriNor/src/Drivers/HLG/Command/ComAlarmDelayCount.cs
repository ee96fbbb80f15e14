/*
 * Reads or writes a single 16-bit unsigned count at register 109, and the constructor used decides
 * which. The parameterless constructor prepares a holding-register read, and SetData then fills
 * Count from the response. The constructor taking a count prepares a single-register write, and
 * GetData places Count into the outgoing buffer. In mock mode DummyResponse reads or stores the
 * value through ComObject.Instance, keyed by serial number.
 */
using Solriro.Drivers;
using System;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// アラーム遅延カウント設定値取得
    /// </summary>
    public class ComAlarmDelayCount : CommandBase
    {
        #region プロパティ
        /// <summary>
        /// Unsigned, so the register reads as 0 to 65535. It is set only by the write constructor,
        /// a read response or a mock read.
        /// </summary>
        public ushort Count { get; private set; }
        #endregion

        #region コンストラクタ
        public ComAlarmDelayCount()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 109;
            RegisterCount = 1;
        }

        public ComAlarmDelayCount(ushort count)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 109;
            RegisterCount = 1;
            Count = count;
        }

        #endregion

        #region パブリック関数
        /// <summary>
        /// 受信パケットからcomクラスをメンバ変数に設定する。
        /// </summary>
        /// <param name="data"></param>
        /// <returns>メンバ変数へのデータ設定結果（成功：true、失敗：false）</returns>
        public override bool SetData(byte[] data)
        {
            // A write response is not decoded and Count keeps its constructed value. The method
            // returns true either way.
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                byte[] countAry = new byte[2];
                // バイトオーダー
                if (BitConverter.IsLittleEndian)
                {
                    // Bytes 3 and 4 hold the register high byte first, so a little-endian host
                    // swaps them. For example, 0x00, 0x0A gives 10.
                    countAry[0] = data[4];
                    countAry[1] = data[3];
                }
                else
                {
                    countAry[0] = data[3];
                    countAry[1] = data[4];
                }

                Count = BitConverter.ToUInt16(countAry, 0);
            }

            return true;
        }

        /// <summary>
        /// 送信パケット生成
        /// </summary>
        /// <returns>送信パケットのbyte配列</returns>
        public override byte[] GetData()
        {
            byte[] pack = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                var countAry = BitConverter.GetBytes(Count);
                // バイトオーダー
                if (BitConverter.IsLittleEndian)
                {
                    // Mirrors SetData by putting the high byte first in the request, so 300
                    // (0x012C) goes out as 0x01, 0x2C.
                    pack[ParameterIndex] = countAry[1];
                    pack[ParameterIndex + 1] = countAry[0];
                }
                else
                {
                    pack[ParameterIndex] = countAry[0];
                    pack[ParameterIndex + 1] = countAry[1];
                }
            }

            return pack;
        }

        /// <summary>
        /// ドライバのモックモードの場合のレスポンス
        /// </summary>
        public override void DummyResponse(string serialNo)
        {
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // Mock read for this serial, narrowed to ushort.
                Count = (ushort)ComObject.Instance.GetHLG2AlarmDelayCount(serialNo);
            }
            else
            {
                // A mock write stores Count so that later mock reads of the same serial return it.
                ComObject.Instance.SetHLG2AlarmDelayCount(serialNo, Count);
            }
        }
        #endregion

    }
}
