using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// HLGティーチングモード
    /// </summary>
    public enum HLGTeachingModes : int
    {
        /// <summary>
        /// １点ティーチング
        /// </summary>
        [EnumDisplayName("ControllerTeachingModesPoint1")]
        Point1 = 0,

        /// <summary>
        /// ２点ティーチング
        /// </summary>
        [EnumDisplayName("ControllerTeachingModesPoint2")]
        Point2 = 1,

        /// <summary>
        /// ３点ティーチング
        /// </summary>
        [EnumDisplayName("ControllerTeachingModesPoint3")]
        Point3 = 2,
    }
}
