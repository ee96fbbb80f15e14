/*
 * Sampling-count choices for averaging, stored as 0x00 to 0x06, each tagged with an
 * EnumDisplayName resource key.
 */
using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 平均サンプリング数
    /// </summary>
    public enum AverageTimeTypes : int
    {
        /// <summary>
        /// Member names count from 1 while stored values count from 0, so Average1 is 0x00 and
        /// Average7 is 0x06.
        /// </summary>
        [EnumDisplayName("ControllerAverageTimeTypesAverage1")] 
        Average1 = 0x00,

        [EnumDisplayName("ControllerAverageTimeTypesAverage2")] 
        Average2 = 0x01,

        [EnumDisplayName("ControllerAverageTimeTypesAverage3")]
        Average3 = 0x02,

        [EnumDisplayName("ControllerAverageTimeTypesAverage4")]
        Average4 = 0x03,

        [EnumDisplayName("ControllerAverageTimeTypesAverage5")]
        Average5 = 0x04,

        [EnumDisplayName("ControllerAverageTimeTypesAverage6")]
        Average6 = 0x05,

        [EnumDisplayName("ControllerAverageTimeTypesAverage7")]
        Average7 = 0x06,
    }
}
