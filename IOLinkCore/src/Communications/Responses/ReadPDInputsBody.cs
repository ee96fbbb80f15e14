/*
 * Splits a process data input reply body into data and a trailing validity byte. All bytes but the
 * last become Data and the last becomes PDValid. GWPortBase.ReadPDInputs compares PDValid with
 * InitPDValuid, which is 0, to decide whether to return the data.
 */
namespace IOLinkCore.Communications.Responses
{
    /// <summary>
    /// デバイスからのプロセスデータをあらわすクラス
    /// </summary>
    internal class ReadPDInputsBody : IBody
    {
        /// <summary>
        /// 初期化値
        /// </summary>
        internal const byte InitPDValuid = 0x00;

        #region Const

        //受信データ内のインデックス
        private const int IndexData = 0;

        #endregion

        #region Properties

        /// <summary>
        /// 受信したBodyの値（byte[]）
        /// </summary>
        public byte[] Bytes { get; private set; }

        /// <summary>
        /// プロセスデータ
        /// </summary>
        internal byte[] Data { get; private set; }

        /// <summary>
        /// データが有効か否か
        /// </summary>
        /// <remarks>IO-Linkフレーム内の命令</remarks>
        internal byte PDValid { get; private set; }

        #endregion

        #region Constructor 

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="body">受信したBodyの値（byte[]）</param>
        internal ReadPDInputsBody(byte[] body)
        {
            // Example: a five-byte body gives four data bytes and PDValid from byte 4. An empty
            // body makes this -1, and allocating the array below then throws OverflowException.
            var dataLength = body.Length - 1;

            this.Bytes = body;

            //受信データ部を格納
            this.Data = new byte[dataLength];
            System.Buffer.BlockCopy(body, IndexData, this.Data, 0, dataLength);

            //最後の1マスは有効かどうかの判定部なため末尾から抜き取る
            this.PDValid = body[dataLength];
        }

        #endregion
    }
}
