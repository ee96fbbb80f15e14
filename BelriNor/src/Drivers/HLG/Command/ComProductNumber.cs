/*
 * Reads two holding registers at 0x73e and splits them into a 4-bit product code and a signed
 * 16-bit series value. The dummy path sets only the product code.
 */
using System;
using System.Linq;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
  /// <summary>
  /// 製品番号取得コマンド
  /// </summary>
  public class ComProductNumber : CommandBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComProductNumber()
        {
            this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
            this.StartAddres = 0x73e;
            this.RegisterCount = 0x2;
        }

        /// <summary>
        /// 製品コード
        /// </summary>
        public int ProductCode { get; private set; }

        /// <summary>
        /// シリーズ情報
        /// </summary>
        public int SeriesInfo { get; private set; }

        /// <summary>
        /// レスポンス取り込みの後処理
        /// </summary>
        /// <param name="data">レスポンス</param>
        /// <returns>結果</returns>
        public override bool SetData(byte[] data)
        {
            // Keeps only the low nibble of data[3], the first register's upper byte, so
            // ProductCode ranges from 0 to 15. data[4] is not used.
            ProductCode = data[3] & 0xF;
            var array = new byte[2];
            // The second register, data[5] then data[6], is read big-endian as a signed value, so
            // 80 00 gives -32768.
            System.Array.Copy(data, 5, array, 0, array.Length);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(array);
            }
            SeriesInfo = BitConverter.ToInt16(array, 0);
            return true;
        }

        /// <summary>
        /// コマンドデータ作成
        /// </summary>
        /// <returns>コマンドデータ</returns>
        public override byte[] GetData()
        {
            return this.CreateCommandBuffer();
        }

        /// <summary>
        /// ダミーレスポンス処理
        /// </summary>
        /// <param name="serialNo">シリアル番号</param>
        public override void DummyResponse(string serialNo)
        {
            // SeriesInfo is not touched here and keeps its previous value, which is 0 on a new
            // instance.
            ProductCode = ComObject.Instance.GetHLG2ProductNumber(serialNo);
        }
    }

}
