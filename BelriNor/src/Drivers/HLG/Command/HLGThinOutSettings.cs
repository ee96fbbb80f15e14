using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 間引き設定
    /// </summary>
    public enum HLGThinOutSettings : int
    {
        /// <summary>
        /// なし 間引き無効
        /// </summary>
        [EnumDisplayName("HLGThinOutSettings0")]
        Non = 0x00,

        /// <summary>
        /// 1/2 1/2間引き
        /// </summary>
        [EnumDisplayName("HLGThinOutSettings1")]
        One2nd = 0x01,

        /// <summary>
        /// 1/4 1/4間引き
        /// </summary>
        [EnumDisplayName("HLGThinOutSettings2")]
        One4th = 0x02,

        /// <summary>
        /// 1/8 1/8間引き
        /// </summary>
        [EnumDisplayName("HLGThinOutSettings3")]
        One8th = 0x03,

        /// <summary>
        /// 1/16 1/16間引き
        /// </summary>
        [EnumDisplayName("HLGThinOutSettings4")]
        One16th = 0x04,

        /// <summary>
        /// 1/32 1/32間引き
        /// </summary>
        [EnumDisplayName("HLGThinOutSettings5")]
        One32nd = 0x05,

        /// <summary>
        /// 1/64 1/64間引き
        /// </summary>
        [EnumDisplayName("HLGThinOutSettings6")]
        One64th = 0x06,

        /// <summary>
        /// 1/128 1/128間引き
        /// </summary>
        [EnumDisplayName("HLGThinOutSettings7")]
        One128th = 0x07,

        /// <summary>
        /// 1/256 1/256間引き
        /// </summary>
        [EnumDisplayName("HLGThinOutSettings8")]
        One256th = 0x08,

        /// <summary>
        /// 1/512 1/512間引き
        /// </summary>
        [EnumDisplayName("HLGThinOutSettings9")]
        One512th = 0x09,

        /// <summary>
        /// 1/1024 1/1024間引き
        /// </summary>
        [EnumDisplayName("HLGThinOutSettings10")]
        One1024th = 0x0A,

        /// <summary>
        /// 1/2048 1/2048間引き
        /// </summary>
        [EnumDisplayName("HLGThinOutSettings11")]
        One2048th = 0x0B,

        /// <summary>
        /// 1/4096 1/4096間引き
        /// </summary>
        [EnumDisplayName("HLGThinOutSettings12")]
        One4096th = 0x0C,

        /// <summary>
        /// 1/8192 1/8192間引き
        /// </summary>
        [EnumDisplayName("HLGThinOutSettings13")]
        One8192nd = 0x0D,

        /// <summary>
        /// 1/16384 1/16384間引き
        /// </summary>
        [EnumDisplayName("HLGThinOutSettings14")]
        One16384th = 0x0E,

        /// <summary>
        /// 1/32768 1/32768間引き
        /// </summary>
        [EnumDisplayName("HLGThinOutSettings15")]
        One32768th = 0x0F,

        /// <summary>
        /// 1/65536 1/65536間引き
        /// </summary>
        [EnumDisplayName("HLGThinOutSettings16")]
        One65536th = 0x10,
    }
}
