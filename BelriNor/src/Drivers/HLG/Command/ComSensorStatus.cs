/*
 * Reads the sensor state from holding register 10 as an HLGStatus. The value comes from the reply
 * or, in dummy mode, from ComObject.Instance by serial number.
 */
using System;
using System.Linq;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
  /// <summary>
  /// センサー状態取得コマンド
  /// </summary>
   public class ComSensorStatus : CommandBase
    {

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComSensorStatus()
        {
            this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
            this.StartAddres = 10;
            this.RegisterCount = 1;
        }

        /// <summary>
        /// 状態
        /// </summary>
        public HLGStatus State { get; private set; }

        /// <summary>
        /// レスポンス取り込みの後処理
        /// </summary>
        /// <param name="data">レスポンス</param>
        /// <returns>結果</returns>
        public override bool SetData(byte[] data)
        {
            {
                var array = new byte[2];

                // The register is big-endian at data[3..4] and becomes the enum through a signed
                // 16-bit read, so 0xFFFF maps to -1.
                array[0] = data[3];
                array[1] = data[4];
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(array);
                }
                State = (HLGStatus)BitConverter.ToInt16(array, 0);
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
        // Only a read code type refreshes State, and any other code type leaves it unchanged.
        switch (this.CodeType)
        {
          case FunctionCodeTypes.ReadHoldingRegister:
            this.State = (HLGStatus)ComObject.Instance.GetHLG2SensorState(serialNo);
            break;
          default:
            break;
        }
      }
    }

}
