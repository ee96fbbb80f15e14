/*
 * Measurement modes stored as 0x00 to 0x03. Each reuses a ControllerHoldTypes display key, which
 * pairs every mode with a hold type label.
 */
using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 測定モード
    /// </summary>
    public enum MeasuredModes : int
    {
        /// <summary>
        /// Normal carries the sample-hold display key, so its label reads as sample hold.
        /// </summary>
        [EnumDisplayName("ControllerHoldTypesSample")]
        Normal = 0x00,      // サンプルホールド
        
        [EnumDisplayName("ControllerHoldTypesPeak")]
        Peak = 0x01,        // ピークホールド
        
        [EnumDisplayName("ControllerHoldTypesBottom")]
        Bottom = 0x02,      // ボトムホールド
        
        [EnumDisplayName("ControllerHoldTypesPeakPeak")]
        PeakToPeak = 0x03   // ピーク＝ピークホールド
    }
}
