/*
 * Five alarm bit flags packed into the low five bits of one byte.
 */
using System;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// HL-C2 Alarm Definitions
    /// </summary>
    [Flags]
    public enum Alarms : byte
    {
        ReverseInsertion = 0x10,
        Dirt = 0x08,
        AmbientLight = 0x04,
        TenEdgeOver = 0x02,
        EEPROMOver = 0x01,
    }
}
