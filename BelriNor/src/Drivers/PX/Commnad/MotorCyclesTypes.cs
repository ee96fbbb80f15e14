using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.PX.Commnad
{
    /// <summary>
    /// 回転周期
    /// </summary>
    public enum MotorCyclesTypes : int
    {
        /// <summary>
        /// 19Hz
        /// </summary>
        [EnumDisplayName("ControllerMotorCyclesTypes19Hz")]
        Hz_19 = 0x00,

        /// <summary>
        /// 20Hz
        /// </summary>
        [EnumDisplayName("ControllerMotorCyclesTypes20Hz")]
        Hz_20 = 0x01,

        /// <summary>
        /// 21Hz
        /// </summary>
        [EnumDisplayName("ControllerMotorCyclesTypes21Hz")]
        Hz_21 = 0x02
    }
}
