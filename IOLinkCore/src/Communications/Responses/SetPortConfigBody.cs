namespace IOLinkCore.Communications.Responses
{
    /// <summary>
    /// SetPortConfigBodyをあらわすクラス
    /// </summary>
    internal class SetPortConfigBody : IBody
    {
        #region Const

        /// <summary>
        /// SetPortConfigBody Responseで成功を表す値
        /// </summary>
        internal const int ResultSuccess = (int)IOLinkResult.Success;

        /// <summary>
        /// SetPortConfigのResult格納バイト位置
        /// </summary>
        private const int IndexResult = 0;

        #endregion

        #region Properties

        /// <summary>
        /// 受信したBodyの値（byte[]）
        /// </summary>
        public byte[] Bytes { get; private set; }

        /// <summary>
        /// 操作の処理結果
        /// </summary>
        internal int Result { get; private set; }

        #endregion

        #region Constructor 

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="body">受信したBodyの値（byte[]）</param>
        internal SetPortConfigBody(byte[] body)
        {
            this.Bytes = body;
            // The byte is widened to int. GWPortBase compares it with the IOLinkResult.Success
            // value cast to byte.
            this.Result = body[IndexResult];
        }

        #endregion
    }
}
