namespace IOLinkCore.Communications.Responses
{
    /// <summary>
    /// LocealEvent Responseをあらわすクラス
    /// </summary>
    public class LocalEventBody : IBody
    {
        /// <summary>
        /// 受信したBodyの値（byte[]）
        /// </summary>
        public byte[] Bytes { get; }

        /// <summary>
        /// Table 58 – Overview of local events
        /// </summary>
        internal byte LocalEvent { get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="body">受信したBodyの値（byte[]）</param>
        internal LocalEventBody(byte[] body)
        {
            this.Bytes = body;
            // Needs at least 1 body byte.
            this.LocalEvent = body[0];
        }
    }
}
