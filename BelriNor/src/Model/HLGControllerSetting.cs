/*
 * Holds one serializable set of controller options: the sampling cycle, response averaging, span,
 * the high and low thresholds, teaching tolerance, hysteresis, delays, display digits, mode flags,
 * span adjustment geometry, offset and zero set, and a bank setting. Starting values come only
 * from the property initializers, which run before the constructor body. DeepCopy hands the whole
 * instance to a helper to produce a copy.
 */
using BelriNor.Drivers.HLG.Command;
using System;
using System.Runtime.Serialization;

namespace BelriNor.Model
{
    /// <summary>
    /// Both attributes let the type go through either binary serialization or data contract
    /// serialization; IsReference = true makes the data contract serializer write a shared instance
    /// once and refer back to it.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class HLGControllerSetting
    {
        [DataMember]
        public SamplingCycleTypes SamplingCycle { get; set; } = SamplingCycleTypes.Speed4;
        [DataMember]
        public AverageTimeTypes ResponseSpeed { get; set; } = AverageTimeTypes.Average6;
        [DataMember]
        public double Span { get; set; } = 1.0;
        [DataMember]
        public double HighValue { get; set; } = 5.0;
        /// <summary>
        /// With HighValue at 5.0, the default band runs from -5.0 to 5.0, a width of 10 centred on
        /// zero.
        /// </summary>
        [DataMember]
        public double LowValue { get; set; } = -5.0;
        [DataMember]
        public double TeachingTolerance { get; set; } = 0.100;
        /// <summary>
        /// The default hysteresis of 0.010 is one tenth of the default teaching tolerance of 0.100.
        /// </summary>
        [DataMember]
        public double Hysteresis { get; set; } = 0.010;
        [DataMember]
        public int DelayTime { get; set; } = 1;
        [DataMember]
        public ushort AlarmDelayCount { get; set; } = 8;
        [DataMember]
        public HLGDigitTypes PanelDisplay { get; set; } = HLGDigitTypes.Digit3;
        [DataMember]
        public bool IsEcoMode { get; set; } = true;

        /// <summary>
        /// The initializers above and below have already run when the body starts, so InitValue
        /// sees the default values.
        /// </summary>
        public HLGControllerSetting(HLG2RangeTypes type)
        {
            InitValue();
        }

        /// <summary>
        /// Each member from here starts at its type's zero value, such as false, 0.0 or the enum
        /// member numbered zero.
        /// </summary>
        [DataMember]
        public bool TwoTuningMode { get; set; } = default(bool);
        [DataMember]
        public bool MeasuredValueReversal { get; set; } = default(bool);
        [DataMember]
        public HLG2SpanAdjustmentTypes SpanAdjustmentType { get; set; } = default(HLG2SpanAdjustmentTypes);
        [DataMember]
        public double SpanAdjustmentAngle { get; set; } = default(double);
        [DataMember]
        public double SpanAdjustmentHorizontal { get; set; } = default(double);
        [DataMember]
        public double SpanAdjustmentVertical { get; set; } = default(double);
        [DataMember]
        public double SpanAdjustmentHypotenuse { get; set; } = default(double);
        [DataMember]
        public double OffSet { get; set; } = default(double);
        [DataMember]
        public bool IsZeroSetOn { get; set; } = default(bool);
        [DataMember]
        public double ZeroSet { get; set; } = default(double);
        [DataMember]
        public MeasuredModes MeasureMode { get; set; } = default(MeasuredModes);
        [DataMember]
        public TimingModes TimingMode { get; set; } = default(TimingModes);
        [DataMember]
        public HLGTeachingModes TeachingMode { get; set; } = default(HLGTeachingModes);
        [DataMember]
        public HLG2DelayTimerTypes DelayTimerType { get; set; } = default(HLG2DelayTimerTypes);
        [DataMember]
        public AlarmOutputTypes AlarmDigitalOutputType { get; set; } = default(AlarmOutputTypes);
        [DataMember]
        public bool IsReverse { get; set; } = default(bool);
        [DataMember]
        public bool IsKeyLock { get; set; } = default(bool);
        [DataMember]
        public LanguageModes LanguageSetting { get; set; } = default(LanguageModes);
        [DataMember]
        public HLG2BankSetting BankSetting { get; set; } = default(HLG2BankSetting);

        /// <summary>
        /// 複製を作る
        /// </summary>
        /// <returns>複製</returns>
        public HLGControllerSetting DeepCopy()
        {
            // The helper receives the whole instance rather than a list of members, so adding a
            // member to this class needs no change here.
            return AldaTia.Utilities.Helpers.DeepCopyHelper.DeepCopy(this);
        }

        private void InitValue()
        {

        }
    }
}
