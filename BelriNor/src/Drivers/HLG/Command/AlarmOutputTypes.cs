using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// アラーム中に出力するデータ設定
    /// </summary>
    public enum AlarmOutputTypes : int
    {
        /// <summary>
        /// ホールド
        /// </summary>
        [EnumDisplayName("ControllerAlarmOutputHold")]
        Hold = 0,

        /// <summary>
        /// 固定値
        /// </summary>
        [EnumDisplayName("ControllerAlarmOutputFixedValue")]
        FixedValue = 1,
    }
}
