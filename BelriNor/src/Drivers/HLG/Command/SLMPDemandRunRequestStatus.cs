namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// SLMPの遠隔RUN/STOP要求状態
    /// </summary>
    public enum SLMPDemandRunRequestStatus : int
    {
        /// <summary>
        /// 要求なし
        /// </summary>
        None = 0,

        /// <summary>
        /// RUN要求中
        /// </summary>
        RequestingRUN = 1,

        /// <summary>
        /// STOP要求中
        /// </summary>
        RequestingSTOP = 2
    }
}
