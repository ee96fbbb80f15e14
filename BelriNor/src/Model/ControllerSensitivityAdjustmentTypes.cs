namespace BelriNor.Model
{
    /// <summary>
    /// 感度調整種別
    /// </summary>
    public enum ControllerSensitivityAdjustmentTypes : byte
    {
        /// <summary>
        /// プリセットデフォルト値
        /// </summary>
        Default = 0x00,

        /// <summary>
        /// ユーザー設定値
        /// </summary>
        User = 0x01
    }
}
