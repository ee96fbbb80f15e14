/*
 * Reads an unsigned 16-bit operation-time count from word 2594 or 2596, chosen by the
 * constructor's flag. Reading is the only mode: CodeType returns function 3 unconditionally, and
 * GetData sends no data field. SetData decodes four hex characters from the ASCII reply and
 * SetDataSection two Modbus register bytes, both giving 0 to 65535. DummyResponse asks ComObject
 * for a value using the same flag.
 */
using System;
using System.Linq;
using System.Text;
using Solriro.Drivers;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 積算運転時間データ送受信用コマンド
    /// 　サポートしている追加情報はReadのみ。　問題があれば仕様書確認すること。
    /// </summary>
	[Serializable]
	public class ComOperationTime : CommandBase
	{
        #region //property.
        /// <summary>
        /// 積算運転時間
        /// </summary>
        public int OperationTime { get; private set; }

        /// <summary>
        /// Kept so that DummyResponse can request the counter matching the constructor's choice.
        /// </summary>
        private readonly bool isControllerForDummyCom;

        #endregion
    
        #region //constructor.
        /// <summary>
        /// デフォルトコンストラクタ.
        /// </summary>
        public ComOperationTime(bool isController)
        {
            this.isControllerForDummyCom = isController;

            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            // true reads word 2594 (0x0A22 in the Modbus header) and false reads word 2596
            // (0x0A24). Either way it is one word, with a 13-byte RD reply.
            if(isController)
            {
                this.FirstWordNo = 2594;
                this.LastWordNo = 2594;
                this.StartAddres = 2594;
            }
            else
            {
                this.FirstWordNo = 2596;
                this.LastWordNo = 2596;
                this.StartAddres = 2596;
            }       
            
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
                return FunctionCodeTypes.ReadHoldingRegister;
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
            return base.GetDataSection();
        }

        /// <summary>
        /// データセクションを設定する。
        /// </summary>
        /// <param name="data"></param>
        public override bool SetDataSection(byte[] data)
        {
            if (Code == CommandCodeTypes.RD)
            {
                // Reverses the caller's array in place, so the high-byte-first register reads
                // correctly on a little-endian host.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(data);
                }
                // Read as an unsigned 16-bit value, so counts of 32768 or more stay positive
                // here, as SetData yields them.
                this.OperationTime = BitConverter.ToUInt16(data, 0);
            }
            return true;
        }

        /// <summary>
        /// Com.データ取得
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            /// 参照時はデータ部なし
            byte[] buffer = CreateCommandBuffer();            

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

            // Parsed whatever Code holds; index 6 is the first data character after the reply
            // prefix.
            int index = ResponseExceptionIndex + 4;

            /// 取得データのフォーマットは下記に従う　⇒　
            /// %01$RD30000030 30 0 0$**CR
            ///          ↑ ↑     ⇓デバイス終了番地      
            ///          == \r\t\t\o\del**_std= {char[4],char[10],char[11],char[12]}
            ///          青丸　⇒　30 30 30 30 31 33 30 32 ⇒ 00001302（H0902） MDLレジスタ  
            Int32 param = Convert.ToByte(Encoding.ASCII.GetString(data, index, 1), 16);
            param <<= 4;
            index++;
            param |= Convert.ToByte(Encoding.ASCII.GetString(data, index, 1), 16);
            index++;
            Int32 param1 = Convert.ToByte(Encoding.ASCII.GetString(data, index, 1), 16);
            param1 <<= 4;
            index++;
            param1 |= Convert.ToByte(Encoding.ASCII.GetString(data, index, 1), 16);

            // The first character pair is the low byte: "3412" gives param = 0x34 and param1 =
            // 0x12, so the result is 0x1234 = 4660.
            this.OperationTime = (param1 << 8) | param;

            return true;
        }
        
        /// <summary>
        /// ダミー応答を設定する
        /// </summary>
        public override void DummyResponse()
        {
            // The value comes from ComObject rather than from any reply.
            this.OperationTime = ComObject.Instance.GetOperationTime(isControllerForDummyCom);
        }



        #endregion
    }
}
