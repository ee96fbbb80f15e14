namespace IOLinkCore.Communications.Responses
{
    /// <summary>
    /// DSCommandの応答内容をあらわすクラス
    /// </summary>
    internal class DSCommandBody : IBody
    {
        #region Const

        /// <summary>
        /// ResultのResponseで成功を表す値
        /// </summary>
        internal const int ResultSuccess = (int) IOLinkResult.Success;

        #endregion

        #region Properties 

        /// <summary>
        /// 受信したBodyの値（byte[]）
        /// </summary>
        public byte[] Bytes { get; }

        /// <summary>
        /// 操作の処理結果
        /// </summary>
        internal byte Result { get; }

        #endregion

        #region Constructor


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="body">受信したBodyの値（byte[]）</param>
        internal DSCommandBody(byte[] body)
        {
            this.Bytes = body;
            // The result is the first body byte. An empty body throws IndexOutOfRangeException.
            this.Result = body[0];
        }

        #endregion
    }
}
