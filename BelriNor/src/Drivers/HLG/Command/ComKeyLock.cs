/*
 * Reads or sets the key lock at register 107, treating the register as a boolean. The
 * parameterless constructor prepares a read, which SetData decodes into KeyLock. The bool
 * constructor prepares a write, and GetData places its single 0 or 1 byte in the request. Mock
 * mode uses a static dictionary per serial number that starts at false.
 */
using System;
using System.Collections.Generic;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// キーロック
    /// </summary>
    public class ComKeyLock : CommandBase
    {
        #region フィールド
        /// <summary>
        /// Static and shared by every instance, with one entry per serial number.
        /// </summary>
        private static Dictionary<string, bool> mockKeyLock = new Dictionary<string, bool>();
        #endregion

        #region プロパティ
        /// <summary>
        /// The value to write, or the value decoded after a read.
        /// </summary>
        public bool KeyLock { get; private set; }
        #endregion

        #region コンストラクタ
        public ComKeyLock()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 107;
            RegisterCount = 1;
        }

        public ComKeyLock(bool keylock)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 107;
            RegisterCount = 1;
            KeyLock = keylock;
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
                byte[] keylockAry = new byte[2];
                keylockAry[0] = data[3];
                keylockAry[1] = data[4];

                // バイトオーダー
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(keylockAry);
                }

                // Only index 0 is read. After the reversal on a little-endian host that is the
                // low-order byte, so any nonzero low byte reads as true and the high byte is
                // ignored.
                KeyLock = BitConverter.ToBoolean(keylockAry, 0);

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
                // A bool converts to one byte: 1 for true, 0 for false.
                var keylockAry = BitConverter.GetBytes(KeyLock);
                // バイトオーダー
                if (BitConverter.IsLittleEndian)
                {
                    // On a little-endian host the byte fills the low-order half of the register.
                    // The high half is left as the buffer was created.
                    pack[ParameterIndex + 1] = keylockAry[0];
                }
                else
                {
                    pack[ParameterIndex] = keylockAry[0];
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
                if (!mockKeyLock.ContainsKey(serialNo))
                {
                    // The first mock read for an unknown serial reports false.
                    mockKeyLock.Add(serialNo, false);
                }

                KeyLock = mockKeyLock[serialNo];
            }
            else
            {
                // Adds the serial if it is missing, then stores KeyLock, so later mock reads
                // return it.
                if (!mockKeyLock.ContainsKey(serialNo))
                {
                    mockKeyLock.Add(serialNo, KeyLock);
                }

                mockKeyLock[serialNo] = KeyLock;
            }
        }
        #endregion

    }
}
