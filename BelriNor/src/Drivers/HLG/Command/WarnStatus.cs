using System;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 警告状態
    /// </summary>
    [Flags]
    public enum WarnStatus : short
    {
        /// <summary>
        /// 表示なし
        /// </summary>
        Non = 0x0000,
        
        /// <summary>
        /// 自己診断タイマオーバ
        /// </summary>
        TimeOver = 0x0001,
        
        /// <summary>
        /// 自己診断カウンタオーバ
        /// </summary>
        CountOver = 0x0002
    }
}
