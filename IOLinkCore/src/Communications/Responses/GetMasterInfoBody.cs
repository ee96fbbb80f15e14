namespace IOLinkCore.Communications.Responses
{
    /// <summary>
    /// GetMasterInfoの応答内容をあらわすクラス
    /// </summary>
    public class GetMasterInfoBody : IBody
    {
        /// <summary>
        /// 受信したBodyの値（byte[]）
        /// </summary>
        public byte[] Bytes { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="body">受信したBodyの値（byte[]）</param>
        public GetMasterInfoBody(byte[] body)
        {
            // The body is stored as received with no parsing.
            this.Bytes = body;
        }
    }
}
