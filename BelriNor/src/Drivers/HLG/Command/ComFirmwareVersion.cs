/*
 * Reads the firmware version from two registers at address 352 and turns them into dotted text.
 * Each register holds two ASCII characters. The second register supplies the part before the dot
 * and the first register the part after it.
 */
using System;
using System.Text;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// ファームウェアバージョン読出し
    /// </summary>
    public class ComFirmwareVersion : CommandBase
    {
        #region プロパティ
        public string Version { get; private set; }
        #endregion

        #region コンストラクタ
        public ComFirmwareVersion()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 352;
            RegisterCount = 2;
        }
        #endregion

        #region パブリック関数
        /// <summary>
        /// 受信パケットからcomクラスをメンバ変数に設定する。
        /// </summary>
        /// <param name="data"></param>
        /// <returns>メンバ変数へのデータ設定結果（成功：true、失敗：false）</returns>
        public override bool SetData(byte[] data)
        {
            byte[] majorAry = new byte[2];
            byte[] minorAry = new byte[2];

            // Bytes 5 and 6, the second register, become the major part, and bytes 3 and 4, the
            // first register, the minor part. If bytes 3 to 6 are the characters 9, 6, 0, 2,
            // Version is "02.96".
            majorAry[0] = data[5];
            majorAry[1] = data[6];

            minorAry[0] = data[3];
            minorAry[1] = data[4];

            Version = string.Format("{0}.{1}", Encoding.ASCII.GetString(majorAry), Encoding.ASCII.GetString(minorAry));

            return true;
        }

        /// <summary>
        /// 送信パケット生成
        /// </summary>
        /// <returns>送信パケットのbyte配列</returns>
        public override byte[] GetData()
        {
            return CreateCommandBuffer();
        }

        /// <summary>
        /// ドライバのモックモードの場合のレスポンス
        /// </summary>
        public override void DummyResponse()
        {
            // A fixed mock version in the same two-characters, dot, two-characters form that a
            // device read produces.
            Version = "02.96";
        }
        #endregion

    }
}
