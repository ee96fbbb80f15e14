/*
 * Reads a signed 32-bit measured value from two holding registers starting at 0x13. In dummy mode
 * it takes the value from ComObject.Instance by serial number instead.
 */
using System;
using System.Linq;
using Solriro.Drivers;
using BelriNor.Drivers.HLG.Command;

namespace BelriNor.Drivers.HLG.Command
{
  /// <summary>
  /// 測定値取得コマンド
  /// </summary>
   public class ComMeasuredValue : CommandBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComMeasuredValue()
        {
            this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
            this.StartAddres = 0x13;
            this.RegisterCount = 0x2;
        }

        /// <summary>
        /// 測定値
        /// </summary>
        public int MeasuredValue { get; private set; }

        /// <summary>
        /// レスポンス取り込みの後処理
        /// </summary>
        /// <param name="data">レスポンス</param>
        /// <returns>結果</returns>
        public override bool SetData(byte[] data)
        {
            {
                // Register bytes start at data[3], and the second register becomes the upper 16
                // bits. So data[3..6] = 00 01 00 00 gives 1, and 00 00 00 01 gives 65536.
                var array = new byte[4];
                array[0] = data[5];
                array[1] = data[6];
                array[2] = data[3];
                array[3] = data[4];
                if (BitConverter.IsLittleEndian)
                {
                    // Reversing on a little-endian host lets BitConverter treat array[0] as the
                    // most significant byte.
                    Array.Reverse(array);
                }
                MeasuredValue = BitConverter.ToInt32(array, 0);
            }
            return true;
        }

        /// <summary>
        /// コマンドデータ作成
        /// </summary>
        /// <returns>コマンドデータ</returns>
        public override byte[] GetData()
        {
            return this.CreateCommandBuffer();
        }

        /// <summary>
        /// ダミーレスポンス処理
        /// </summary>
        /// <param name="serialNo">シリアル番号</param>
        public override void DummyResponse(string serialNo)
        {
            MeasuredValue = ComObject.Instance.GetHLG2MeasuredValue(serialNo);
        }
    }

}
