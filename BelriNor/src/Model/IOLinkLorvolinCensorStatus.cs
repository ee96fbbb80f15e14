namespace BelriNor.Model
{
    /// <summary>
    /// IOLink接続したセンサーの状態
    /// </summary>
    public enum IOLinkLorvolinCensorStatus
    {
        /// <summary>
        /// 正常
        /// </summary>
        Normal = 0x00,

        /// <summary>
        /// 注意
        /// </summary>
        Caution = 0x01,

        /// <summary>
        /// 警告
        /// </summary>
        Warning = 0x02,

        /// <summary>
        /// 異常
        /// </summary>
        Error = 0x03
    }
}
