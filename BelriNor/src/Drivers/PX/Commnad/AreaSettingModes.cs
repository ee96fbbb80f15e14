using System.Runtime.Serialization;

namespace BelriNor.Drivers.PX.Commnad
{
    /// <summary>
    /// エリアセット方式
    /// </summary>
    [DataContract]
    public enum AreaSettingModes : byte
    {
        /// <summary>
        /// EnumMember is needed so DataContract serialization writes these byte values. Without it,
        /// these members are not serialized.
        /// </summary>
        [EnumMember]
        Polygon = 0x00,

        [EnumMember]
        Arc = 0x01,

        /// <summary>
        /// Polygon の別名
        /// </summary>
        Angle = Polygon
    }
}
