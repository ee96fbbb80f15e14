namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// バッファリング結果
    /// </summary>
    public enum BufferingResult : int
    {
        /// <summary>
        /// バッファリング成功
        /// </summary>
        Succeed = 0,

        /// <summary>
        /// バッファリング失敗
        /// </summary>
        Failed = 1,

        /// <summary>
        /// キャンセル要求
        /// </summary>
        CancellationRequest = 2,

        /// <summary>
        /// キャンセル成功
        /// </summary>
        Canceled = 3,

        /// <summary>
        /// キャンセル失敗
        /// </summary>
        CancelFailed = 4,
        
        /// <summary>
        /// バッファリング中切断
        /// </summary>
        DisConnectedWhileBuffering = 5,
        
        /// <summary>
        /// データ転送中止
        /// </summary>
        DataTransferCanceled = 6,
    }
}
