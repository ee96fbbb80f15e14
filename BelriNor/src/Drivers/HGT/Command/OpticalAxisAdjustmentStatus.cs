using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 光軸調整状態
    /// </summary>
    public enum OpticalAxisAdjustmentStatus : byte
    {
        /// <summary>
        /// 通常
        /// </summary>
        [EnumDisplayName("ControllerOpticalAxisAdjustmentStatusNormal")]
        Normal = 0x01,

        /// <summary>
        /// 下限エリア
        /// </summary>
        [EnumDisplayName("ControllerOpticalAxisAdjustmentStatusBottom")]
        Bottom = 0x02,

        /// <summary>
        /// 上限エリア
        /// </summary>
        [EnumDisplayName("ControllerOpticalAxisAdjustmentStatusTop")]
        Top = 0x03,

        /// <summary>
        /// 理想状態
        /// </summary>
        [EnumDisplayName("ControllerOpticalAxisAdjustmentStatusNone")]
        None = 0x04,

        /// <summary>
        /// 受光過多
        /// </summary>
        [EnumDisplayName("ControllerOpticalAxisAdjustmentStatusMany")]
        Many = 0x05,

        /// <summary>
        /// 受光レベル低下
        /// </summary>
        [EnumDisplayName("ControllerOpticalAxisAdjustmentStatusFew")]
        Few = 0x06,

        /// <summary>
        /// 投受光センサの汚れあり
        /// </summary>
        [EnumDisplayName("ControllerOpticalAxisAdjustmentStatusDirty")]
        Dirty = 0x07
    }
}
