using System;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// アラーム状態
    /// </summary>
    [Flags]
    public enum AlarmStatus : short
    {
        /// <summary>
        /// 表示なし
        /// </summary>
        Non = 0x0000,

        /// <summary>
        /// 信号多
        /// </summary>
        Excess = 0x0001,

        /// <summary>
        /// 信号不足
        /// </summary>
        Lack = 0x0002,

        /// <summary>
        /// ゲイン調整外
        /// </summary>
        Outofrange = 0x0004,

        /// <summary>
        /// 外乱光
        /// </summary>
        DisturbedLight = 0x0008,
    }
}
