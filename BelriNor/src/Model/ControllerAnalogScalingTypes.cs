namespace BelriNor.Model
{
    /// <summary>
    /// アナログスケーリングの種類
    /// </summary>
    public enum ControllerAnalogScalingTypes : byte
    {
        /// <summary>
        /// プリセットデフォルト値
        /// </summary>
        Default = 0x00,

        /// <summary>
        /// 任意
        /// </summary>
        Free = 0x01
    }
}
