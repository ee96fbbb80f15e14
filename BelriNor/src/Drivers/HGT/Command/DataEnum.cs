using System;
using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HGT.Command
{
    using System;

    /// <summary>
    /// HL-C2 Bank Mode Definitions.
    /// </summary>
    public enum BankModes : byte
    {
        /// <summary>
        /// SaveAll
        /// </summary>
        [EnumDisplayName("ControllerBankModesAll")]
        SaveAll = 0x00,

        /// <summary>
        /// Save Threshold
        /// </summary>
        [EnumDisplayName("ControllerBankModesThreshold")]
        SaveThreshold = 0x01,

        /// <summary>
        /// Threshold&Sense Save
        /// </summary>
        [EnumDisplayName("ControllerBankModesThresholdSense")]
        SaveThresholdSense = 0x02
    }

    /// <summary>
    /// HL-C2 Delay Timer Definitions
    /// </summary>
    public enum DelayTimerTypes : byte
    {
        /// <summary>
        /// Disable
        /// </summary>
        [EnumDisplayName("ControllerDelayTimerTypesOff")]
        Off = 0x00,

        /// <summary>
        /// On Delay
        /// </summary>
        [EnumDisplayName("ControllerDelayTimerTypesOnDelay")]
        OnDelay = 0x01,

        /// <summary>
        /// Off Delay 
        /// </summary>
        [EnumDisplayName("ControllerDelayTimerTypesOffDelay")]
        OffDelay = 0x02,

        /// <summary>
        /// Single Shot
        /// </summary>
        [EnumDisplayName("ControllerDelayTimerTypesSingleShot")]
        SingleShot = 0x03,
    }

    /// <summary>
    /// Hold定義
    /// </summary>
    public enum HoldTriggerModes : ushort
    {
        /// <summary>
        /// ワンショット
        /// </summary>
        [EnumDisplayName("ControllerHoldTriggerOneShot")]
        OneShot = 0x0000,
        /// <summary>
        /// メモリ
        /// </summary>
        [EnumDisplayName("ControllerHoldTriggerHold")]
        Hold = 0x0100,
    }

    /// <summary>
    /// HL-C2 Hysteresis Level Definitions.
    /// </summary>
    public enum HystrisisLevels : byte
    {
        /// <summary>
        /// Level Off
        /// </summary>
        [EnumDisplayName("ControllerHystrisisLevelOff")]
        LevelOff = 0x00,

        /// <summary>
        /// ChatteringLevel: Level 1
        /// </summary>
        [EnumDisplayName("ControllerHystrisisLevelLevel1")]
        Level1 = 0x01,

        /// <summary>
        /// ChatteringLevel: Level 2
        /// </summary>
        [EnumDisplayName("ControllerHystrisisLevelLevel2")]
        Level2 = 0x02,

        /// <summary>
        /// ChatteringLevel: Level 3
        /// </summary>
        [EnumDisplayName("ControllerHystrisisLevelLevel3")]
        Level3 = 0x03,
    }

    /// <summary>
    /// HL-C2 Operation Control Definitions.
    /// </summary>
    public enum IoControlModes : byte
    {
        /// <summary>
        /// Auto
        /// </summary>
        Auto = 0x00,

        /// <summary>
        /// Light
        /// </summary>
        Light = 0x01,

        /// <summary>
        /// Dark
        /// </summary>
        Dark = 0x02,
        /// <summary>
        /// Off is 0x03 and comes after Auto, Light and Dark.
        /// </summary>
        Off = 0x03,
    }

    /// <summary>
    /// HL-C2 Key Protection Definitions.
    /// </summary>
    public enum KeyProtectionTypes : byte
    {
        /// <summary>
        /// Permission
        /// </summary>
        [EnumDisplayName("ControllerKeyProtectionTypesOff")]
        Off = 0x00,
        /// <summary>
        /// All
        /// </summary>
        [EnumDisplayName("ControllerKeyProtectionTypesOn")]
        On = 0x01,

        /// <summary>
        /// Shift Only
        /// </summary>
        [EnumDisplayName("ControllerKeyProtectionTypesShiftOnly")]
        ShiftOnly = 0x02,
    }

    /// <summary>
    /// HL-C2 Light Control Definitions.
    /// </summary>
    public enum LightControlModes : byte
    {
        /// <summary>
        /// 光
        /// </summary>
        Light = 0x00,
        /// <summary>
        /// 暗
        /// </summary>
        Dark = 0x01,
    }

    /// <summary>
    /// 出力モード
    /// </summary>
    public enum OutputModes : byte
    {
        /// <summary>
        /// 光オン
        /// </summary>
        [EnumDisplayName("ControllerOutputModesLight")]
        Light = 0x00,
        /// <summary>
        /// 暗オン
        /// </summary>
        [EnumDisplayName("ControllerOutputModesDark")]
        Dark = 0x01,
    }

    /// <summary>
    /// HL-C2 Scaling Function Selection Definitions.
    /// </summary>
    public enum ScalingFunctionSelections : byte
    {
        /// <summary>
        /// Off
        /// </summary>
        Off = 0x00,
        /// <summary>
        /// Manual
        /// </summary>
        Manual = 0x01,
        /// <summary>
        /// Two-point
        /// </summary>
        TwoPoint = 0x02
    }

    /// <summary>
    /// Present Teaching Modes
    /// </summary>
    public enum PermissionTypes : byte
    {
        /// <summary>
        /// Permission Mode
        /// </summary>
        [EnumDisplayName("ControllerPermissionTypesOff")]
        Off = 0x00,

        /// <summary>
        /// Protection Mode
        /// </summary>
        [EnumDisplayName("ControllerPermissionTypesOn")]
        On = 0x01,
    }

    /// <summary>
    /// HL-C2 Reset Definitions
    /// </summary>
    public enum ResetTypes : byte
    {
        /// <summary>
        /// 1
        /// </summary>
        Rst1 = 0x01,

        /// <summary>
        ///2
        /// </summary>
        Rst2,

        /// <summary>
        ///3
        /// </summary>
        Rst3,

        /// <summary>
        ///4
        /// </summary>
        Rst4,

        /// <summary>
        ///5
        /// </summary>
        Rst5,
    }

    /// <summary>
    /// HL-C2 Light Quantity Alarm Definitions.
    /// </summary>
    public enum UsersLights : byte
    {
        /// <summary>
        /// reverse setting
        /// </summary>
        [EnumDisplayName("ControllerUserLightReverse")]
        Reverse = 0x00,

        /// <summary>
        /// 光<暗
        /// </summary>
        [EnumDisplayName("ControllerUserLightAlarm")]
        Alarm = 0x01

    }

    /// <summary>
    /// HL-C2 Zero origin Definitions.
    /// </summary>
    public enum ZeroOriginModes : byte
    {
        /// <summary>
        /// Left edge
        /// </summary>
        [EnumDisplayName("ControllerZeroOriginModesLeft")]
        Left = 0x00,
        /// <summary>
        /// one edge
        /// </summary>
        [EnumDisplayName("ControllerZeroOriginModesOneEdge")]
        OneEdge = 0x00,
        /// <summary>
        /// Right edge
        /// </summary>
        [EnumDisplayName("ControllerZeroOriginModesRight")]
        Right = 0x01,
        /// <summary>
        /// two edge
        /// </summary>
        [EnumDisplayName("ControllerZeroOriginModesTwoEdge")]
        TwoEdge = 0x01,
    }

    /// <summary>
    /// HL-C2 Zero Setting Timing Definitions.
    /// </summary>
    public enum ZeroPointSetting : byte
    {
        /// <summary>
        /// Setting End
        /// </summary>
        End = 0x00,

        /// <summary>
        /// Setting Now
        /// </summary>
        Now = 0x01,
    }
}
