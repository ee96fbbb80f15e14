/*
 * Reads or writes one measurement-mode setting at word and register 2536. GetData and SetData
 * handle the ASCII frame with CommandBase's buffer, BCC and CR helpers. GetDataSection and
 * SetDataSection handle the two-byte Modbus register value. Code picks the direction: WD sends
 * MeasureMode and RD stores the reply into it. It must be set before building or parsing, since
 * function code, section size and frame length follow from it. DummyResponse supplies a fixed mode
 * without I/O.
 */
using System;
using System.Linq;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 測定モードデータ送受信用コマンド
    /// 　サポートしている追加情報はReadかWriteのみ。　問題があれば仕様書確認すること。
    /// </summary>
	[Serializable]
	public class ComMeasureMode : CommandBase
	{
        #region //property.
        /// <summary>
        /// 測定モード
        /// </summary>
        public MeasureModes MeasureMode { get; set; }

        #endregion
        #region //constructor.
        /// <summary>
        /// デフォルトコンストラクタ.
        /// </summary>
        public ComMeasureMode()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            // This is a single-word request: "02536" fills both five-digit address fields at bytes
            // 7–16, and an RD reply should be 6 + 4 + 3 = 13 bytes.
            this.FirstWordNo = 2536;
            this.LastWordNo = 2536;

            // In the Modbus header 2536 becomes 09 E8, and for a read the register count follows
            // as 00 01.
            this.StartAddres = 2536;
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
                // WD uses function 6, with a 2-byte data section and a 4-byte header. RD uses
                // function 3, with a 6-byte header and no data section.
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
                // Swapping GetBytes' two bytes sends the high byte first on a little-endian host:
                // value 3 becomes {00, 03}. A read returns null instead.
                var tmpBuf = BitConverter.GetBytes((Int16)this.MeasureMode);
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
                // The reversal happens in the caller's array. On a little-endian host {00, 03}
                // becomes {03, 00}, and ToInt16 reads 3.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(data);
                }

                // Only the low 8 bits survive the Byte cast, and the enum cast accepts values that
                // have no named member.
                this.MeasureMode = (MeasureModes)((Byte)BitConverter.ToInt16(data, 0));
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
                /// #RC　　⇒　54 4F 30 32 53 43 31 33 30 30 30 30 30 30 31 33 30 32 0000 97 0D
                ///
                ///  　　　　　　　　  ↓ ↓ ← TO + OFFSET + 通信エリアを除く全体バイト数
                /// 　　　　　　　　　⇒　30 31 33 30
                ///  #RC ← 通信エリア　　⇒　23 52 43
                ///                      　　　　↓↓↓↓ ← データ部分（設定する場合は00を設定すること）
                ///                　　　　　　　　⇒　30 30 30 30
                ///                                  　　　　　↓↓ BCC（2B）
                ///                            　　　　　　　 　 97
                ///                                      　　　　 ↓ CR（1B）。 
                ///         ↓ ↓ロック番地 
                ///         ⇒　30 30 30 30 31 33 30 32 ⇒ 00001302（H0902） MDLレジスタ
                /// SCは固定。
                buffer = CreateCommandBuffer(4);

                /// データ部
                var param = BitConverter.ToString(BitConverter.GetBytes((Int16)this.MeasureMode)).ToCharArray();

                // Writes the two hex digits of GetBytes' first byte, then "00". Value 3 on a
                // little-endian host gives "03-00", so the data field reads "0300" in a 24-byte
                // frame.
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
                // Skips the six-character reply prefix, so index 6 points at the first data
                // character.
                int index = ResponseExceptionIndex + 4;

                /// 取得データのフォーマットは下記に従う　⇒　
                /// %01$RD30000030 30 0 0$**CR
                ///                |  == \r\t\t\z\o\del**_addrr = {char[4]}
                ///                　　　　　⇓デバイス番地
                ///          青丸　⇒　30 30 30 30 31 33 30 32 ⇒ 00001302（H0902） MDLレジスタ
                Byte param = Convert.ToByte(Encoding.ASCII.GetString(data, index, 1), 16);
                // Two hex characters form one byte, the first being the high nibble: "1A" gives
                // 0x10 | 0xA = 26. The word's other two characters are ignored.
                param <<= 4;
                index++;
                param |= Convert.ToByte(Encoding.ASCII.GetString(data, index, 1), 16);
                

                this.MeasureMode = (MeasureModes)(param);
            }
            return true;
        }
        
        /// <summary>
        /// ダミー応答を設定する
        /// </summary>
        public override void DummyResponse()
        {
            // A fixed OpeMT value for dummy operation; no frame is built or checked.
            this.MeasureMode = MeasureModes.OpeMT;
        }
        #endregion
    }
}
