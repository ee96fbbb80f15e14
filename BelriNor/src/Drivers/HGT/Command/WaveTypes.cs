namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 波形種別
    /// </summary>
    public enum WaveTypes : byte
    {
        /// <summary>
        /// 基準波形
        /// </summary>
        ReferenceWave = 0x00,

        /// <summary>
        /// 光軸調整中受光波形
        /// </summary>
        OpticalAxisAdjustmentWave = 0x10,

        /// <summary>
        /// 通常波形
        /// </summary>
        NormalWave = 0x11,

        /// <summary>
        /// PIN波形
        /// </summary>
        PinWave = 0x12,

        /// <summary>
        /// 工程検査波形
        /// </summary>
        ProcessInspectionWave = 0x13,

        /// <summary>
        /// NGポイント波形1（Hi）
        /// </summary>
        Ng1Wave = 0x20,

        /// <summary>
        /// NGポイント波形2（Lo）
        /// </summary>
        Ng2Wave = 0x21
    }
}
