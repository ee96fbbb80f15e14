/*
 * Reads or writes one measurement-direction setting stored at word and register 1142. It has two
 * encodings built on CommandBase. GetData builds an ASCII frame and SetData checks and parses the
 * reply. GetDataSection and SetDataSection move a two-byte Modbus register. Code selects the
 * direction: WD sends MeasureDirection and RD fills it from a reply. Code must be set before any
 * call, because the function code, section size and frame length all depend on it. DummyResponse
 * sets a fixed value without any I/O.
 */
using System;
using System.Linq;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 測定方向データ送受信用コマンド
    /// 　サポートしている追加情報はReadかWriteのみ。　問題があれば仕様書確認すること。
    /// </summary>
	[Serializable]
	public class ComMeasureDirection : CommandBase
	{
        #region //property.
        /// <summary>
        /// 測定方向
        /// </summary>
        public MeasureDirections MeasureDirection { get; set; }
        #endregion

        #region //constructor.
        /// <summary>
        /// デフォルトコンストラクタ.
        /// </summary>
        public ComMeasureDirection()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            // Equal first and last word numbers make a one-word request. "01142" is written twice
            // at bytes 7–16, and an RD reply is expected to be 6 + 1 × 4 + 3 = 13 bytes.
            this.FirstWordNo = 1142;
            this.LastWordNo = 1142;

            // CreateModbusCommandHeader uses these: 1142 is 0x0476, sent as 04 76, and for a read
            // the count follows as 00 01.
            this.StartAddres = 1142;
            this.RegisterCount = 0x1;
        }
        #endregion

        #region //method.
        /// <summary>
        /// Function code.
        /// </summary>
        protected override CommandBase.FunctionCodeTypes CodeType
        {
            get
            {
                // WD selects Modbus function 6, which makes DataSectionSize 2 and ModbusHeaderSize
                // 4. RD, the only other value, reads with function 3 and no data section.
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
        
        /// <summary>
        /// データセクションに情報を書き込む
        /// </summary>
        /// <param name="obj">管理情報コマンド</param>
        /// <returns>@true データセクションに情報を書き込むことに成功した 
        ///          @false データセクションに情報を書き込むことに失敗した</returns>
        public override Byte[] GetDataSection()
        {
            /// 管理情報コマンドデータセクション情報を書き込み
            byte[] buf = new byte[DataSectionSize];
            if (Code == CommandCodeTypes.WD)
            {
                // GetBytes follows host byte order, so taking index 1 and then 0 puts the high
                // byte first on a little-endian host: value 2 gives {00, 02}. For RD the method
                // returns null rather than the buffer.
                var tmpBuf = BitConverter.GetBytes((Int16)this.MeasureDirection);
                buf[0] = tmpBuf[1];
                buf[1] = tmpBuf[0];
            }
            else
            {
                return null;
            }
            return buf;
        }

        public override bool SetDataSection(byte[] data)
        {
            if (Code == CommandCodeTypes.RD)
            {
                // The register arrives high byte first. Reversing it in place changes the caller's
                // array and lets ToInt16 read it on a little-endian host: {00, 02} becomes {02,
                // 00}, which gives 2.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(data);
                }

                // The Byte cast keeps only the low 8 bits, so register 0x0102 yields 2. The enum
                // cast does no range check.
                this.MeasureDirection = (MeasureDirections)((Byte)BitConverter.ToInt16(data, 0));
            }
            return true;
        }

        /// <summary>
        /// Com.データ取得
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            byte[] buffer;
            /// 設定時はデータ刻みのデータをつくる
            if (Code == CommandCodeTypes.WD)
            {
                /// パラメータ設定処理
                ///
                /// データ生成フォーマットは下記に従う
                ///　　　                                                 データ（11byte目以降）
                /// コマンド：#RC、TO + OFFSET + 通信エリアを除く全体バイト数 + 通信エリア + データ部分 + BCC + CR
                /// ＜例＞
                /// #RC　　⇒　54 4F 30 32 53 43 31 33 30 30 30 30 30 30 30 31 33 30 31 0000 72 0D
                ///
                ///  　　　　　　　　  ↓ ↓ ← TO + OFFSET + 通信エリアを除く全体バイト数
                /// 　　　　　　　　　⇒　30 31 33 30
                ///  #RC ← 通信エリア　　⇒　23 52 43
                ///                      　　　　↓↓↓↓ ← データ部分（設定する場合は00を設定すること）
                ///                　　　　　　　　⇒　30 30 30 30
                ///                                  　　　　　↓↓ BCC（2B）
                ///                            　　　　　　　 　 72
                ///                                      　　　　 ↓ CR（1B）。 
                ///         ↓ ↓ロック番地 
                ///         ⇒　30 30 30 30 31 33 30 32 ⇒ 00001302（H0902） MDLレジスタ
                /// SCは固定。
                buffer = CreateCommandBuffer(4);

                /// データ部
                var param = BitConverter.ToString(BitConverter.GetBytes((Int16)this.MeasureDirection)).ToCharArray();

                // The data field is the two hex characters of GetBytes' first byte, followed by
                // "00". On a little-endian host value 1 gives "01-00", so the field is "0100".
                // Only that first byte reaches the frame, which totals 24 bytes for WD.
                buffer[ParameterOffset] = (Byte)param[0];
                buffer[ParameterOffset + 1] = (Byte)param[1];
                buffer[ParameterOffset + 2] = 0x30;
                buffer[ParameterOffset + 3] = 0x30;
            }
            else
            {
                /// 参照時はデータ部なし
                buffer = CreateCommandBuffer();
            }

            /// Com.BCC,CR
            WriteFotter(ref buffer);

            return buffer;
        }
            

        /// <summary>
        /// Com.データ設定
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool SetData(Byte[] data)
        {
            /// 基本データ取得
            if (!base.SetData(data))
            {
                return false;
            }

            /// 参照時のみ追加データ取得
            if (this.Code == CommandCodeTypes.RD)
            {
                // Index 6 is the first character after the six-character reply prefix, such as
                // "%01$RD" in the format below.
                int index = ResponseExceptionIndex + 4;

                /// 取得データのフォーマットは下記に従う　⇒　
                /// %01$RD30000030 30 0 0$**CR
                ///                |  == \r\t\t\o\del**_addrr = {char[4]}
                ///                　　　　　⇓デバイス番地
                ///          青丸　⇒　30 30 30 30 31 33 30 32 ⇒ 00001302（H0902） MDLレジスタ
                Byte param = Convert.ToByte(Encoding.ASCII.GetString(data, index, 1), 16);
                // The first hex character is the high nibble: "02" gives (0x0 << 4) | 0x2 = 2.
                // Only the first two of the word's four characters are read.
                param <<= 4;
                index++;
                param |= Convert.ToByte(Encoding.ASCII.GetString(data, index, 1), 16);
                

                this.MeasureDirection = (MeasureDirections)(param);
            }
            return true;
        }
 
        /// <summary>
        /// ダミー応答を設定する
        /// </summary>
        public override void DummyResponse()
        {
            this.MeasureDirection = MeasureDirections.Top;
        }
        #endregion
    }
}
