namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// Controllerステータス
    /// </summary>
    public enum OpticalAxisAdjustmentAndCalibrationStatus : int
    {
        /// <summary>
        /// 非実行中
        /// </summary>
        Non = 0,

        /// <summary>
        /// 光軸調整実行中
        /// </summary>
        ExecuteOpticalAxisAdjustment = 1,

        /// <summary>
        /// キャリブレーション実行中
        /// </summary>
        ExecuteCalibration = 2
    }
}
