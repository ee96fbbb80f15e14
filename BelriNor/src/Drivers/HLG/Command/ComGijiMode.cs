/*
 * Sets the simulated workpiece mode by writing register 16500 and never reads it back. The single
 * constructor always prepares a single-register write, which GetData fills from GijiMode. SetData
 * and DummyResponse change nothing.
 */
using System;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 擬似ワークモード設定
    /// </summary>
    public class ComGijiMode : CommandBase
    {
        #region プロパティ
        /// <summary>
        /// The mode value to send. Nothing here reads it back.
        /// </summary>
        public int GijiMode { get; private set; }
        #endregion

        #region コンストラクタ
        public ComGijiMode(int gijiMode)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 16500;
            RegisterCount = 1;
            GijiMode = gijiMode;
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
                // Only the low 16 bits of the int survive the cast, so 65537 would go out as 1.
                var delay = BitConverter.GetBytes((short)GijiMode);
                // Swapped without checking host order. On a little-endian host the high byte goes
                // first, so mode 1 is sent as 0x00, 0x01.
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
