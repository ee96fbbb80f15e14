using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 属性モード
    /// </summary>
    public enum MeasureModes : byte
    {
        /// <summary>
        /// OPEn AT(TAB)
        /// </summary>
        [EnumDisplayName("ControllerMeasureModesAT")]
        OpeAT = 0,

        /// <summary>
        /// OPE n MT(ALIGN)
        /// </summary>
        [EnumDisplayName("ControllerMeasureModesMT")]
        OpeMT = 1,

        /// <summary>
        /// OPE n OUT(PIN-N)
        /// </summary>
        [EnumDisplayName("ControllerMeasureModesOUT")]
        OpeOUT = 2,

        /// <summary>
        /// OPE n IN(PIN-R)
        /// </summary>
        [EnumDisplayName("ControllerMeasureModesIN")]
        OpeIN = 3,

        /// <summary>
        /// OPEn CEN(MID)
        /// </summary>
        [EnumDisplayName("ControllerMeasureModesCEN")]
        OpeCEN = 5,

        /// <summary>
        /// OPE n USR
        /// </summary>
        [EnumDisplayName("ControllerMeasureModesUSR")]
        OpeUSR = 8,

        /// <summary>
        /// 実測定モード
        /// </summary>
        Real = 9,

        /// <summary>
        /// ワーク挿入方向判定モード
        /// </summary>
        WorkInsertDirectionOn = 10
    }
}
