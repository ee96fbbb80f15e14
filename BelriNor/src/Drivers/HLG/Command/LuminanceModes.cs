namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// LED点灯状態
    /// </summary>
    public enum LuminanceModes : int
    {
        /// <summary>
        /// 低
        /// </summary>
        Low = 0,

        /// <summary>
        /// 中
        /// </summary>
        Mid = 1,

        /// <summary>
        /// 高
        /// </summary>
        High = 2
    }
}
