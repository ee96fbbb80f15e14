/*
 * Uses the same split as the inputs body: all bytes but the last are Data and the last is PDValid.
 * GWPortBase.ReadPDOutputs compares PDValid with InitPDValid, which is 0.
 */
namespace IOLinkCore.Communications.Responses
{
    /// <summary>
    /// ProcessDataOutputのResponseをあらわすクラス
    /// </summary>
    internal class ReadPDOutputsBody : IBody
    {
        /// <summary>
        /// 初期化値
        /// </summary>
        internal const byte InitPDValid = 0x00;

        #region Const

        //送信データ内インデックス値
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
        internal ReadPDOutputsBody(byte[] body)
        {
            var dataLength = body.Length - 1;

            this.Bytes = body;

            // A body of one byte or none skips parsing entirely: Data stays null and PDValid keeps
            // its default 0, which equals InitPDValid, so ReadPDOutputs returns that null. The
            // only byte of a one-byte body is not read.
            if (dataLength > 0)
            {
                //受信データ部を格納
                this.Data = new byte[dataLength];
                System.Buffer.BlockCopy(body, 0, this.Data, 0, dataLength);

                //最後の1マスは有効かどうかの判定部なため末尾から抜き取る
                this.PDValid = body[dataLength];
            }
        }

        #endregion
    }
}
