namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// HLGバッファリング
    /// </summary>
    public enum HLGBufferingStatus : int
    {
        /// <summary>
        /// 未初期化
        /// </summary>
        Init = 0,

        /// <summary>
        /// バッファリング中
        /// </summary>
        Buffering,

        /// <summary>
        /// 成功
        /// </summary>
        Success,

        /// <summary>
        /// エラー
        /// </summary>
        Error,

        /// <summary>
        /// 未初期化 (Init の別名)
        /// </summary>
        Unknown = Init
    }
}
