namespace Conet
{
    /// <summary>
    /// 転送の状態
    /// </summary>
    public enum TransferStatus
    {
        /// <summary>
        /// 未転送
        /// </summary>
        None,

        /// <summary>
        /// 転送中
        /// </summary>
        Transfer,

        /// <summary>
        /// 成功
        /// </summary>
        Success,

        /// <summary>
        /// 失敗 (中止を含む)
        /// </summary>
        Failure,
    }
}
