namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 測定周期
    /// </summary>
    public enum MeasurementCycles : byte
    {
        /// <summary>
        /// スタンダード
        /// </summary>
        Standard = 0x00,

        /// <summary>
        /// エクスプレス
        /// </summary>
        Express = 0x01
    }
}
