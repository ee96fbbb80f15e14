namespace IOLinkCore.Communications.Responses
{
    /// <summary>
    /// ReadErroのResponseをあらわすクラス
    /// </summary>
    internal class ErrorBody : IBody
    {
        #region Const

        /// <summary>
        /// エラーコードのインデックス
        /// </summary>
        private const int IndexErrorCode = 0;

        /// <summary>
        /// 予備のインデックス
        /// </summary>
        private const int IndexAdditionalCode = 1;

        #endregion

        #region Properties

        /// <summary>
        /// 受信したBodyの値（byte[]）
        /// </summary>
        public byte[] Bytes { get; private set; }

        /// <summary>
        /// エラーコード
        /// </summary>
        internal byte ErrorCode { get; private set; }

        /// <summary>
        /// 予備
        /// </summary>
        internal byte AdditionalCode { get; private set; }

        #endregion

        #region Constructor 

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="body">受信したBodyの値（byte[]）</param>
        internal ErrorBody(byte[] body)
        {
            this.Bytes = body;
            // Needs at least 2 body bytes.
            this.ErrorCode = body[IndexErrorCode];
            this.AdditionalCode = body[IndexAdditionalCode];
        }

        #endregion
    }
}
