using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.PX.Commnad
{
    /// <summary>
    /// PXセンサーのヒステリシス
    /// </summary>
    public enum HysteresisTypes : int
    {
        /// <summary>
        /// 無し
        /// </summary>
        [EnumDisplayName("ControllerHysteresisTypesNon")]
        Non = 0x00,

        /// <summary>
        /// 1%
        /// </summary>
        [EnumDisplayName("ControllerHysteresisTypesPercent1")]
        Percent1 = 0x01,

        /// <summary>
        /// 3%
        /// </summary>
        [EnumDisplayName("ControllerHysteresisTypesPercent3")]
        Percent3 = 0x02,

        /// <summary>
        /// 5%
        /// </summary>
        [EnumDisplayName("ControllerHysteresisTypesPercent5")]
        Percent5 = 0x03
    }
}
