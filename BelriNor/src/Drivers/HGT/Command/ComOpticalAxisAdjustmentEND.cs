/*
 * Writes the fixed value zero to one holding register (word 2736) and keeps nothing from the
 * reply. GetDataSection gives the two-byte binary register image for a WD command and null for any
 * other code. GetData builds the ASCII frame, where the same zero is written as four '0' hex
 * characters before the footer. SetData and SetDataSection leave all checking to CommandBase.
 */
namespace BelriNor.Drivers.HGT.Command
{
    using System;

    /// <summary>
    /// 光軸調整指令(終了)
    /// </summary>
    [Serializable]
    public class ComOpticalAxisAdjustmentEnd : CommandBase
    {
        #region - Constructor -
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComOpticalAxisAdjustmentEnd()
        {
            // アドレス設定
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 2736;
            this.LastWordNo = 2736;
            this.StartAddres = 2736;
            // Only one register is addressed, so the first word, the last word and the start
            // address share one number and RegisterCount is 1.
            this.RegisterCount = 1;
        }

        #endregion

        #region - Property -
        /// <summary>
        /// Get:ModbusのFunctionコード
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                return FunctionCodeTypes.PresetSingleRegister;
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
            byte[] data = new byte[this.DataSectionSize];

            //書き込み命令時
            if (this.Code == CommandCodeTypes.WD)
            {
                // new already fills the array with zeros; these lines spell out the zero register
                // word. DataSectionSize must be at least 2.
                data[0] = 0;
                data[1] = 0;
            }
            else
            {
                // Any code other than WD gets null instead of an empty array, so callers must test
                // for null.
                return null;
            }

            return data;
        }

        /// <summary>
        /// Set:所定のバイト列からデータ部分のフィールドに値を設定
        /// </summary>
        /// <param name="data">设置するDataデータ</param>
        /// <returns>true 成功,false 失敗</returns>
        public override bool SetDataSection(byte[] data)
        {
            return base.SetDataSection(data);
        }

        /// <summary>
        /// Get:送信用データ作成
        /// </summary>
        /// <returns>送信用データを作成</returns>
        public override byte[] GetData()
        {
            // 送信用データ領域を確保する
            Byte[] sendByteAry = CreateCommandBuffer(4);

            // 0x30 is ASCII '0', so positions 17 to 20 carry the value as the hex text "0000",
            // which matches the 4 passed to CreateCommandBuffer.
            sendByteAry[17] = 0x30;
            sendByteAry[18] = 0x30;
            sendByteAry[19] = 0x30;
            sendByteAry[20] = 0x30;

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
                // A header or footer failure reported by CommandBase is returned unchanged. On
                // success there is no payload to decode.
                return false;
            }

            return true;
        }
        #endregion
    }
}
