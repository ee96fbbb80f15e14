/*
 * Shutter value choices: Auto at 0 plus thirty-one numbered steps whose int value equals the
 * number in their name. Each member is labelled through a System.ComponentModel Description
 * attribute that holds its own member name rather than a resource key.
 */
using System.ComponentModel;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// シャッター値
    /// </summary>
    public enum ShutterValueTypes : int
    {
        /// <summary>
        /// Auto is 0, which is also the enum's default value, so an unset field of this type reads
        /// as Auto.
        /// </summary>
        [Description("Auto")]
        Auto = 0,
        
        /// <summary>
        /// Value1 through Value31 occupy 1 to 31. A cast such as (ShutterValueTypes)12 yields
        /// Value12, while any int above 31 casts to an unnamed value.
        /// </summary>
        [Description("Value1")]
        Value1 = 1,
        [Description("Value2")]
        Value2 = 2,
        [Description("Value3")]
        Value3 = 3,
        [Description("Value4")]
        Value4 = 4,
        [Description("Value5")]
        Value5 = 5,
        [Description("Value6")]
        Value6 = 6,
        [Description("Value7")]
        Value7 = 7,
        [Description("Value8")]
        Value8 = 8,
        [Description("Value9")]
        Value9 = 9,
        [Description("Value10")]
        Value10 = 10,
        [Description("Value11")]
        Value11 = 11,
        [Description("Value12")]
        Value12 = 12,
        [Description("Value13")]
        Value13 = 13,
        [Description("Value14")]
        Value14 = 14,
        [Description("Value15")]
        Value15 = 15,
        [Description("Value16")]
        Value16 = 16,
        [Description("Value17")]
        Value17 = 17,
        [Description("Value18")]
        Value18 = 18,
        [Description("Value19")]
        Value19 = 19,
        [Description("Value20")]
        Value20 = 20,
        [Description("Value21")]
        Value21 = 21,
        [Description("Value22")]
        Value22 = 22,
        [Description("Value23")]
        Value23 = 23,
        [Description("Value24")]
        Value24 = 24,
        [Description("Value25")]
        Value25 = 25,
        [Description("Value26")]
        Value26 = 26,
        [Description("Value27")]
        Value27 = 27,
        [Description("Value28")]
        Value28 = 28,
        [Description("Value29")]
        Value29 = 29,
        [Description("Value30")]
        Value30 = 30,
        /// <summary>
        /// Value31 ends the range, giving 32 members in all when Auto is counted.
        /// </summary>
        [Description("Value31")]
        Value31 = 31
    }
}
