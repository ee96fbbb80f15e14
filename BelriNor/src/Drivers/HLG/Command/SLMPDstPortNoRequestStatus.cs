namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// SLMPのDSTポート番号要求状態
    /// </summary>
    public enum SLMPDstPortNoRequestStatus : int
    {
        /// <summary>
        /// 要求なし
        /// </summary>
        None = 0,

        /// <summary>
        /// ツールから要求中
        /// </summary>
        RequestingFromTool = 1,

        /// <summary>
        /// DSTから要求中
        /// </summary>
        RequestingFromDST = 2,

        /// <summary>
        /// DSTから拒否応答
        /// </summary>
        Error = 0x80
    }
}
