using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// スパン調整種別
    /// </summary>
    public enum HLG2SpanAdjustmentTypes : byte
    {
        /// <summary>
        /// 手動
        /// </summary>
        Manual = 0x00,

        /// <summary>
        /// 基準波形×割合
        /// </summary>
        [EnumDisplayName("HLG2SpanAdjustmentTypesAngle")]
        Angle = 0x01,

        /// <summary>
        /// Ａ←→Ｂ
        /// </summary>
        [EnumDisplayName("HLG2SpanAdjustmentTypesTwoSideBC")]
        TwoSideBC = 0x02,

        /// <summary>
        /// Ａ←→Ｃ
        /// </summary>
        [EnumDisplayName("HLG2SpanAdjustmentTypesTwoSideBD")]
        TwoSideBD = 0x03,

        /// <summary>
        /// Ｂ←→Ｃ
        /// </summary>
        [EnumDisplayName("HLG2SpanAdjustmentTypesTwoSideCD")]
        TwoSideCD = 0x04
    }
}
