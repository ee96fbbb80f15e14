/*
 * Reads or writes the analog output selection in register 1801 as a signed 16-bit big-endian
 * value, choosing read or write by constructor. SetData decodes a read response into
 * AnalogOutputSelect, and GetData encodes the property into the outgoing request. DummyResponse
 * does nothing. In mock mode the property therefore keeps its constructor value, or its default
 * after a read.
 */
using System;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// アナログ出力
    /// </summary>
    public class ComAnalogOutput : CommandBase
    {
        #region プロパティ
        /// <summary>
        /// Filled only by the write constructor or by decoding a read response.
        /// </summary>
        public AnalogOutputTypes AnalogOutputSelect { get; private set; }
        #endregion

        #region コンストラクタ
        public ComAnalogOutput()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 1801;
            RegisterCount = 1;
        }

        public ComAnalogOutput(AnalogOutputTypes type)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 1801;
            RegisterCount = 1;
            AnalogOutputSelect = type;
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
            // A write response is not parsed, and the method still returns true.
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                byte[] typeAry = new byte[2];
                // The register bytes arrive high byte first, so a little-endian host reverses them
                // before ToInt16.
                typeAry[0] = data[3];
                typeAry[1] = data[4];

                // バイトオーダー
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(typeAry);
                }

                // Any 16-bit number is cast to the enum as it is, even one with no named member.
                AnalogOutputSelect = (AnalogOutputTypes)BitConverter.ToInt16(typeAry, 0);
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
                    // The high byte goes first in the request, so a selection of 2 is written as
                    // 0x00, 0x02.
                    pack[ParameterIndex] = BitConverter.GetBytes((short)AnalogOutputSelect)[1];
                    pack[ParameterIndex + 1] = BitConverter.GetBytes((short)AnalogOutputSelect)[0];
                }
                else
                {
                    pack[ParameterIndex] = BitConverter.GetBytes((short)AnalogOutputSelect)[0];
                    pack[ParameterIndex + 1] = BitConverter.GetBytes((short)AnalogOutputSelect)[1];
                }
            }

            return pack;
        }

        /// <summary>
        /// ドライバのモックモードの場合のレスポンス
        /// </summary>
        public override void DummyResponse(string serialNo)
        {
        }
        #endregion
    }
}
