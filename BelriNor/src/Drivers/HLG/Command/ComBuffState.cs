/*
 * Polls the buffering state in register 12000 and decodes it into an HLGBufferingStatus. A device
 * response goes through SetData. In mock mode DummyResponse fakes progress with a counter shared
 * by all instances.
 */
using System;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// バッファバッファ動作状態取得
    /// </summary>
    public class ComBuffState : CommandBase
    {
        #region プロパティ
        /// <summary>
        /// Static and public, so every instance and any caller share it and may reset it.
        /// </summary>
        public static int Count { get; set; }
        public HLGBufferingStatus Status { get; private set; }
        #endregion

        #region コンストラクタ
        public ComBuffState()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 12000;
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
            byte[] statusAry = new byte[2];
            statusAry[0] = data[3];
            statusAry[1] = data[4];

            // バイトオーダー
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(statusAry);
            }

            // The signed register value is cast straight to the enum.
            Status = (HLGBufferingStatus)BitConverter.ToInt16(statusAry, 0);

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
            // The count runs across all instances and serial numbers. Calls 1 to 4 give Buffering,
            // the fifth gives Success, and the cycle then repeats.
            Count++;

            if(Count % 5 == 0)
            {
                Status = HLGBufferingStatus.Success;
            }
            else
            {
                Status = HLGBufferingStatus.Buffering;
            }
        }
        #endregion

    }
}
