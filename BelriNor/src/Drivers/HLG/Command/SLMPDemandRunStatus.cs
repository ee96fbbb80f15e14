/*
 * SLMP demand run states, numbered 0 to 2, each labelled by an EnumDisplayName resource key.
 */
using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// Values run contiguously from zero, so the enum's default value is NonWorking.
    /// </summary>
    public enum SLMPDemandRunStatus : int
    {
        /// <summary>
        /// 非稼働状態
        /// </summary>
        [EnumDisplayName("SLMPDemandRunStatusNonWorking")]
        NonWorking = 0,

        /// <summary>
        /// 稼働状態
        /// </summary>
        [EnumDisplayName("SLMPDemandRunStatusInAction")]
        InAction = 1,

        /// <summary>
        /// 自動書込み中
        /// </summary>
        [EnumDisplayName("SLMPDemandRunStatusAutoWriteInAction")]
        AutoWriteInAction = 2,
    }
}
