/*
 * Reads or writes the measurement-cycle setting at word and register 1178. In the ASCII path,
 * GetData builds the frame and SetData checks the BCC and reads the value. In the Modbus path,
 * GetDataSection and SetDataSection move a big-endian two-byte register. Code must be set to WD or
 * RD before use, since CodeType, DataSectionSize, frame length and whether the property is read or
 * written all depend on it. DummyResponse sets Standard without communicating.
 */
using System;
using System.Linq;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 率積算周期データ送受信用コマンド
    /// 　サポートしている追加情報はReadかWriteのみ。　問題があれば仕様書確認すること。
    /// </summary>
	[Serializable]
    public class ComMeasurementCycle : CommandBase
    {
        #region //property.
        /// <summary>
        /// 測定周期
        /// </summary>
        public MeasurementCycles MeasurementCycle { get; set; }

        #endregion
        #region //constructor.
        /// <summary>
        /// デフォルトコンストラクタ.
        /// </summary>
        public ComMeasurementCycle()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            // Word 1178 serves as both the first and last address. That makes one word, written as
            // "01178" twice, with a 13-byte RD reply expected.
            this.FirstWordNo = 1178;
            this.LastWordNo = 1178;

            // 1178 is 0x049A, sent in the Modbus header as 04 9A, followed by count 00 01 on a
            // read.
            this.StartAddres = 1178;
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
                // Function 6 gives a 2-byte data section and a 4-byte header; otherwise function 3
                // is used with a 6-byte header and no data section.
                if(this.Code == CommandCodeTypes.WD)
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
                // After the swap the high byte comes first on a little-endian host: value 1
                // becomes {00, 01}. A read has no data section and gets null.
                var tmpBuf = BitConverter.GetBytes((Int16)this.MeasurementCycle);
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
                // Reverses the caller's bytes in place, so {00, 01} becomes {01, 00}, which
                // ToInt16 reads as 1 on a little-endian host.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(data);
                }

                // The Byte cast drops the high 8 bits, so 0x0201 becomes 1 before the enum cast,
                // which does no range check.
                this.MeasurementCycle = (MeasurementCycles)((Byte)BitConverter.ToInt16(data, 0));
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
                var param = BitConverter.ToString(BitConverter.GetBytes((Int16)this.MeasurementCycle)).ToCharArray();

                // The data field is GetBytes' first byte as two hex characters, plus "00". Value 1
                // on a little-endian host gives "01-00", so the field is "0100" in a 24-byte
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
                // Index 6 is the first data character, just past the six-character reply prefix.
                int index = ResponseExceptionIndex + 4;

                /// 取得データのフォーマットは下記に従う　⇒　
                /// %01$RD30000030 30 0 0$**CR
                ///                | ⇓デバイス終了番地
                ///          青丸　⇒　30 30 30 30 31 33 30 32 ⇒ 00001302（H0902） MDLレジスタ
                Byte param = Convert.ToByte(Encoding.ASCII.GetString(data, index, 1), 16);
                // The high nibble comes first: "0A" gives 0 << 4 | 10 = 10. The word's last two
                // characters are not read.
                param <<= 4;
                index++;
                param |= Convert.ToByte(Encoding.ASCII.GetString(data, index, 1), 16);
                

                this.MeasurementCycle = (MeasurementCycles)(param);
            }
            return true;
        }
        
        /// <summary>
        /// ダミー応答を設定する
        /// </summary>
        public override void DummyResponse()
        {
            this.MeasurementCycle = MeasurementCycles.Standard;
        }
        #endregion
    }
}
