using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// ホールド種別
    /// </summary>
    public enum HoldTypes : ushort
    {
        /// <summary>
        /// サンプル ホールド
        /// </summary>
        [EnumDisplayName("ControllerHoldTypesSample")]
        Sample = 0x0000,

        /// <summary>
        /// ピーク ホールド
        /// </summary>
        [EnumDisplayName("ControllerHoldTypesPeak")]
        Peak = 0x1000,

        /// <summary>
        /// ボトム ホールド
        /// </summary>
        [EnumDisplayName("ControllerHoldTypesBottom")]
        Bottom = 0x2000,

        /// <summary>
        /// ピーク - ピーク ホールド
        /// </summary>
        [EnumDisplayName("ControllerHoldTypesPeakPeak")]
        PeakPeak = 0x3000,

        /// <summary>
        /// 計測ミス ホールド
        /// </summary>
        [EnumDisplayName("ControllerHoldTypesNg")]
        Ng = 0x5000,

        /// <summary>
        /// タブ検出ＯＮ OFF ホールド
        /// </summary>
        [EnumDisplayName("ControllerHoldTypesTabCancel")]
        TabCancel = 0x9000
    }
}
