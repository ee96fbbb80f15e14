using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 取り込み速度
    /// </summary>
    public enum SamplingCycleTypes : int
    {
        /// <summary>
        /// 最速
        /// </summary>
        [EnumDisplayName("ControllerSamplingCycleTypesSpeed1")]
        Speed1 = 0x00,
        
        /// <summary>
        /// 高速
        /// </summary>
        [EnumDisplayName("ControllerSamplingCycleTypesSpeed2")]
        Speed2 = 0x01,
        
        /// <summary>
        /// 中速
        /// </summary>
        [EnumDisplayName("ControllerSamplingCycleTypesSpeed3")]
        Speed3 = 0x02,
        
        /// <summary>
        /// 低速
        /// </summary>
        [EnumDisplayName("ControllerSamplingCycleTypesSpeed4")]
        Speed4 = 0x03,
        
        /// <summary>
        /// 最遅
        /// </summary>
        [EnumDisplayName("ControllerSamplingCycleTypesSpeed5")]
        Speed5 = 0x04,
    }
}
