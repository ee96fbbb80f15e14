namespace IOLinkCore.Communications.Responses
{
    /// <summary>
    /// WriteをIO-Link Responseをあらわすクラス
    /// </summary>
    internal class WriteBody : IBody
    {
        #region Properties

        /// <summary>
        /// 受信したBodyの値（byte[]）
        /// </summary>
        public byte[] Bytes { get; private set; }

        #endregion

        #region Constructor 

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="body">受信したBodyの値（byte[]）</param>
        internal WriteBody(byte[] body)
        {
            // A write confirmation has no fields worth parsing, so the raw bytes are kept.
            this.Bytes = body;
        }

        #endregion
    }
}
