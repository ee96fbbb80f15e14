/*
 * Reads or writes the preset-data register at word 1132 as a PresetDataTypes value, with Code
 * picking the direction. A WD command sends the value with a single-register write. It is encoded
 * as a big-endian binary word by GetDataSection and as ASCII hex, low byte first, by GetData. Any
 * other code sends a holding-register read with no data characters, and the reply is decoded by
 * SetDataSection from binary or by SetData from hex text. DummyResponse sets Normal.
 */
namespace BelriNor.Drivers.HGT.Command
{
    using System;

    /// <summary>
    /// プリセットデータ指定指令用クラス
    /// </summary>
    [Serializable]
    public class ComPresetData : CommandBase
    {
        #region - Constructor -
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComPresetData()
        {
            // アドレス設定
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 1132;
            this.LastWordNo = 1132;
            this.StartAddres = 1132;
            this.RegisterCount = 1;
        }

        #endregion
        #region - Property -
        /// <summary>
        /// Set : PresetData
        /// </summary>
        public PresetDataTypes PresetDataType { get; set; }
        /// <summary>
        /// Get:ModbusのFunctionコード
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                if (this.Code == CommandCodeTypes.WD)
                {
                    return FunctionCodeTypes.PresetSingleRegister;
                }
                else
                {
                    return FunctionCodeTypes.ReadHoldingRegister;
                }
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
                // GetBytes returns the low byte first on a little-endian host, so the swap puts
                // the high byte in data[0]. A value of 1 becomes [0x00, 0x01]. Convert.ToInt16
                // throws OverflowException for an enum value outside Int16.
                byte[] setData = BitConverter.GetBytes(Convert.ToInt16(this.PresetDataType));
                data[0] = setData[1];
                data[1] = setData[0];
            }
            else
            {
                // The null return marks that a read sends no data section.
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
            // 読み込み命令時
            if (this.Code == CommandCodeTypes.RD)
            {
                // 受信データ編集
                if (BitConverter.IsLittleEndian)
                {
                    // The caller's array is reversed in place, so [0x00, 0x01] becomes [0x01,
                    // 0x00] and ToInt16 reads 1 on a little-endian host.
                    Array.Reverse(data);
                }

                // Casting through Byte drops the upper 8 bits of the register.
                this.PresetDataType = (PresetDataTypes)(Byte)BitConverter.ToInt16(data, 0);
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
            Byte[] sendByteAry;

            // 書き込み命令時
            if (this.Code == CommandCodeTypes.WD)
            {
                sendByteAry = CreateCommandBuffer(4);

                // ASCIIに変換
                char[] writeData = BitConverter.ToString(BitConverter.GetBytes(Convert.ToInt16(this.PresetDataType))).ToCharArray();
                // For a value of 1, ToString gives "01-00". Only its first two characters, the low
                // byte, are copied.
                sendByteAry[17] = (Byte)writeData[0];
                sendByteAry[18] = (Byte)writeData[1];

                // The high byte is always sent as "00", so only the low 8 bits of the value are
                // written.
                sendByteAry[19] = 0x30;
                sendByteAry[20] = 0x30;
            }
            else
            {
                sendByteAry = CreateCommandBuffer(0);
            }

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

            // 読み込み命令時
            if (this.Code == CommandCodeTypes.RD)
            {
                // データ欄格納位置
                int mptr = 6;

                // 下位バイトの取得
                byte lower = Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);
                lower <<= 4;
                mptr++;
                // The two hex characters at offsets 6 and 7 are combined into one byte, high digit
                // first, so "01" gives 1.
                lower |= Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);

                this.PresetDataType = (PresetDataTypes)lower;
            }

            return true;
        }

        /// <summary>
        /// ダミー変更
        /// </summary>
        public override void DummyResponse()
        {
            // Sets Normal directly, without decoding any reply.
            this.PresetDataType = PresetDataTypes.Normal;
        }
        #endregion
    }
}
