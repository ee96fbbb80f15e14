using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// センサーの製品区分
    /// </summary>
    public enum HLG2ProductTypes : int
    {
        /// <summary>
        /// HLG-203
        /// </summary>
        [EnumDisplayName("HLG2ProductNums203")]
        Hlg203 = 0,

        /// <summary>
        /// HLG-205
        /// </summary>
        [EnumDisplayName("HLG2ProductNums205")]
        Hlg205 = 1,

        /// <summary>
        /// HLG-208
        /// </summary>
        [EnumDisplayName("HLG2ProductNums208")]
        Hlg208 = 2,

        /// <summary>
        /// HLG-212
        /// </summary>
        [EnumDisplayName("HLG2ProductNums212")]
        Hlg212 = 3,

        /// <summary>
        /// HLG-225
        /// </summary>
        [EnumDisplayName("HLG2ProductNums225")]
        Hlg225 = 4
    }
}
