using System;
using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// HL-C2 Present Analog Type
    /// </summary>
    public enum AnalogOutputTypes : byte
    {
        /// <summary>
        /// 電圧出力:Voltage
        /// </summary>
        Voltage = 0x00,
        /// <summary>
        /// 電流出力:Current
        /// </summary>
        Current = 0x01
    }

    /// <summary>
    /// Edge Position
    /// </summary>
    public enum EdgeDirection : byte
    {
        /// <summary>
        /// Falling : 立下り
        /// </summary>
        Falling = 0x00,
        /// <summary>
        /// Raising : 立上り
        /// </summary>
        Rising = 0x01,
    }

    /// <summary>
    /// Edge Number Definitions
    /// </summary>
    public enum EdgeNums : byte
    {
        /// <summary>
        /// Top
        /// </summary>
        [EnumDisplayName("ControllerUserEdgeNumsTop")]
        Top = 0x00,

        [EnumDisplayName("ControllerUserEdgeNums1")]
        Val01 = 0x01,

        [EnumDisplayName("ControllerUserEdgeNums2")]
        Val02 = 0x02,

        [EnumDisplayName("ControllerUserEdgeNums3")]
        Val03 = 0x03,

        [EnumDisplayName("ControllerUserEdgeNums4")]
        Val04 = 0x04,

        [EnumDisplayName("ControllerUserEdgeNums5")]
        Val05 = 0x05,

        [EnumDisplayName("ControllerUserEdgeNums6")]
        Val06 = 0x06,

        [EnumDisplayName("ControllerUserEdgeNums7")]
        Val07 = 0x07,

        [EnumDisplayName("ControllerUserEdgeNums8")]
        Val08 = 0x08,

        [EnumDisplayName("ControllerUserEdgeNums9")]
        Val09 = 0x09,

        [EnumDisplayName("ControllerUserEdgeNums10")]
        Val10 = 0x0A,

        /// <summary>
        /// Bottom
        /// </summary>
        [EnumDisplayName("ControllerUserEdgeNumsBottom")]
        Bottom = 0xFF,
    }

    /// <summary>
    /// Edge Status Definition
    /// </summary>
    public enum EdgeStatus : byte
    {
        /// <summary>
        /// 無効
        /// </summary>
        Disabled = 0x00,
        /// <summary>
        /// Top or Bottom one edge is detected.
        /// </summary>
        OneEdge = 0x01,
        /// <summary>
        /// 上下エッジ検出
        /// </summary>
        TwoEdge = 0x02,
        /// <summary>
        /// Exists more than three edges.
        /// </summary>
        Undef = 0x03,
    }
    /// <summary>
    /// HL-C2 Alarm Selection.
    /// Specify the output settings for Synchronous Output 2, TIMING1, TIMING2, ERROR OUT, and DETECT OUT when an alarm occurs
    /// </summary>
    public enum AlarmSelectionStates : byte
    {
        /// <summary>
        /// 解除しない:Hold
        /// </summary>
        [EnumDisplayName("ControllerAlarmSelectionHold")]
        Hold = 0x00,

        /// <summary>
        /// 解除する:Alarm
        /// </summary>
        [EnumDisplayName("ControllerAlarmSelectionAlarm")]
        Alarm = 0x01

    }



    /// <summary>
    /// HL-C2 Calculation Mode Definitions.
    /// </summary>
    public enum CalculationModes : byte
    {
        /// <summary>
        /// 演算無し
        /// </summary>
        NoCalc = 0x00,
        /// <summary>
        /// ピーク　MAX
        /// </summary>
        [EnumDisplayName("ControllerCalculationModesMax")]
        Max = 0x01,
        /// <summary>
        /// ボトム　MIN
        /// </summary>
        [EnumDisplayName("ControllerCalculationModesMin")]
        Min = 0x02,
        /// <summary>
        /// 平均　AVE
        /// </summary>
        [EnumDisplayName("ControllerCalculationModesAverage")]
        Average = 0x04,
        /// <summary>
        /// バラツキ　P-P
        /// </summary>
        [EnumDisplayName("ControllerCalculationModesStand")]
        Stand = 0x05,
        /// <summary>
        /// 厚み
        /// </summary>
        [EnumDisplayName("ControllerCalculationModesThick")]
        Thick = 0x08,
        /// <summary>
        /// 演算無し (NoCalc の別名)
        /// </summary>
        Off = NoCalc,
    }


    /// <summary>
    /// HL-C2 Calibration Type 
    /// </summary>
    public enum CalibrationTypes : byte
    {
        /// <summary>
        /// Factory
        /// </summary>
        Default = 0x00,
        
        /// <summary>
        /// User
        /// </summary>
        User = 0x01,

        /// <summary>
        /// Start a whole range of calibration
        /// </summary>
        Start = 0x02,


    }


    /// <summary>
    /// HL-C2 Digit Definitions
    /// </summary>
    public enum DigitTypes : byte
    {
        /// <summary>
        /// 0.0000
        /// </summary>
        Digit4 = 0x00,

        /// <summary>
        /// 00.000
        /// </summary>
        Digit3 = 0x01,

        /// <summary>
        /// 000.00
        ///</summary>
        Digit2 = 0x02,

        /// <summary>
        /// 0000.0
        /// </summary>
        Digit1 = 0x03,

    }

    /// <summary>
    /// HL-C2 Dirty Check Definitions
    /// </summary>
    public enum DirtyCheckTypes:byte
    {
        /// <summary>
        /// Disable
        /// </summary>
        [EnumDisplayName("ControllerDirtyCheckOff")]
        Off=0x00,

        /// <summary>
        /// Only Emitter
        /// </summary>
        [EnumDisplayName("ControllerDirtyCheckLow")]
        Low=0x01,

        /// <summary>
        /// Emitter & Receiver
        /// </summary>
        [EnumDisplayName("ControllerDirtyCheckHigh")]
        High=0x02,

        /// <summary>
        /// User
        /// </summary>
        [EnumDisplayName("ControllerDirtyCheckUser")]
        User=0x03,
    }

    /// <summary>
    /// HL-C2 Bench Definition
    /// </summary>
    public enum HeadSeries : byte
    {
        /// <summary>
        /// StandardSlim series
        /// </summary>
        [EnumDisplayName("ControllerHeadSeries10")]
        Series10 = 10,
        /// <summary>
        /// Small HL series
        /// </summary>
        [EnumDisplayName("ControllerHeadSeries28")]
        Series28 = 28,
        /// <summary>
        /// Not connected head
        /// </summary>
        [EnumDisplayName("ControllerHeadSeriesOther")]
        Other = 255
    }

    /// <summary>
    /// HL-C2 Bench Definition
    /// </summary>
    public enum HeadTypes : byte
    {
        /// <summary>
        /// Standard Slim
        /// </summary>
        Standard = 0x00,
        /// <summary>
        /// Small HL
        /// </summary>
        Slim = 0x01,
        /// <summary>
        /// General
        /// </summary>
        Custom1 = 0x02,

    }

    /// <summary>
    /// HL-C2 Inspection Unit Type Definitions
    /// </summary>
    public enum InspectionUnits : byte
    {
        [EnumDisplayName("ControllerInspectionUnitMicroMeter")]
        MicroMeter = 0x00,
        [EnumDisplayName("ControllerInspectionUnitInch")]
        Inch = 0x01,
        [EnumDisplayName("ControllerInspectionUnitShadow")]
        Pixel = 0x02,
        [EnumDisplayName("ControllerInspectionUnitUncertain")]
        Uncertain = 0x04,
    }
    /// <summary>
    /// Power State Definitions
    /// </summary>
    public enum PowerState : byte
    {
        /// <summary>
        /// On
        /// </summary>
        On = 0x00,

        /// <summary>
        /// Off
        /// </summary>
        Off = 0x01
    }


    /// <summary>
    /// HL-C2 Rank
    /// </summary>
    public enum Ranks : int
    {
        /// <summary>
        /// Work Rank Not Set
        /// </summary>
        NotSet = 0,

        /// <summary>
        /// Work Rank HH 
        /// </summary>
        [EnumDisplayName("ControllerRankHH")]
        High = 1,

        /// <summary>
        /// Work Rank HI
        /// </summary>
        [EnumDisplayName("ControllerRankHI")]
        MidHigh = 2,

        /// <summary>
        /// Work Rank GO
        /// </summary>
        [EnumDisplayName("ControllerRankGO")]
        Good = 3,

        /// <summary>
        /// Work Rank LO 
        /// </summary>
        [EnumDisplayName("ControllerRankLO")]
        MidLow = 4,

        /// <summary>
        /// Work Rank LL
        /// </summary>
        [EnumDisplayName("ControllerRankLL")]
        Low = 5,

        /// <summary>
        /// Work Rank NG
        /// </summary>
        [EnumDisplayName("ControllerRankNG")]
        NotGood = 6,
    }

    /// <summary>
    /// IOリンク用分解能
    /// </summary>
    public enum ResolutionSettings : byte
    {
        /// <summary>
        /// 0.0001
        /// </summary>
        [EnumDisplayName("ControllerResolutionSettingsPlus4")]
        Plus4 = 0x00,

        /// <summary>
        /// 0.001
        /// </summary>
        [EnumDisplayName("ControllerResolutionSettingsPlus3")]
        Plus3 = 0x01,


        /// <summary>
        /// 0.01
        /// </summary>
        [EnumDisplayName("ControllerResolutionSettingsPlus2")]
        Plus2 = 0x02,

        /// <summary>
        /// 0.1
        /// </summary>
        [EnumDisplayName("ControllerResolutionSettingsPlus1")]
        Plus1 = 0x03,

        /// <summary>
        /// 1
        /// </summary>
        [EnumDisplayName("ControllerResolutionSettingsPlus0")]
        Plus0 = 0x04,

        /// <summary>
        /// 10
        /// </summary>
        [EnumDisplayName("ControllerResolutionSettingsMinus1")]
        Minus1 = 0x05,

        /// <summary>
        /// 100
        /// </summary>
        [EnumDisplayName("ControllerResolutionSettingsMinus2")]
        Minus2 = 0x06,

        /// <summary>
        /// 1000
        /// </summary>
        [EnumDisplayName("ControllerResolutionSettingsMinus3")]
        Minus3 = 0x07,
    }

    /// <summary>
    /// HL-C2 ThresHoldMode Definitions
    /// </summary>
    public enum ThresholdModes : byte
    {
        /// <summary>
        /// SingleThreshold
        /// </summary>
        Single = 0x00,

        /// <summary>
        /// 2段階Bank HL_2ND
        /// </summary>
        DualLevel = 0x01,


    }

    /// <summary>
    /// HL-C2 Timming 1,2 Mode Definitions.
    /// </summary>
    public enum TimingModes : byte
    {
        /// <summary>
        /// ALWAYS
        /// </summary>
        [EnumDisplayName("ControllerTimingModesAlways")]
        Always = 0x00,

        /// <summary>
        /// ON UTIMING1 ONLY
        /// </summary>
        [EnumDisplayName("ControllerTimingModesOnly1")]
        Only1 = 0x01,

        /// <summary>
        /// ON UTIMING2 ONLY
        /// </summary>
        [EnumDisplayName("ControllerTimingModesOnly2")]
        Only2 = 0x02,

        /// <summary>
        /// CLEAR AFTER 1s
        /// </summary>
        [EnumDisplayName("ControllerTimingModesClear1")]
        Clear1 = 0x03,

        /// <summary>
        /// CLEAT AFTER 3s
        /// </summary>
        [EnumDisplayName("ControllerTimingModesClear3")]
        Clear3 = 0x04,

        /// <summary>
        /// CEAR AFTER 5s
        /// </summary>
        [EnumDisplayName("ControllerTimingModesClear5")]
        Clear5 = 0x05,

        /// <summary>
        /// CLEAR AFTER 10s
        /// </summary>
        [EnumDisplayName("ControllerTimingModesClear10")]
        Clear10 = 0x06,
    }

    /// <summary>
    /// Tolerancing Mode Definitions
    /// </summary>
    public enum ToleranceModes : byte
    {
        /// <summary>
        /// Off
        /// </summary>
        [EnumDisplayName("ControllerToleranceModesOff")]
        Off = 0x00,

        /// <summary>
        /// 2 value
        /// </summary>
        [EnumDisplayName("ControllerToleranceModesBetween")]
        Between = 0x01,

        /// <summary>
        /// 3-system value setting
        /// </summary>
        [EnumDisplayName("ControllerToleranceModes1234567")]
        _1234567 = 0x02,

        /// <summary>
        /// Teaching
        /// </summary>
        [EnumDisplayName("ControllerToleranceModesTeaching")]
        Teaching = 0x03,
    }

    /// <summary>
    /// HL-C2 Work Measure Type Definitions
    /// </summary>
    public enum WaveWorkMeasureTypes : byte
    {
        /// <summary>
        /// A
        /// </summary>
        ZeroOrigin = 0x00,

        /// <summary>
        /// B
        /// </summary>
        ThicknessA = 0x01,

        /// <summary>
        /// A+B
        /// </summary>
        ThicknessAB = 0x02,

        /// <summary>
        /// 0A+B
        /// </summary>
        Reference = 0x03,
    }

    /// <summary>
    /// HL-C2 Work Thickness Definitions
    /// </summary>
    public enum WikThicknessModes : byte
    {
        /// <summary>
        /// MAX MIN
        /// </summary>
        MaxMin = 0x00,

        /// <summary>
        /// OUT 1IN
        /// </summary>
        _1In = 0x01,

        /// <summary>
        /// OUT 2IN
        /// </summary>
        _2In = 0x02,

    }

    /// <summary>
    /// HL-C2 Measure Targets Type Definitions
    /// </summary>
    public enum WorkMeasureTargetTypes : byte
    {
        Wave = 0x00,
        StepUp = 0x01,
        StepDown = 0x02
    }

    /// <summary>
    /// HL-C2 Sense Definitions
    /// </summary>
    public enum WorkSenseValues : byte
    {
        /// <summary>
        /// 高精度
        /// </summary>
        High = 0x00,

        /// <summary>
        /// 標準
        /// </summary>
        Normal = 0x01
    }
}
