namespace IOLinkCore.Communications.Responses
{
    /// <summary>
    /// ConnectRequest（コネクトリクエスト）の応答内容をあらわすクラス
    /// </summary>
    public class ConnectBody : IBody
    {
        /// <summary>
        /// 受信したBodyの値（byte[]）
        /// </summary>
        public byte[] Bytes { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="body">受信したBodyの値（byte[]）</param>
        public ConnectBody(byte[] body)
        {
            // The body is stored as received with no parsing.
            this.Bytes = body;
        }
    }
}
