/*
 * Reads or writes a signed 32-bit preset value held in two holding registers, words 1130 and 1131.
 * A WD command uses a multiple-register write; any other code uses a holding-register read. The
 * value travels low 16-bit word first in both forms. In binary, GetDataSection and SetDataSection
 * keep each word big-endian. In ASCII, GetData and SetData write the four bytes as hex, least
 * significant byte first. Each write encoding and its matching decoder return the same Int32,
 * negative values included. DummyResponse sets 0.
 */
namespace BelriNor.Drivers.HGT.Command
{
    using System;

    /// <summary>
    /// プリセット値指令用クラス
    /// </summary>
    [Serializable]
    public class ComPresetValue : CommandBase
    {
        #region - Constructor -
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComPresetValue()
        {
            // アドレス設定
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 1130;
            this.LastWordNo = 1131;
            this.StartAddres = 1130;
            // Two registers are needed for 32 bits, so LastWordNo is one past FirstWordNo and
            // RegisterCount is 2.
            this.RegisterCount = 2;
        }

        #endregion

        #region - Property -
        /// <summary>
        /// Set : PresetValue
        /// </summary>
        public Int32 PresetValue { get; set; }

        /// <summary>
        /// Get:ModbusのFunctionコード
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                if (this.Code == CommandCodeTypes.WD)
                {
                    // A single-register write cannot carry 32 bits, so writes use the
                    // multiple-register function.
                    return FunctionCodeTypes.ForceMultipleRegisters;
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
                // On a little-endian host GetBytes gives least significant byte first. For
                // 0x12345678 that is [0x78,0x56,0x34,0x12], and the swaps produce
                // [0x56,0x78,0x12,0x34]: low word first, each word big-endian. DataSectionSize
                // must be at least 4.
                byte[] setData = BitConverter.GetBytes(this.PresetValue);
                data[0] = setData[1];
                data[1] = setData[0];
                data[2] = setData[3];
                data[3] = setData[2];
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
                byte[] readData = new byte[4];
                // Swapping the word pairs turns [0x56,0x78,0x12,0x34] into [0x12,0x34,0x56,0x78],
                // the full big-endian value. data must hold at least 4 bytes.
                readData[0] = data[2];
                readData[1] = data[3];
                readData[2] = data[0];
                readData[3] = data[1];

                if (BitConverter.IsLittleEndian)
                {
                    // After reversal, [0x78,0x56,0x34,0x12] is read by ToInt32 as 0x12345678,
                    // matching what GetDataSection encoded.
                    Array.Reverse(readData);
                }

                this.PresetValue = BitConverter.ToInt32(readData, 0);
            }
            return true;
        }

        /// <summary>
        /// Get:送信用データ作成
        /// </summary>
        /// <returns>送信用データを作成</returns>
        public override byte[] GetData()
        {
            Byte[] sendByteAry;

            // 書き込み命令時
            if (this.Code == CommandCodeTypes.WD)
            {
                // The 8 passed in matches the eight hex characters written at positions 17 to 24.
                sendByteAry = CreateCommandBuffer(8);

                // ASCIIに変換
                char[] writeData = BitConverter.ToString(BitConverter.GetBytes(this.PresetValue)).ToCharArray();

                // ToString of 0x12345678 gives "78-56-34-12". Indices 0,1,3,4,6,7,9,10 skip the
                // dashes, so the frame carries "78563412", least significant byte first.
                sendByteAry[17] = (Byte)writeData[0];
                sendByteAry[18] = (Byte)writeData[1];

                sendByteAry[19] = (Byte)writeData[3];
                sendByteAry[20] = (Byte)writeData[4];

                sendByteAry[21] = (Byte)writeData[6];
                sendByteAry[22] = (Byte)writeData[7];

                sendByteAry[23] = (Byte)writeData[9];
                sendByteAry[24] = (Byte)writeData[10];
            }
            else
            {
                // 送信用データ領域を確保する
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

                // 下位バイト（上）の取得
                int lower1 = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);
                lower1 <<= 4;
                mptr++;
                lower1 |= Convert.ToInt32(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);
                mptr++;
                int lower2 = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);
                lower2 <<= 4;
                mptr++;
                lower2 |= Convert.ToInt32(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);
                // With the text "78563412" from offset 6, lower1 is 0x78 and lower2 is 0x56.
                // lower2 is shifted up so lower becomes 0x5678. The parser throws FormatException
                // on a non-hex character.
                int lower = (lower2 << 8 | lower1);

                // 上位バイト（下）の取得
                mptr++;
                int hiher1 = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);
                hiher1 <<= 4;
                mptr++;
                hiher1 |= Convert.ToInt32(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);
                mptr++;
                int hiher2 = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);
                hiher2 <<= 4;
                mptr++;
                hiher2 |= Convert.ToInt32(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);
                // The second four characters give hiher1 0x34 and hiher2 0x12, so hiher is 0x1234
                // and the result is 0x12345678. Left shifts never raise overflow, so "FFFFFFFF"
                // produces -1.
                int hiher = (hiher2 << 8 | hiher1);

                // 補正値の作成
                this.PresetValue = (hiher << 16 | lower);

            }

            return true;
        }

        /// <summary>
        /// ダミー変更
        /// </summary>
        public override void DummyResponse()
        {
            // Sets 0 directly, with no reply decoded.
            this.PresetValue = 0;
        }
        #endregion





    }
}
