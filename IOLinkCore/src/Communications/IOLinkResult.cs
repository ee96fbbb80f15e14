namespace IOLinkCore.Communications
{
    /// <summary>
    /// 応答ボディ先頭の処理結果
    /// </summary>
    public enum IOLinkResult : byte
    {
        /// <summary>成功</summary>
        Success = 0x00,
    }
}
