/*
 * Reads a block of consecutive registers starting at address 14000 and keeps one byte from each as
 * the stored data count. The caller picks how many registers through the constructor. SetData then
 * walks the response register by register.
 */
using Solriro.Drivers;
using System;
using System.Collections.Generic;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// バッファ格納データ数取得
    /// </summary>
    public class ComBuffInfo : CommandBase
    {
        #region プロパティ
        /// <summary>
        /// Entries are appended and never cleared. Calling SetData or DummyResponse twice on one
        /// instance doubles the entries.
        /// </summary>
        public List<byte> BuffInfo { get; private set; } = new List<byte>();
        #endregion

        #region コンストラクタ
        /// <summary>
        /// count becomes RegisterCount, and therefore the number of entries each SetData adds.
        /// </summary>
        public ComBuffInfo(int count)
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 14000;
            RegisterCount = count;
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
                for (int i = 0; i < RegisterCount; i++)
                {
                    byte[] infoAry = new byte[2];
                    // For register i the bytes sit at 3 + 2i and 4 + 2i, so register 2 reads bytes
                    // 7 and 8.
                    int byteLength = 2 + (i * 2);
                    infoAry[0] = data[byteLength + 1];
                    infoAry[1] = data[byteLength + 2];

                    // バイトオーダー
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(infoAry);
                    }

                    // After the reversal on a little-endian host, index 0 holds the register's
                    // second wire byte, its low-order byte. A register value above 255 therefore
                    // loses its high byte here.
                    BuffInfo.Add(infoAry[0]);
                }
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
            for (int i = 0; i < RegisterCount; i++)
            {
                // Calls the mock source once per register, which adds RegisterCount entries.
                BuffInfo.Add(ComObject.Instance.GetHLG2BuffInfo(serialNo));
            }
        }
        #endregion

    }
}
