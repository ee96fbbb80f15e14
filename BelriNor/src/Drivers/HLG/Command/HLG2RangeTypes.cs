using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// センサーの検出範囲
    /// </summary>
    public enum HLG2RangeTypes : int
    {
        /// <summary>
        /// 30mm
        /// </summary>
        [EnumDisplayName("HLG2RangeTypes30mm")]
        Range30 = 0,

        /// <summary>
        /// 50mm
        /// </summary>
        [EnumDisplayName("HLG2RangeTypes50mm")]
        Range50 = 1,

        /// <summary>
        /// 85mm
        /// </summary>
        [EnumDisplayName("HLG2RangeTypes85mm")]
        Range85 = 2,

        /// <summary>
        /// 120mm
        /// </summary>
        [EnumDisplayName("HLG2RangeTypes120mm")]
        Range120 = 3,

        /// <summary>
        /// 250mm
        /// </summary>
        [EnumDisplayName("HLG2RangeTypes250mm")]
        Range250 = 4
    }
}
