using System;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// エラー状態
    /// </summary>
    [Flags]
    public enum ErrorStatus : short
    {
        /// <summary>
        /// 正常
        /// </summary>
        Non = 0x0000,

        /// <summary>
        /// LD回路故障
        /// </summary>
        LDCircuit = 0x0001,

        /// <summary>
        /// 発光素子異常による過電流
        /// </summary>
        OverCurrent = 0x0002,

        /// <summary>
        /// システムエラー
        /// </summary>
        SystemError = 0x0004
    }
}
