/*
 * Reads the holding register at word 2734 and stores its low byte as the reference-waveform
 * registration status. Every request is a holding-register read with an empty data part. The reply
 * can be decoded from binary by SetDataSection, which acts only when Code is RD. It can also be
 * decoded from ASCII hex by SetData, which decodes after any successful CommandBase check.
 * DummyResponse sets Done.
 */
namespace BelriNor.Drivers.HGT.Command
{
    using System;

    /// <summary>
    /// 基準波形記録(状態取得)指令用クラス
    /// </summary>
    [Serializable]
    public class ComReferenceWaveRegistState : CommandBase
    {
        #region - Constructor -
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComReferenceWaveRegistState()
        {
            // アドレス設定
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 2734;
            this.LastWordNo = 2734;
            this.StartAddres = 2734;
            this.RegisterCount = 1;
        }
        #endregion    
        #region - Property -
        /// <summary>
        /// Set : ReferenceWaveRegistStatus
        /// </summary>
        public ReferenceWaveRegistStatus ReferenceWaveRegistState { get; private set; }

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
                    // The reversal changes the caller's array in place. A received pair [0x00,
                    // 0x02] becomes [0x02, 0x00], so ToInt16 reads 2 on a little-endian host.
                    Array.Reverse(data);
                }
                // The cast through Byte keeps only the low 8 bits of the register.
                this.ReferenceWaveRegistState = (ReferenceWaveRegistStatus)(Byte)BitConverter.ToInt16(data, 0);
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
            // The hex pair at offsets 6 and 7 becomes one byte, so "02" gives status 2.
            // Convert.ToByte throws FormatException on a non-hex character.
            lower |= Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, mptr, 1), 16);
            this.ReferenceWaveRegistState = (ReferenceWaveRegistStatus)lower;

            return true;
        }

        /// <summary>
        /// ダミー変更
        /// </summary>
        public override void DummyResponse()
        {
            // Sets Done directly, with nothing decoded.
            this.ReferenceWaveRegistState = ReferenceWaveRegistStatus.Done;
        }
        #endregion
    }
}
