/*
 * Reads two holding registers starting at word 2890 and splits them into the byte values
 * FirstPoint and EndPoint. It uses HeaderTypes.Extension, unlike the other commands that set
 * Header to Normal. Every request is a holding-register read, and GetData sends no data
 * characters. A reply is decoded by SetDataSection from binary or by SetData from ASCII hex. The
 * two routes do not take the bytes from the same places: SetData takes the first hex pair as
 * FirstPoint, while SetDataSection takes the high byte of the first 16-bit value. DummyResponse
 * gives the range 0 to 255.
 */
namespace BelriNor.Drivers.HGT.Command
{
    using System;

    /// <summary>
    /// 基準波形更新範囲指定用クラス
    /// </summary>
    [Serializable]
    public class ComReferenceWaveInfo : CommandBase
    {
        #region - Constructor -
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComReferenceWaveInfo()
        {
            // アドレス設定
            this.Header = HeaderTypes.Extension;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 2890;
            this.LastWordNo = 2891;
            this.StartAddres = 2890;
            this.RegisterCount = 2;
        }

        #endregion
        #region - Property -
        /// <summary>
        /// Set : ReferenceWaveInfo
        /// </summary>
        public WaveTypes TargetWave { get; set; }

        /// <summary>
        /// Get:FirstPoint
        /// </summary>
        public byte FirstPoint { get; private set; }

        /// <summary>
        /// Get:EndPoint
        /// </summary>
        public byte EndPoint { get; private set; }

        /// <summary>
        /// Get:ModbusのFunctionコード
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // The function code is a read whatever Code holds.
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


            if (this.Code == CommandCodeTypes.RD)
            {
                // 受信データ編集
                byte[] readData = new byte[4];
                readData[0] = data[2];
                readData[1] = data[3];
                readData[2] = data[0];
                readData[3] = data[1];

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(readData);
                }

                // On a little-endian host, ToInt16 takes data[0] as the low byte and data[1] as
                // the high byte. data must hold at least 2 bytes.
                Int16 readData16 = BitConverter.ToInt16(data, 0);
                // readData16 is promoted to int with sign extension, so the mask is needed. For
                // data [0x10, 0xF0] the value is 0xF010 (negative), the mask keeps 0xF000, and the
                // shift gives FirstPoint 240 and EndPoint 16. Convert.ToByte never overflows here.
                this.FirstPoint = Convert.ToByte((readData16 & 0xff00) >> 8);
                this.EndPoint = Convert.ToByte((readData16 & 0x00ff));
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
            byte lower = Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);
            lower <<= 4;
            mptr++;
            // Two hex digits at offsets 6 and 7 form FirstPoint. Unlike SetDataSection, this runs
            // without checking Code.
            lower |= Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);
            this.FirstPoint = lower;

            // 上位バイトの取得
            mptr++;
            byte hiher = Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);
            hiher <<= 4;
            mptr++;
            // The next pair, at offsets 8 and 9, forms EndPoint, so the text "00FF" gives 0 and
            // 255.
            hiher |= Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);
            this.EndPoint = hiher;

            return true;
        }

        /// <summary>
        /// ダミー変更
        /// </summary>
        public override void DummyResponse()
        {
            // Sets the full byte range, 0 to 255, directly.
            this.FirstPoint = 0;
            this.EndPoint = 255;
        }
        #endregion
    }
}
