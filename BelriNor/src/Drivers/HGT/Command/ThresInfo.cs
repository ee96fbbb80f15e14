namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 閾値判定
    /// </summary>
    public enum ThresInfo : byte
    {
        /// <summary>
        /// Lo
        /// </summary>
        Low = 0x00,

        /// <summary>
        /// Go
        /// </summary>
        Go = 0x01,

        /// <summary>
        /// Hi
        /// </summary>
        High = 0x02,

        /// <summary>
        /// 表示状態
        /// </summary>
        Non = 0x03,

        /// <summary>
        /// 計算中
        /// </summary>
        CalcC = 0x04,

        /// <summary>
        /// 未設定
        /// </summary>
        Unknown = 0x09
    }
}
