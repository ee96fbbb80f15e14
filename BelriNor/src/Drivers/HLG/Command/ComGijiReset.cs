/*
 * Writes a reset flag for the simulated workpiece to register 16507 and never reads it back. The
 * only constructor prepares a single-register write, and GetData places the flag as one 0 or 1
 * byte. SetData and DummyResponse do nothing.
 */
using System;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 擬似ワークリセット
    /// </summary>
    public class ComGijiReset : CommandBase
    {
        #region プロパティ
        /// <summary>
        /// Publicly settable, so it can change between construction and GetData, and GetData sends
        /// whatever it holds then.
        /// </summary>
        public bool IsReset { get; set; }
        #endregion

        #region コンストラクタ
        public ComGijiReset(bool isReset)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 16507;
            RegisterCount = 1;
            IsReset = isReset;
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
                // A bool converts to one byte: 1 for true, 0 for false.
                var delay = BitConverter.GetBytes(IsReset);
                // バイトオーダー
                if (BitConverter.IsLittleEndian)
                {
                    // On a little-endian host the byte fills the low-order half of the register.
                    // The other half is left as CreateCommandBuffer set it.
                    pack[ParameterIndex + 1] = delay[0];
                }
                else
                {
                    pack[ParameterIndex] = delay[0];
                }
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
