/*
 * Display language choices, stored as int codes 0 to 2, each tagged with an EnumDisplayName
 * resource key.
 */
using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 表示言語設定
    /// </summary>
    public enum LanguageModes : int
    {
        [EnumDisplayName("ControllerLanguageModeEnglish")]
        English = 0x00,

        [EnumDisplayName("ControllerLanguageModeJapanese")]
        Japanese = 0x01,

        [EnumDisplayName("ControllerLanguageModeChinese")]
        Chinese = 0x02,
    }
}
