/*
 * Reads or writes the display delay time in register 122 as a signed 16-bit big-endian number. The
 * parameterless constructor prepares a read and the int constructor a write. SetData fills
 * DelayTime from a read response, and GetData packs DelayTime into a write request. Mock mode
 * keeps values in a static dictionary by serial number, defaulting to 5 on first read, so a mock
 * write changes what later mock reads return.
 */
using System;
using System.Collections.Generic;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 表示遅延時間
    /// </summary>
    public class ComDelayTime : CommandBase
    {
        #region フィールド
        /// <summary>
        /// Shared by all instances for the life of the process, with one entry per serial.
        /// </summary>
        private static Dictionary<string, int> mockData = new Dictionary<string, int>();
        #endregion

        #region プロパティ
        /// <summary>
        /// Held as an int but carried on the wire as a single 16-bit register.
        /// </summary>
        public int DelayTime { get; private set; }
        #endregion

        #region コンストラクタ
        public ComDelayTime()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 122;
            RegisterCount = 1;
        }

        public ComDelayTime(int time)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 122;
            RegisterCount = 1;
            DelayTime = time;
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
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                byte[] delayTimeAry = new byte[2];
                // バイトオーダー
                if (BitConverter.IsLittleEndian)
                {
                    // Swapped by hand on little-endian hosts. Because ToInt16 is signed, 0xFF,
                    // 0xFF reads as -1.
                    delayTimeAry[0] = data[4];
                    delayTimeAry[1] = data[3];
                }
                else
                {
                    delayTimeAry[0] = data[3];
                    delayTimeAry[1] = data[4];
                }

                DelayTime = BitConverter.ToInt16(delayTimeAry, 0);
            }

            return true;
        }

        /// <summary>
        /// 送信パケット生成
        /// </summary>
        /// <returns>送信パケットのbyte配列</returns>
        public override byte[] GetData()
        {
            var pack = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                // The cast keeps only the low 16 bits, so 70000 would be sent as 4464.
                var delay = BitConverter.GetBytes((short)DelayTime);
                // バイトオーダー
                if (BitConverter.IsLittleEndian)
                {
                    pack[ParameterIndex] = delay[1];
                    pack[ParameterIndex + 1] = delay[0];
                }
                else
                {
                    pack[ParameterIndex] = delay[0];
                    pack[ParameterIndex + 1] = delay[1];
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
                if (!mockData.ContainsKey(serialNo))
                {
                    // The first mock read for an unknown serial seeds 5.
                    mockData.Add(serialNo, 5);
                }

                DelayTime = (int)mockData[serialNo];
            }
            else
            {
                // Adds the entry when it is missing, then overwrites it with DelayTime in either
                // case.
                if (!mockData.ContainsKey(serialNo))
                {
                    mockData.Add(serialNo, DelayTime);
                }

                mockData[serialNo] = DelayTime;
            }
        }
        #endregion

    }
}
