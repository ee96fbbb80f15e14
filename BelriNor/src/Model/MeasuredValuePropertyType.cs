/*
 * Attributes of a measured value, numbered 0x00 to 0x08. No underlying type is given, so the enum
 * is int.
 */
namespace BelriNor.Model
{
    /// <summary>
    /// 測定値の属性
    /// </summary>
    public enum MeasuredValuePropertyType
    {
        /// <summary>
        /// Valid is 0, the enum's default value.
        /// </summary>
        Valid = 0x00,
        
        Alarm1_With_Value = 0x01,
        
        Alarm1_Without_Value = 0x02,
        
        Alarm2 = 0x03,
        
        Indefinite = 0x04,
        
        Indefinite_With_Alarm1 = 0x05,

        Error = 0x06,
        
        Over_Plus = 0x07,
        
        Over_Minus = 0x08
    }
}
