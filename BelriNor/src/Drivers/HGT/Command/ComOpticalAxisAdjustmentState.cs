/*
 * Reads the holding register at word 2730 and takes the optical-axis adjustment status from its
 * top three bits. The read request has no data characters. A reply can be decoded from a binary
 * register image by SetDataSection or from ASCII hex text by SetData, and each sets
 * AxisAdjustmentStatus by itself. SetDataSection decodes only when Code is RD, while SetData
 * decodes after any successful CommandBase check.
 */
namespace BelriNor.Drivers.HGT.Command
{
    using System;

    /// <summary>
    /// 光軸調整指令(状態取得)
    /// </summary>
    [Serializable]
    public class ComOpticalAxisAdjustmentState : CommandBase
    {
        #region - Constructor -
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComOpticalAxisAdjustmentState()
        {
            // アドレス設定
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 2730;
            this.LastWordNo = 2730;
            this.StartAddres = 2730;
            this.RegisterCount = 1;
        }

        #endregion

        #region - Property -
        /// <summary>
        /// Set : OpticalAxisAdjustmentState
        /// </summary>
        public OpticalAxisAdjustmentStatus AxisAdjustmentStatus { get; private set; }

        /// <summary>
        /// Get:ModbusのFunctionコード
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                return FunctionCodeTypes.ReadHoldingRegister;
            }
        }
        #endregion

        #region - Method -
        /// <summary>
        /// Get:データ部分の送信用のデータ作成
        /// </summary>
        /// <returns>データ部分の送信用のデータ</returns>
        public override byte[] GetDataSection()
        {
            return base.GetDataSection();
        }

        /// <summary>
        /// Set:所定のバイト列からデータ部分のフィールドに値を設定
        /// </summary>
        /// <param name="data">设置するDataデータ</param>
        /// <returns>true 成功,false 失敗</returns>
        public override bool SetDataSection(byte[] data)
        {
            // 読み込み命令時
            if (this.Code == CommandCodeTypes.RD)
            {
                // 受信データ編集
                if (BitConverter.IsLittleEndian)
                {
                    // The reversal changes the caller's array in place. On a little-endian host it
                    // turns a received big-endian pair [hi, lo] into [lo, hi], so data[1] is the
                    // high byte.
                    Array.Reverse(data);
                }

                // Shifting the high byte right by 5 keeps register bits 13 to 15. For example, a
                // high byte of 0x60 (0110 0000) gives status 3.
                this.AxisAdjustmentStatus = (OpticalAxisAdjustmentStatus)(Byte)(data[1] >> 5);

            }

            return true;
        }

        /// <summary>
        /// Get:送信用データ作成
        /// </summary>
        /// <returns>送信用データを作成</returns>
        public override byte[] GetData()
        {
            // 送信用データ領域を確保する
            Byte[] sendByteAry = CreateCommandBuffer(0);

            // フッター部分を作成
            WriteFotter(ref sendByteAry);

            // 返却
            return sendByteAry;
        }

        /// <summary>
        /// Set:受信データをByte[]フィールドに設定
        /// </summary>
        /// <param name="data">设置データ</param>
        /// <returns>true 成功,false 失敗</returns>
        public override bool SetData(byte[] data)
        {
            // フッター・ヘッダーの設定
            if (!base.SetData(data))
            {
                return false;
            }

            // データ欄格納位置
            int mptr = 6;

            // 下位バイトの取得
            int lower = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);
            // Four hex characters starting at offset 6 are read as two pairs. The first pair
            // becomes lower and the second becomes hiher. Convert.ToInt32 with base 16 throws
            // FormatException on a non-hex character.
            lower <<= 4;
            mptr++;
            lower |= Convert.ToInt32(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);

            // 上位バイトの取得
            mptr++;
            int hiher = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);
            hiher <<= 4;
            mptr++;
            hiher |= Convert.ToInt32(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);

            // 補正値の作成
            UInt16 adjdt = (UInt16)((hiher << 8) | lower);
            // Example: the text "0060" gives lower 0x00 and hiher 0x60. adjdt is then 0x6000, and
            // (0x6000 >> 13) & 7 is 3. The mask drops everything below bit 13.
            this.AxisAdjustmentStatus = (OpticalAxisAdjustmentStatus)(Byte)((adjdt >> 13) & 0x07);

            return true;
        }
        #endregion
    }
}
