/*
 * Reads or switches eco mode at register 108, treating the register's content as a boolean. The
 * constructor used chooses read or write. SetData turns a read response into IsEcoMode, and
 * GetData places a single 0 or 1 byte into a write request. In mock mode a static dictionary keyed
 * by serial number stands in for the device, starting at true.
 */
using System;
using System.Collections.Generic;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// エコモード
    /// </summary>
    public class ComEcoMode : CommandBase
    {
        #region フィールド
        /// <summary>
        /// Static and shared by all instances, keyed by serial number.
        /// </summary>
        private static Dictionary<string, bool> mockEcoMode = new Dictionary<string, bool>();
        #endregion

        #region プロパティ
        public bool IsEcoMode { get; private set; }
        #endregion

        #region コンストラクタ
        public ComEcoMode()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 108;
            RegisterCount = 1;
        }

        public ComEcoMode(bool isEcoMode)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 108;
            RegisterCount = 1;
            IsEcoMode = isEcoMode;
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
                byte[] ecoAry = new byte[2];
                ecoAry[0] = data[3];
                ecoAry[1] = data[4];

                // バイトオーダー
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(ecoAry);
                }

                // ToBoolean looks only at index 0, which after the reversal on a little-endian
                // host is the register's low-order byte. So 0x00, 0x01 gives true and 0x01, 0x00
                // gives false.
                IsEcoMode = BitConverter.ToBoolean(ecoAry, 0);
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
                // GetBytes of a bool yields one byte: 1 for true, 0 for false.
                var ecoAry = BitConverter.GetBytes(IsEcoMode);
                // バイトオーダー
                if (BitConverter.IsLittleEndian)
                {
                    // On a little-endian host the byte goes into the second, low-order position of
                    // the register. The first byte is left as CreateCommandBuffer set it.
                    pack[ParameterIndex + 1] = ecoAry[0];
                }
                else
                {
                    pack[ParameterIndex] = ecoAry[0];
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
                if (!mockEcoMode.ContainsKey(serialNo))
                {
                    // The first mock read for an unknown serial reports eco mode on.
                    mockEcoMode.Add(serialNo, true);
                }

                IsEcoMode = mockEcoMode[serialNo];
            }
            else
            {
                // A write adds the serial if it is missing, then stores IsEcoMode for later mock
                // reads.
                if (!mockEcoMode.ContainsKey(serialNo))
                {
                    mockEcoMode.Add(serialNo, IsEcoMode);
                }

                mockEcoMode[serialNo] = IsEcoMode;
            }
        }
        #endregion

    }
}
