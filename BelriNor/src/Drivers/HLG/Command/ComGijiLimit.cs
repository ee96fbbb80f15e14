/*
 * Sends a lower size limit for the simulated workpiece to register 16506 and never reads it back.
 * Only a write constructor exists, and GetData packs the value into the request. SetData and
 * DummyResponse leave everything unchanged.
 */
using System;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 擬似ワーク下限寸法
    /// </summary>
    public class ComGijiLimit : CommandBase
    {
        #region プロパティ
        /// <summary>
        /// The value to send. No method fills it from a response.
        /// </summary>
        public int DammyLimit { get; private set; }
        #endregion

        #region コンストラクタ
        public ComGijiLimit(int dammyLimit)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 16506;
            RegisterCount = 1;
            DammyLimit = dammyLimit;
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
            // NOTE: Write Driverなし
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
                // Truncated to 16 bits, so 70000 would go out as 4464.
                var delay = BitConverter.GetBytes((short)DammyLimit);
                // The bytes are placed swapped with no host-order check. On a little-endian host
                // this puts the high byte first, so 300 is sent as 0x01, 0x2C.
                pack[ParameterIndex] = delay[1];
                pack[ParameterIndex + 1] = delay[0];
            }

            return pack;
        }

        /// <summary>
        /// ドライバのモックモードの場合のレスポンス
        /// </summary>
        public override void DummyResponse(string serialNo)
        {
            // NOTE: Write Driverなし
        }
        #endregion

    }
}
