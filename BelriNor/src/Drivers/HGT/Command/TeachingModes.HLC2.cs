// A repeat of TeachingModes (moved here from HardwareEnum.cs): the callers use the copy in TeachingModes.cs,
// so this file is removed from compile in BelriNor.csproj.
using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// HL-C2 Teaching Permission Definitions
    /// </summary>
    public enum TeachingModes : ushort
    {
        /// <summary>
        /// Permission
        /// </summary>
        [EnumDisplayName("ControllerTeachingModesMode1")]
        Mode1 = 0x00,

        /// <summary>
        /// Protection
        /// </summary>
        [EnumDisplayName("ControllerTeachingModesMode2")]
        Mode2 = 0x01


    }
}
