/*
 * Reads the communication error state from register 13 and decodes it into an ErrorStatus value.
 * GetData sends the bare read request, and SetData decodes the big-endian response. In mock mode
 * the state comes from ComObject.Instance for the serial.
 */
using Solriro.Drivers;
using System;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// IOT通信エラーをビッグエンディアンデータ取得
    /// </summary>
    public class ComErrorStatus : CommandBase
    {
        #region プロパティ
        public ErrorStatus ErrorState { get; private set; }
        #endregion

        #region コンストラクタ
        public ComErrorStatus()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 13;
            RegisterCount = 1;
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
            // Bytes 3 and 4 hold the register high byte first. A little-endian host reverses them
            // before ToInt16.
            byte[] errorAry = new byte[2];
            errorAry[0] = data[3];
            errorAry[1] = data[4];

            // バイトオーダー
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(errorAry);
            }

            // Cast straight to the enum, so bits with no named member are kept.
            ErrorState = (ErrorStatus)BitConverter.ToInt16(errorAry, 0);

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
            // Only a read constructor exists, so this branch is the one taken.
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // Takes the mock error state for this serial and casts it to the enum.
                ErrorState = (ErrorStatus)ComObject.Instance.GetHLG2ErrorIOTState(serialNo);
            }
        }
        #endregion

    }
}
