/*
 * Builds an ASCII buffer-memory request from Code and the address properties, and copies WordSize
 * 16-bit words out of a reply of 64-bit values into Data. DummyResponse supplies a fixed reply for
 * the simulator instead.
 */
using System;
using System.Linq;
using System.Text;
using AldaTia.Logs;

namespace Solriro.Drivers.EZSocket
{
    /// <summary>
    /// CPUバッファメモリ読込コマンド
    /// </summary>
    public class CPUBufferMemoryCommand : EZSCommandBase
    {


        /// <summary>
        /// CPUバッファメモリ読込コマンドのコンストラクタ
        /// </summary>
        public CPUBufferMemoryCommand()
        {
            CommType = CommTypes.BufferMemory;
        }

        /// <summary>
        /// ネットワークマスタ局上の開始Address バッファメモリデータを要求する装置のデータ読み出し要求
        /// </summary>
        public UInt32 FirstWordNo { get; set; }

        /// <summary>
        /// 拡張ユニット番号 X：読出ユニット:0-10（0〜10） Y：書込ユニット:0-10（0〜10）
        /// </summary>
        public int XyTop { get; set; }

        /// <summary>
        /// 取得データの何バイト目から読むか
        /// </summary>
        public UInt32 ReadIndex { get; set; }

        /// <summary>
        /// データ部
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// 送信処理
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            System.Text.StringBuilder data = new System.Text.StringBuilder();

            if (Code == CommandCodeTypes.Read)
            {
                data.Append("U");
                // XyTop is written in lowercase hexadecimal and FirstWordNo in decimal, so XyTop
                // 10 and FirstWordNo 100 give the text Ua\G100.
                data.Append(Convert.ToString(XyTop, 16));
                data.Append(@"\G");
                data.Append(FirstWordNo);
            }
            else
            {
                // Every Code other than Read produces W followed by the decimal FirstWordNo, with
                // no unit number.
                data.Append("W");//※master command
                data.Append(FirstWordNo);//取得した値を読み出しモジュール、書き込みモジュール
            }
            return System.Text.Encoding.ASCII.GetBytes(data.ToString());
        }

        /// <summary>
        /// ULong[]のデータをセットする
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool SetData(UInt64[] data)
        {

            // The check counts input values, and each value yields two bytes, so Buffer.BlockCopy
            // still throws ArgumentException when ReadIndex + WordSize*2 is larger than 2 *
            // data.Length.
            if (data.Length < WordSize)
            {
                ConetLog.Assert(false, LogTypes.EcatSystem, $"CPUBufferMemoryCommand data.Length is LengthError L:{data.Length} S:{WordSize}");
                return false;
            }

            //各ポート占有領域
            var responseByte = new byte[WordSize * 2];
            // Only the low 16 bits of each value are kept, in host byte order. ReadIndex 4 with
            // WordSize 3 takes bytes 4 to 9, which are the words from values 2 to 4.
            Buffer.BlockCopy(EZSocketCommandHelper.UlongArrayConvertOutputByteArray(data), (int)ReadIndex, responseByte, 0, WordSize * 2);
            Data = responseByte;
            return true;
        }

        /// <summary>
        /// サーバシミュレータでのレスポンスを決める
        /// </summary>
        /// <param name="serialNo"></param>
        public override void DummyResponse(string serialNo)
        {
            if (Code == CommandCodeTypes.Read)
            {
                // A read gets a 14-byte reply that is all zero except byte 1, and any other Code
                // leaves Data as it was.
                Data = new byte[14];
                Data[1] = 0x08;
            }
        }
    }
}
