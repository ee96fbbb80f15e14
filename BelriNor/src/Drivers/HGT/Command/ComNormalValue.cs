/*
 * Reads a signed 32-bit normal value held in words 1034 and 1035. There is no write path: CodeType
 * returns function 3 unconditionally, and GetData always sends a frame with no data field. SetData
 * decodes the ASCII reply's eight hex characters and SetDataSection the four Modbus register
 * bytes; both put word 1034 in the low 16 bits. DummyResponse fakes a value from ComObject's error
 * status.
 */
using System;
using System.Linq;
using System.Text;
using Solriro.Drivers;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 率正規値データ送受信用コマンド
    /// 　サポートしている追加情報はReadのみ。　問題があれば仕様書確認すること。
    /// </summary>
	[Serializable]
	public class ComNormalValue : CommandBase
	{
        #region //property.
        /// <summary>
        /// 率正規値
        /// </summary>
        public int NormalValue { get; private set; }
        #endregion
    
        #region //constructor.
        /// <summary>
        /// デフォルトコンストラクタ.
        /// </summary>
        public ComNormalValue()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 1034;
            // Two words, so the RD reply is 6 + 2 × 4 + 3 = 17 bytes, and the frame carries
            // "01034" and "01035".
            this.LastWordNo = 1035;

            // 1034 is 0x040A, and with count 2 the Modbus read asks for two registers.
            this.StartAddres = 1034;
            this.RegisterCount = 0x2;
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
            // Code keeps its default RD unless a caller changes it, so this branch normally runs.
            if (Code == CommandCodeTypes.RD)
            {
                // Swaps the two registers and reverses them on a little-endian host so the first
                // register lands low: {00, 10, 00, 00} gives 0x00000010 = 16.
                var dataTmp = new byte[0x4];
                dataTmp[0] = data[2];
                dataTmp[1] = data[3];
                dataTmp[2] = data[0];
                dataTmp[3] = data[1];
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(dataTmp);
                }
                this.NormalValue = BitConverter.ToInt32(dataTmp, 0);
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

            // This runs regardless of Code; index 6 is the first data character.
            int index = ResponseExceptionIndex + 4;

            /// 取得データのフォーマットは下記に従う　⇒　
            /// %01$RD30000030 30 0 0$**CR
            ///          ↑ ↑     ⇓デバイス終了番地      
            ///          == \r\t\t\o\del**_std= {char[4],char[10],char[11],char[12]}
            ///          青丸　⇒　30 30 30 30 31 33 30 32 ⇒ 00001302（H0902） MDLレジスタ  
            Int32 param = Convert.ToInt32(Encoding.ASCII.GetString(data, index, 1), 16);
            param <<= 4;
            index++;
            param |= Convert.ToInt32(Encoding.ASCII.GetString(data, index, 1), 16);
            index++;
            Int32 param1 = Convert.ToInt32(Encoding.ASCII.GetString(data, index, 1), 16);
            param1 <<= 4;
            index++;
            param1 |= Convert.ToInt32(Encoding.ASCII.GetString(data, index, 1), 16);
            // Character pairs are low byte first: "1000" gives param = 0x10 and param1 = 0x00, so
            // word 1034 is 16.
            Int32 param10 = (param1 << 8) | param;

            index++;
            param = Convert.ToInt32(Encoding.ASCII.GetString(data, index, 1), 16);
            param <<= 4;
            index++;
            param |= Convert.ToInt32(Encoding.ASCII.GetString(data, index, 1), 16);
            index++;
            param1 = Convert.ToInt32(Encoding.ASCII.GetString(data, index, 1), 16);
            param1 <<= 4;
            index++;
            param1 |= Convert.ToInt32(Encoding.ASCII.GetString(data, index, 1), 16);
            Int32 param100 = (param1 << 8) | param;

            // "10000000" gives 0 << 16 | 16 = 16, while a second word of FFFF makes the result
            // negative.
            this.NormalValue = param100<<16|param10;

            return true;
        }
            

            
        /// <summary>
        /// ダミー応答を設定する
        /// </summary>
        public override void DummyResponse()
        {
            UInt16 errStatus = ComObject.Instance.GetErrorStatus();

            // Error status 0 picks one random value in 0…100000; any other status gives 9999999.
            if(errStatus == 0)
                this.NormalValue = UniqueRandomArray(0, 100000, 1).ToArray()[0];
            else
                this.NormalValue = 9999999;
        }



        #endregion
    }
}
