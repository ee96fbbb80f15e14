using System;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 制御出力種類
    /// </summary>
    [Flags]
    public enum HLGStatus : short
    {
        /// <summary>
        /// 非アクティブ
        /// </summary>
        Non = 0x0000,

        /// <summary>
        /// アラーム出力
        /// </summary>
        Alarm = 0x0001,

        /// <summary>
        /// 未定義状態
        /// </summary>
        UndefinedState = 0x0002,
        
        /// <summary>
        /// Hi
        /// </summary>
        High = 0x0004,
        
        /// <summary>
        /// Go
        /// </summary>
        Go = 0x0008,
        
        /// <summary>
        /// Lo
        /// </summary>
        Low = 0x0010,
        
        /// <summary>
        /// ディレイタイマのHi前
        /// </summary>
        HighBeforeTimer = 0x0020,
        
        /// <summary>
        /// ディレイタイマのGo前
        /// </summary>
        GoBeforeTimer = 0x0040,
        
        /// <summary>
        /// ディレイタイマのLo前
        /// </summary>
        LowBeforeTimer = 0x0080,
        
        /// <summary>
        /// タイミング入力
        /// </summary>
        TimingInput = 0x0100,
        
        /// <summary>
        /// ０点設定入力
        /// </summary>
        ZeroSetInput = 0x0200,
       
        /// <summary>
        /// 発光
        /// </summary>
        Lazer = 0x0400,

        /// <summary>
        /// エラー発生
        /// </summary>
        Error = 0x0800,

        /// <summary>
        /// 注意
        /// </summary>
        Attention = 0x1000,

        /// <summary>
        /// 通知
        /// </summary>
        Notification = 0x2000, 

    }
}
