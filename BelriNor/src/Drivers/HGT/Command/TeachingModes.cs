using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 属性ティーチングモード
    /// </summary>
    public enum TeachingModes : byte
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
