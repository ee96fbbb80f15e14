/*
 * Reads or writes the alarm output detection type held in register 124, choosing read or write by
 * constructor. SetData and GetData move the value between the register and the Type property as a
 * signed 16-bit big-endian number. In mock mode a static dictionary keyed by serial number stands
 * in for the device. A value written through one instance is therefore what later read instances
 * see for that serial.
 */
using System;
using System.Collections.Generic;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// アラーム出力状態検出タイプ[ホールド/非ホールド]取得
    /// </summary>
    public class ComAlarmDigitalOutputType : CommandBase
    {
        #region フィールド
        /// <summary>
        /// Static, so every instance shares it for the life of the process. It holds one entry per
        /// serial number.
        /// </summary>
        private static Dictionary<string, AlarmOutputTypes> mockAlarmDigitalOutputTypes = new Dictionary<string, AlarmOutputTypes>();
        #endregion

        #region プロパティ
        /// <summary>
        /// The value to write when built with a type, or the value decoded from a response or the
        /// mock store after a read.
        /// </summary>
        public AlarmOutputTypes Type { get; private set; }
        #endregion

        #region コンストラクタ
        public ComAlarmDigitalOutputType()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 124;
            RegisterCount = 1;
        }

        public ComAlarmDigitalOutputType(AlarmOutputTypes type)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 124;
            RegisterCount = 1;
            Type = type;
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
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                byte[] typeAry = new byte[2];
                // バイトオーダー
                if (BitConverter.IsLittleEndian)
                {
                    typeAry[0] = data[4];
                    typeAry[1] = data[3];
                }
                else
                {
                    typeAry[0] = data[3];
                    typeAry[1] = data[4];
                }

                // The raw register is read as signed and cast straight to the enum. A number with
                // no matching member is kept as it is, without an error.
                Type = (AlarmOutputTypes)BitConverter.ToInt16(typeAry, 0);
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
                // Only 16 bits of the enum value go into the register.
                var typeAry = BitConverter.GetBytes((short)Type);
                // バイトオーダー
                if (BitConverter.IsLittleEndian)
                {
                    pack[ParameterIndex] = typeAry[1];
                    pack[ParameterIndex + 1] = typeAry[0];
                }
                else
                {
                    pack[ParameterIndex] = typeAry[0];
                    pack[ParameterIndex + 1] = typeAry[1];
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
                // The first mock read for an unknown serial seeds Hold. Reads return Hold until
                // something is written.
                if (!mockAlarmDigitalOutputTypes.ContainsKey(serialNo))
                {
                    mockAlarmDigitalOutputTypes.Add(serialNo, AlarmOutputTypes.Hold);
                }

                Type = mockAlarmDigitalOutputTypes[serialNo];
            }
            else
            {
                // A write adds the serial if it is missing, then overwrites the entry with Type,
                // so the stored value always ends up equal to Type.
                if (!mockAlarmDigitalOutputTypes.ContainsKey(serialNo))
                {
                    mockAlarmDigitalOutputTypes.Add(serialNo, Type);
                }

                mockAlarmDigitalOutputTypes[serialNo] = Type;
            }
        }
        #endregion

    }
}
