/*
 * Reads the alarm status bit flags from register 11 and reduces them to a single alarm code.
 * SetData decodes the big-endian register into AlarmState, then picks AlarmCode by a fixed
 * priority. DummyResponse does the same with a state taken from ComObject.Instance for the serial.
 * Only a read constructor exists, so GetData sends the bare read request.
 */
using Solriro.Drivers;
using System;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// アラーム発生状態をビッグエンディアンデータ取得
    /// </summary>
    public class ComAlarmStatus : CommandBase
    {
        #region プロパティ
        /// <summary>
        /// 1 for Excess, 2 for Lack, 3 for DisturbedLight. It starts at 0 and is left unchanged
        /// when none of these flags is set.
        /// </summary>
        public int AlarmCode { get; private set; }
        public AlarmStatus AlarmState { get; private set; }
        #endregion

        #region コンストラクタ
        public ComAlarmStatus()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 11;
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
            // The register arrives high byte first. It is reversed on little-endian hosts so that
            // ToInt16 reads it in host order.
            byte[] alarmAry = new byte[2];
            alarmAry[0] = data[3];
            alarmAry[1] = data[4];

            // バイトオーダー
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(alarmAry);
            }

            AlarmState = (AlarmStatus)BitConverter.ToInt16(alarmAry, 0);

            // When several flags are set, the first match wins, so a state with both Excess and
            // Lack gives code 1.
            if (AlarmState.HasFlag(AlarmStatus.Excess))
            {
                AlarmCode = 1;
            }
            else if (AlarmState.HasFlag(AlarmStatus.Lack))
            {
                AlarmCode = 2;
            }
            else if (AlarmState.HasFlag(AlarmStatus.DisturbedLight))
            {
                AlarmCode = 3;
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
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // The same flags are checked in the same order as SetData, so mock and device
                // states map to the same codes.
                AlarmState = (AlarmStatus)ComObject.Instance.GetHLG2AlarmState(serialNo);

                if (AlarmState.HasFlag(AlarmStatus.Excess))
                {
                    AlarmCode = 1;
                }
                else if (AlarmState.HasFlag(AlarmStatus.Lack))
                {
                    AlarmCode = 2;
                }
                else if (AlarmState.HasFlag(AlarmStatus.DisturbedLight))
                {
                    AlarmCode = 3;
                }
            }
        }
        #endregion
    }
}
