using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 小数点位置設定
    /// </summary>
    public enum HLGDigitTypes : int
    {
        /// <summary>
        /// 0
        /// </summary>
        [EnumDisplayName("HLGDigitTypes0")]
        Digit0 = 0x04,
        
        /// <summary>
        /// 1
        /// </summary>
        [EnumDisplayName("HLGDigitTypes1")]
        Digit1 = 0x03,
        
        /// <summary>
        /// 2
        /// </summary>
        [EnumDisplayName("HLGDigitTypes2")]
        Digit2 = 0x02,
        
        /// <summary>
        /// 3
        /// </summary>
        [EnumDisplayName("HLGDigitTypes3")]
        Digit3 = 0x01,
        
        /// <summary>
        /// 4
        /// </summary>
        [EnumDisplayName("HLGDigitTypes4")]
        Digit4 = 0x00
    }
}
