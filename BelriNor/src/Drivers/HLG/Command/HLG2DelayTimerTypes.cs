using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// ディレイタイマ種類
    /// </summary>
    public enum HLG2DelayTimerTypes : byte
    {
        /// <summary>
        /// オフ
        /// </summary>
        [EnumDisplayName("HLG2DelayTimerTypesOff")]
        Off = 0x00,

        /// <summary>
        /// オンディレイ
        /// </summary>
        [EnumDisplayName("HLG2DelayTimerTypesOnDelay")]
        OnDelay = 0x01,

        /// <summary>
        /// オフディレイ
        /// </summary>
        [EnumDisplayName("HLG2DelayTimerTypesOffDelay")]
        OffDelay = 0x02,

        /// <summary>
        /// ワンショット
        /// </summary>
        [EnumDisplayName("HLG2DelayTimerTypesOneShot")]
        OneShot = 0x03,

        /// <summary>
        /// ホールド
        /// </summary>
        [EnumDisplayName("HLG2DelayTimerTypesHold")]
        Hold = 0x04,
    }
}
