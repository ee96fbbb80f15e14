// A repeat of WorkInsertDirections (moved here from DataEnum.cs): the callers use the copy in WorkInsertDirections.cs,
// so this file is removed from compile in BelriNor.csproj.
using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// HL-C2 CPU Work Direction
    /// </summary>
    public enum WorkInsertDirections : byte
    {
        /// <summary>
        /// TOP
        /// </summary>
        [EnumDisplayName("ControllerWorkInsertDirectionTop")]
        Top = 0x00,

        /// <summary>
        /// TIP
        /// </summary>
        [EnumDisplayName("ControllerWorkInsertDirectionTip")]
        Tip = 0x01,
    }
}
