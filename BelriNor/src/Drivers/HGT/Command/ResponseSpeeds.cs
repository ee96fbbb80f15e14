using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 応答速度
    /// </summary>
    public enum ResponseSpeeds : int
    {
        /// <summary>
        /// １倍
        /// </summary>
        [EnumDisplayName("ControllerResponseSpeedTypesOnce")]
        Once = 0x00,

        /// <summary>
        /// ２倍
        /// </summary>
        [EnumDisplayName("ControllerResponseSpeedTypesTwice")]
        Twice = 0x01,

        /// <summary>
        /// ４倍
        /// </summary>
        [EnumDisplayName("ControllerResponseSpeedTypesTimes4")]
        Times4 = 0x02,

        /// <summary>
        /// ８倍
        /// </summary>
        [EnumDisplayName("ControllerResponseSpeedTypesTimes8")]
        Times8 = 0x03,

        /// <summary>
        /// １６倍
        /// </summary>
        [EnumDisplayName("ControllerResponseSpeedTypesTimes16")]
        Times16 = 0x04,

        /// <summary>
        /// ３２倍
        /// </summary>
        [EnumDisplayName("ControllerResponseSpeedTypesTimes32")]
        Times32 = 0x05,

        /// <summary>
        /// ６４倍
        /// </summary>
        [EnumDisplayName("ControllerResponseSpeedTypesTimes64")]
        Times64 = 0x06,

        /// <summary>
        /// １２８倍
        /// </summary>
        [EnumDisplayName("ControllerResponseSpeedTypesTimes128")]
        Times128 = 0x07,

        /// <summary>
        /// ２５６倍
        /// </summary>
        [EnumDisplayName("ControllerResponseSpeedTypesTimes256")]
        Times256 = 0x08,

        /// <summary>
        /// ５１２倍
        /// </summary>
        [EnumDisplayName("ControllerResponseSpeedTypesTimes512")]
        Times512 = 0x09,

        /// <summary>
        /// １０２４倍
        /// </summary>
        [EnumDisplayName("ControllerResponseSpeedTypesTimes1024")]
        Times1024 = 0x0A,
    }
}
