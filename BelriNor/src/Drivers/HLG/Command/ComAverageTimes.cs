/*
 * Reads or writes the averaging count, the setting that governs response speed, in register 113.
 * The constructor used decides whether a holding-register read or a single-register write is
 * built. SetData and GetData convert between the big-endian register and the AverageTimeTypes
 * property. In mock mode the value is read from or stored into ComObject.Instance per serial
 * number, so a later mock read of the same serial sees a mock write.
 */
using Solriro.Drivers;
using System;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 平均処理回数設定（応答速度設定）取得
    /// </summary>
    public class ComAverageTimes : CommandBase
    {
        #region プロパティ
        /// <summary>
        /// The value to write, or the value decoded after a read.
        /// </summary>
        public AverageTimeTypes ResponseSpeed { get; private set; }
        #endregion

        #region コンストラクタ
        public ComAverageTimes()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 113;
            RegisterCount = 1;
        }

        public ComAverageTimes(AverageTimeTypes times)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 113;
            RegisterCount = 1;
            ResponseSpeed = times;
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
            // Only a read response carries data to decode. For a write, the property stays as
            // constructed.
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                byte[] responseAry = new byte[2];
                responseAry[0] = data[3];
                responseAry[1] = data[4];

                // バイトオーダー
                if (BitConverter.IsLittleEndian)
                {
                    // On a little-endian host the reversal turns the big-endian register into host
                    // order for ToInt16.
                    Array.Reverse(responseAry);
                }

                // Cast straight to the enum, so an undefined raw number is kept without complaint.
                ResponseSpeed = (AverageTimeTypes)BitConverter.ToInt16(responseAry, 0);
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
                // バイトオーダー
                if (BitConverter.IsLittleEndian)
                {
                    // The high byte goes into the first parameter byte, which keeps the register
                    // big-endian on the wire.
                    pack[ParameterIndex] = BitConverter.GetBytes((short)ResponseSpeed)[1];
                    pack[ParameterIndex + 1] = BitConverter.GetBytes((short)ResponseSpeed)[0];
                }
                else
                {
                    pack[ParameterIndex] = BitConverter.GetBytes((short)ResponseSpeed)[0];
                    pack[ParameterIndex + 1] = BitConverter.GetBytes((short)ResponseSpeed)[1];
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
                ResponseSpeed = (AverageTimeTypes)ComObject.Instance.GetHLG2AverageTimes(serialNo);
            }
            else
            {
                // Stored as an int, the same type the mock getter returns and the read branch
                // casts from.
                ComObject.Instance.SetHLG2AverageTimes(serialNo, (int)ResponseSpeed);
            }
        }
        #endregion

    }
}
