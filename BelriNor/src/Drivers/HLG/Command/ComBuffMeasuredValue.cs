/*
 * Reads a run of 32-bit measured values from the buffer area starting at register 13000. Each
 * value spans two registers, so the constructor requests twice the count asked for. SetData
 * rebuilds one int from each register pair. In mock mode the whole list comes from
 * ComObject.Instance for the serial.
 */
using Solriro.Drivers;
using System;
using System.Collections.Generic;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// バッファバッファ区分別測定データ取得
    /// </summary>
    public class ComBuffMeasuredValue : CommandBase
    {
        #region プロパティ
        public List<int> MeasuredValue { get; private set; } = new List<int>();
        #endregion

        #region コンストラクタ
        public ComBuffMeasuredValue(int count)
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 13000;
            // Two 16-bit registers make one 32-bit value, so 5 values read 10 registers.
            RegisterCount = count * 2;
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
                // Reused on each pass. All four bytes are overwritten before every conversion.
                byte[] measuredValueAry = new byte[4];

                for (int i = 0; i < RegisterCount / 2; i++)
                {
                    // バイトオーダー
                    if (BitConverter.IsLittleEndian)
                    {
                        // The first register of each pair is the low word and the second the high
                        // word, each sent high byte first. Bytes 00 0A 00 01 give 0x0001000A,
                        // which is 65546.
                        measuredValueAry[0] = data[4 + (i * 4)];
                        measuredValueAry[1] = data[3 + (i * 4)];
                        measuredValueAry[2] = data[6 + (i * 4)];
                        measuredValueAry[3] = data[5 + (i * 4)];
                    }
                    else
                    {
                        measuredValueAry[0] = data[3 + (i * 4)];
                        measuredValueAry[1] = data[4 + (i * 4)];
                        measuredValueAry[2] = data[5 + (i * 4)];
                        measuredValueAry[3] = data[6 + (i * 4)];
                    }

                    // Appends, so a second SetData on the same instance adds to the earlier
                    // values.
                    MeasuredValue.Add(BitConverter.ToInt32(measuredValueAry, 0));
                }
            }

            return true;
        }

        /// <summary>
        /// 送信パケット生成
        /// </summary>
        /// <returns>送信パケットのbyte配列</returns>
        public override byte[] GetData()
        {
            return CreateCommandBuffer();
        }

        /// <summary>
        /// ドライバのモックモードの場合のレスポンス
        /// </summary>
        public override void DummyResponse(string serialNo)
        {
            // Replaces the list rather than appending, asking for RegisterCount / 2 values.
            MeasuredValue = ComObject.Instance.GetHLG2BuffData(serialNo, RegisterCount / 2);
        }
        #endregion

    }
}
