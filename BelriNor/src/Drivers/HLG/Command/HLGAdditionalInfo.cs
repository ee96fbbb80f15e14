using System;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 追加情報 
    /// </summary>
    [Flags]
    public enum HLGAdditionalInfo : int
    {
        /// <summary>
        /// 信号多（Over ゲイン調整外信号多）
        /// </summary>
        OverAlarm = 0x0001,

        /// <summary>
        /// 信号不足（Under ゲイン調整外信号不足）
        /// </summary>
        UnderAlarm = 0x0002,

        /// <summary>
        /// 外乱光アラーム
        /// </summary>
        DisturbanceAlarm = 0x0004,
    }
}
