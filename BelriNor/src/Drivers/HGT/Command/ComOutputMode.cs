/*
 * Reads or writes the output-mode register at word 1052 as a ConetEnums.OutputModes value, and
 * Code picks the direction. WD selects a single-register write; any other code selects a
 * holding-register read. For a write, GetDataSection builds the big-endian binary word and GetData
 * builds the ASCII frame from OutputMode. For a read, GetData sends no data characters, and the
 * reply is decoded by SetDataSection from binary or by SetData from hex text. DummyResponse sets
 * mode 0 directly.
 */
namespace BelriNor.Drivers.HGT.Command
{
    using System;
    using Solriro.Types;

    /// <summary>
    /// 出力モードの制御用クラス
    /// </summary>
    [Serializable]
    public class ComOutputMode : CommandBase
    {
        #region - Constructor -
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComOutputMode()
        {
            // アドレス設定
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 1052;
            this.LastWordNo = 1052;
            this.StartAddres = 1052;
            this.RegisterCount = 1;
        }

        #endregion

        #region - Property -
        /// <summary>
        /// Set : OutputMode
        /// </summary>
        public ConetEnums.OutputModes OutputMode { get; set; }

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
                // BitConverter.GetBytes puts the low byte first on a little-endian host, so the
                // swap produces the big-endian register image. For example, mode 2 becomes [0x00,
                // 0x02]. Convert.ToInt16 throws OverflowException for an enum value outside the
                // Int16 range.
                byte[] setData = BitConverter.GetBytes(Convert.ToInt16(this.OutputMode));
                data[0] = setData[1];
                data[1] = setData[0];
            }
            else
            {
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
                    // The reversal changes the caller's array in place. It turns the received pair
                    // [0x00, 0x02] into [0x02, 0x00], so ToInt16 reads 2 on a little-endian host.
                    Array.Reverse(data);
                }

                // The cast to Byte keeps only the low 8 bits of the register.
                this.OutputMode = (ConetEnums.OutputModes)(Byte)BitConverter.ToInt16(data, 0);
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
                char[] writeData = BitConverter.ToString(BitConverter.GetBytes(Convert.ToInt16(this.OutputMode))).ToCharArray();
                // BitConverter.ToString renders mode 2 as "02-00". Characters 0 and 1 are the low
                // byte's hex digits, so the frame carries the low byte first.
                sendByteAry[17] = (Byte)writeData[0];
                sendByteAry[18] = (Byte)writeData[1];

                // The high-byte slot is fixed at "00", so the write carries only the low 8 bits of
                // the mode value.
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
                // The first hex digit is shifted up four bits and the second is OR-ed in, so the
                // text "02" becomes 0x02. Only this first pair is read.
                lower <<= 4;
                mptr++;
                lower |= Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);

                this.OutputMode = (ConetEnums.OutputModes)lower;
            }

            return true;
        }

        /// <summary>
        /// ダミー変更
        /// </summary>
        public override void DummyResponse()
        {
            // Sets mode 0 directly, with no received data decoded.
            this.OutputMode = (ConetEnums.OutputModes)0;
        }
        #endregion
    }
}
