namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// プリセットデータ種別
    /// </summary>
    public enum PresetDataTypes : byte
    {
        /// <summary>
        /// 通常
        /// </summary>
        Normal = 0x00,

        /// <summary>
        /// 判定値
        /// </summary>
        Judge = 0x01
    }
}
