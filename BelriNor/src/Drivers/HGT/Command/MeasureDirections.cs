namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// HGTの測定方向
    /// </summary>
    /// <remarks>
    /// ワーク挿入方向で使用されている。
    /// </remarks>
    public enum MeasureDirections : byte
    {
        /// <summary>
        /// 上方向
        /// </summary>
        Top = 0x00,

        /// <summary>
        /// 下方向
        /// </summary>
        Bottom = 0x01
    }
}
