using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// バンク保存モード
    /// </summary>
    public enum HLG2BankSetting : int
    {
        /// <summary>
        /// 全て保存
        /// </summary>
        [EnumDisplayName("ControllerBankModesAll")]
        SaveAll = 0,

        /// <summary>
        /// 閾値(GO、Lo、Hi)のみ保存
        /// </summary>
        [EnumDisplayName("ControllerBankModesThreshold")]
        SaveThreshold = 1,

        /// <summary>
        /// 閾値(GO、Lo、Hi)＋感度のみ保存
        /// </summary>
        [EnumDisplayName("ControllerBankModesThresholdSense")]
        SaveThresholdSense = 2,

        /// <summary>
        /// 全て保存 (SaveAll の別名：ティーチング設定も保存)
        /// </summary>
        [EnumDisplayName("ControllerBankModesAll")]
        Teaching = SaveAll,

        /// <summary>
        /// 全て保存 (SaveAll の別名：閾値・感度以外も保存)
        /// </summary>
        [EnumDisplayName("ControllerBankModesAll")]
        Others = SaveAll,
    }
}
