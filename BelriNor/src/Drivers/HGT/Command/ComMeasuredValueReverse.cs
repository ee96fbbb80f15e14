/*
 * Reads or writes a single true/false flag at word and register 3014. The constructor chosen fixes
 * Code: the parameterless one builds a read, and the bool one builds a write of the given value.
 * GetData and SetData carry the flag in the ASCII frame, while GetDataSection and SetDataSection
 * carry it in a two-byte Modbus register. Both decoders read one byte and treat any nonzero byte
 * as true.
 */
using System;
using System.Linq;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
	[Serializable]
	public class ComMeasuredValueReverse : CommandBase
	{
        #region //property.
        /// <summary>
        /// 反転
        /// </summary>
        public bool IsReverse { get; private set; }
        #endregion

        #region //constructor.
        /// <summary>
        /// 反転取得
        /// </summary>
        public ComMeasuredValueReverse()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 3014;
            this.LastWordNo = 3014;
            // Code is set here, unlike in the enum setting commands, so a new instance is ready to
            // read.
            this.Code = CommandCodeTypes.RD;

            this.StartAddres = 3014;
            this.RegisterCount = 0x1;
        }

        /// <summary>
        /// 反転設定
        /// </summary>
        public ComMeasuredValueReverse(bool isReverse)
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 3014;
            this.LastWordNo = 3014;
            this.Code = CommandCodeTypes.WD;
            // The flag to send is fixed at construction, because the setter is private.
            this.IsReverse = isReverse;

            this.StartAddres = 3014;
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
                // WD selects function 6 and a 2-byte data section; RD selects function 3 and none.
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
        /// 管理取得コマンドオブジェクトから情報を取得する
        /// </summary>
        /// <param name="obj">管理情報取得コマンド</param>
        /// <returns>@true 情報の取得に成功した 
        ///          @false 情報の取得に失敗した</returns>
        public override byte[] GetDataSection()
        {
            /// 管理情報コマンドデータセクション情報を書き込み
            byte[] buf = new byte[base.DataSectionSize];
            if (Code == CommandCodeTypes.WD)
            {
                // GetBytes(bool) gives one byte, which is stored in the second slot, so true is
                // sent as the big-endian register value {00, 01}. RD returns null below.
                var tmpBuf = BitConverter.GetBytes(this.IsReverse);
                buf[1] = tmpBuf[0];
            }
            else
            {
                return null;
            }
            return buf;
           
        }

        /// <summary>
        /// データセクションを設定する。
        /// </summary>
        /// <param name="data"></param>
        public override bool SetDataSection(byte[] data)
        {
            if (Code == CommandCodeTypes.RD)
            {
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(data);
                }
                // The caller's {00, 01} is reversed in place to {01, 00} on a little-endian host.
                // ToBoolean reads only index 0, so any nonzero low byte gives true.
                this.IsReverse = BitConverter.ToBoolean(data, 0);
            }
            return true;
        }

        /// <summary>
        /// Com.データ取得
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            // The flag becomes the 16-bit number 1 or 0. On a little-endian host GetBytes(1) is
            // {01, 00}, and "01-00" without the dash is "0100". All four characters then fill the
            // data field.
            Int16 tmpReverse = this.IsReverse ? (short)1 : (short)0;
            /// 設定時はデータ刻みのデータをつくる
            byte[] buffer;
            if (Code == CommandCodeTypes.WD)
            {
                /// パラメータ設定処理
                ///
                /// データ生成フォーマットは下記に従う　⇒　
                /// #RC、TO + OFFSET + 通信エリアを除く全体バイト数 + 通信エリア + データ部分 + BCC + CR
                /// ＜例＞
                /// #RC　　⇒　54 4F 30 32 53 43 31 33 30 30 30 30 30 30 31 33 30 31 0000 72 0D
                /// 
                ///  　　　　　　　  ↓ ↓ ← TO + OFFSET + 通信エリアを除く全体バイト数 
                /// 　　　　　　　　　⇒　30 31 33 30
                ///  #RC ← 通信エリア　　⇒　23 52 43
                ///                      　　　　↓↓↓↓ ← データ部分（設定する場合は00を設定すること）
                ///                　　　　　　　　⇒　30 30 30 30
                ///                                  　　　　　↓↓ BCC（2B）
                ///                            　　　　　　　 　 72
                ///                                      　　　　 ↓ CR（1B）。 
                ///         ↓ ↓ロック番地 
                ///         ⇒　30 30 30 30 31 33 30 32 ⇒ 00001302（H0902） MDLレジスタ
                /// 
                /// 
                buffer = CreateCommandBuffer(4);

                /// データ部
                var param = BitConverter.ToString(BitConverter.GetBytes(tmpReverse)).Replace("-", string.Empty).ToCharArray();
                
                buffer[ParameterOffset] = (Byte)param[0];
                buffer[ParameterOffset + 1] = (Byte)param[1];
                buffer[ParameterOffset + 2] = (Byte)param[2];
                buffer[ParameterOffset + 3] = (Byte)param[3];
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
            if(this.Code == CommandCodeTypes.RD) 
            {
                int index = ResponseExceptionIndex + 4;

                /// 取得データのフォーマットは下記に従う　⇒　
                /// %01$RD30000030 30 0$**CR
                ///           ⇓デバイス終了番地    
                ///                
                ///          青丸　⇒　30 30 ⇒ 0000（H0000） LNKレジスタ  
                byte param = Convert.ToByte(Encoding.ASCII.GetString(data, index, 2), 16);
            
                // Only the first two characters are parsed, as one hex byte: "01" from the "0100"
                // layout built above gives true, and "00" gives false.
                this.IsReverse = (param == 0x00 ? false : true);
            }
            return true;
        }
 

        /// <summary>
        /// ダミー応答を設定する
        /// </summary>
        /// <param name="serialNo"></param>
        public void DummyResponse(string serialNo)
        {
            // This is an overload, not an override, and serialNo is not read. Callers using the
            // parameterless DummyResponse reach the empty base method instead.
            this.IsReverse = false;
        }
        #endregion
    }
}
