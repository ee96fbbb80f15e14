using System;
using System.Runtime.Serialization;
using Solriro.Types;
using BelriNor.Drivers.HGT.Command;

namespace BelriNor.Model
{
    /// <summary>
    /// HG-Cコン設定情報
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class HGControllerSetting
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HGControllerSetting()
        {
            // The serializers do not run this constructor, so the same InitValue is also called
            // from OnDeserializingObject. Defaults added there therefore apply to both new and
            // deserialized objects.
            InitValue();
        }

        /// <summary>
        /// 感度アジャスト
        /// 採光判定（判定レベルX判定フィルタ）と
        /// テーティング判定（テーティングしきい値X行程サンプリング数）の
        /// 最適値に調整されます。
        /// </summary>
        [DataMember]
        public bool IsSenseAdjustment { get; set; }

        /// <summary>
        /// 感度アジャストタイプ
        /// </summary>
        [DataMember]
        public ControllerSensitivityAdjustmentTypes SenseAdjustment { get; set; }

        /// <summary>
        /// 判定レベル
        /// </summary>
        [DataMember]
        public int DecisionLevel { get; set; }

        /// <summary>
        /// 判定フィルタ
        /// </summary>
        [DataMember]
        public int DecisionFilter { get; set; }

        /// <summary>
        /// 判定モード
        /// </summary>
        [DataMember]
        public MeasureModes MeasureMode { get; set; }

        /// <summary>
        /// 判定方向
        /// </summary>
        [DataMember]
        public MeasureDirections MeasureDirection { get; set; }

        /// <summary>
        /// 計測周期
        /// </summary>
        [DataMember]
        public MeasurementCycles MeasureCycle { get; set; }

        /// <summary>
        /// 応答速度(検知時間)
        /// </summary>
        [DataMember]
        public ResponseSpeeds ResponseSpeed { get; set; }

        /// <summary>
        /// プリセットする
        /// （True:有効 / False:無効）
        /// </summary>
        [DataMember]
        public bool Preset { get; set; }

        /// <summary>
        /// プリセット値
        /// </summary>
        [DataMember]
        public double PresetValue { get; set; }

        /// <summary>
        /// プリセットデータタイプ
        /// </summary>
        [DataMember]
        public PresetDataTypes PresetData { get; set; }

        /// <summary>
        /// テーティング時の動作（True:しない、 False:する）
        /// </summary>
        [DataMember]
        public bool IsOperation { get; set; }

        /// <summary>
        /// テーティング時の動作 (Max, Min, Ave, Mid)
        /// </summary>
        [DataMember]
        public CalculationModes OperationApp
        {
            // The backing field is assigned only through the setter, so it never holds Off unless
            // Off is the enum's default value.
            get => _operationApp;
            set
            {
                // Off is rejected and the previous mode is kept. Clearing the setting means
                // setting IsOperation, not assigning Off here. This also applies during
                // deserialization: a stored Off leaves the Max that InitValue set before the
                // members are read.
                if (_operationApp == value || value == CalculationModes.Off) return;
                // The equality check only skips a redundant write, because the setter raises no
                // change notification.
                _operationApp = value;
            }
        }

        /// <summary>
        /// テーティング判定
        /// （True:ONにする / False:ONにしない）
        /// </summary>
        [DataMember]
        public bool TabCancel { get; set; }

        /// <summary>
        /// テーティングしきい値
        /// テーティング判定を「ONにする」の時に使用
        /// </summary>
        [DataMember]
        public double TabThresholdValue { get; set; }

        /// <summary>
        /// 行程サンプリング数
        /// テーティング判定を「ONにする」の時に使用
        /// </summary>
        [DataMember]
        public int TabSamplingValue { get; set; }

        /// <summary>
        /// 計測値ホールドタイプ(SampleHold, PeakHold)
        /// </summary>
        [DataMember]
        public HoldTypes HoldType { get; set; }

        /// <summary>
        /// ホールドトリガー
        /// </summary>
        [DataMember]
        public HoldTriggerModes HoldTrigger { get; set; }

        /// <summary>
        /// キャリブレーション範囲
        /// </summary>
        [DataMember]
        public CalibrationTypes CalibrationType { get; set; }

        /// <summary>
        /// キャリブレーション値１
        /// </summary>
        [DataMember]
        public double CalibrationValue1 { get; set; }

        /// <summary>
        /// キャリブレーション値２
        /// </summary>
        [DataMember]
        public double CalibrationValue2 { get; set; }

        /// <summary>
        /// 入力値１
        /// </summary>
        [DataMember]
        public double HighValue { get; set; }

        /// <summary>
        /// 入力値２
        /// </summary>
        [DataMember]
        public double LowValue { get; set; }

        /// <summary>
        /// 教示モード
        /// </summary>
        [DataMember]
        public TeachingModes TeachingMode { get; set; }

        /// <summary>
        /// 検知点（しきい値）
        /// </summary>
        [DataMember]
        public double TeachingTolerance { get; set; }

        /// <summary>
        /// ヒステリシス
        /// </summary>
        [DataMember]
        public double Hysteresis { get; set; }

        /// <summary>
        /// 外部入力機能（ExInPin1～4）
        /// </summary>
        [DataMember]
        public InputFunctions ExternalInput { get; set; }

        /// <summary>
        /// 外部入力バッチ指令（True:有効 / False:無効）
        /// </summary>
        [DataMember]
        public bool BatchInput { get; set; }

        /// <summary>
        /// 外部入力バッチ全体
        /// </summary>
        [DataMember]
        public ControllerAllInputTypes AllInput { get; set; }

        /// <summary>
        /// 外部出力
        /// </summary>
        [DataMember]
        public OutputFunctions ExternalOutput { get; set; }

        /// <summary>
        /// 外部出力モード
        /// </summary>
        [DataMember]
        public Solriro.Types.ConetEnums.OutputModes OutputMode { get; set; }

        /// <summary>
        /// 外部出力指令（OutOffDly1～4）
        /// </summary>
        [DataMember]
        public DelayTimerTypes DelayTimerType { get; set; }

        /// <summary>
        /// 外部出力指令（OutOffDly1～4の値）
        /// </summary>
        [DataMember]
        public int DelayTimer { get; set; }

        /// <summary>
        /// アナログ出力切換
        /// </summary>
        [DataMember]
        public AnalogOutputTypes AnalogOutputType { get; set; }

        /// <summary>
        /// アナログスケーリング
        /// True：On/False：Off
        /// </summary>
        [DataMember]
        public bool AnalogScaling { get; set; }

        /// <summary>
        /// アナログスケーリングタイプ
        /// </summary>
        [DataMember]
        public ControllerAnalogScalingTypes AnalogScalingType { get; set; }

        /// <summary>
        /// アナログスケーリング上限
        /// </summary>
        [DataMember]
        public double AnalogScalingHighValue { get; set; }

        /// <summary>
        /// アナログスケーリング下限
        /// </summary>
        [DataMember]
        public double AnalogScalingLowValue { get; set; }

        /// <summary>
        /// 警報遅延時間
        /// </summary>
        [DataMember]
        public int AlarmDeferredTimes { get; set; }

        /// <summary>
        /// 警報状態選択
        /// </summary>
        [DataMember]
        public AlarmSelectionStates AlarmSelectionState { get; set; }

        /// <summary>
        /// 汚れ検出タイプ
        /// </summary>
        [DataMember]
        public DirtyCheckTypes DirtyCheck { get; set; }

        /// <summary>
        /// 汚れ検出設定値
        /// </summary>
        [DataMember]
        public int DirtyCheckValue { get; set; }

        /// <summary>
        /// 接続個数チェック動作
        /// True:ON/False:OFF
        /// </summary>
        [DataMember]
        public bool IsConnectionCountCheck { get; set; }

        /// <summary>
        /// 逆挿逆測定エラー動作
        /// True:ON/False:OFF
        /// </summary>
        [DataMember]
        public bool IsReverseInsertionCheck { get; set; }

        /// <summary>
        /// バンク設定
        /// </summary>
        [DataMember]
        public BankModes BankSetting { get; set; }

        /// <summary>
        /// 工程信号によるプライベートプリセットの実行 
        /// （True：ON * False：OFF）
        /// </summary>
        [DataMember]
        public bool IsExInPresetMemory { get; set; }

        /// <summary>
        /// 工程信号によるリファレンスウェーブメモリの実行 
        /// （True：ON * False：OFF）
        /// </summary>
        [DataMember]
        public bool IsExInReferenceWaveMemory { get; set; }

        /// <summary>
        /// 光干渉流れ防止機能 
        /// （True：ON * False：OFF）
        /// </summary>
        [DataMember]
        public bool IsInterferenceProtect { get; set; }

        /// <summary>
        /// 計測値の小数点以下の表示を切り替える
        /// </summary>
        [DataMember]
        public DigitTypes DigitType { get; set; }

        /// <summary>
        /// エコモード（True:ON / False:OFF）
        /// </summary>
        [DataMember]
        public bool IsEcoMode { get; set; }

        /// <summary>
        /// オートキーロック（True:ON / False:OFF）
        /// </summary>
        [DataMember]
        public bool IsAutoKeyLock { get; set; }

        /// <summary>
        /// オートキーロック 
        /// (True：Off * False：有効 or 無効)
        /// </summary>
        [DataMember]
        public ControllerAutoKeyLockTypes AutoKeyLock { get; set; }

        /// <summary>
        /// 計測値を反転（True：有効 / False：無効）
        /// </summary>
        [DataMember]
        public bool IsMeasuredValueReverse { get; set; }

        /// <summary>
        /// ユーザーエッジ1 
        /// </summary>
        [DataMember]
        public EdgeNums UserEdge1 { get; set; }

        /// <summary>
        /// ユーザーエッジ2 
        /// </summary>
        [DataMember]
        public EdgeNums UserEdge2 { get; set; }

        /// <summary>
        /// デフォルト値の初期化
        /// </summary>
        private void InitValue()
        {
            // コンフィグ-「感度アジャスト」(デフォルト:無効)
            IsSenseAdjustment = false;

            // メイン-「判定レベル」(デフォルト:25)
            DecisionLevel = 25;

            // メイン-「判定フィルタ」(デフォルト:9)
            DecisionFilter = 9;

            // メイン-「判定モード」
            MeasureMode = MeasureModes.OpeAT;

            // メイン-「判定方向」(デフォルト:上方 ※HG-S1000のみ表示)
            MeasureDirection = MeasureDirections.Top;

            // メイン-「計測周期」
            MeasureCycle = MeasurementCycles.Express;

            // メイン-「応答速度」
            ResponseSpeed = ResponseSpeeds.Times32;

            // コンフィグ-「プリセット」(デフォルト:無効)
            Preset = false;

            // コンフィグ-「プリセット値」(デフォルト:0m)
            PresetValue = 0.0;

            // コンフィグ-「プリセット種別」(デフォルト:通常)
            PresetData = PresetDataTypes.Normal;

            // コンフィグ-「テーティング判定（初期値：ONにしない）」
            TabCancel = false;

            // コンフィグ-「テーティングしきい値」(デフォルト:1.0m)
            TabThresholdValue = 1.0;

            // コンフィグ-「行程サンプリング数」(デフォルト:17)
            TabSamplingValue = 17;

            // コンフィグ-「計測値ホールド種別」(デフォルト:サンプルホールド)
            HoldType = HoldTypes.Sample;

            // コンフィグ-「ホールドトリガー」(デフォルト:ホールド)
            HoldTrigger = HoldTriggerModes.Hold;

            // コンフィグ-「テーティング時の動作」(デフォルト:しない)
            IsOperation = false;

            // コンフィグ-「テーティング時の動作」(デフォルト:Max)
            OperationApp = CalculationModes.Max;

            // コンフィグ-「キャリブレーション（初期値:T.B）」
            CalibrationType = CalibrationTypes.Default;

            // コンフィグ-「キャリブレーション（初期値:T.B）」の場合に使用
            //（初期値を隠し値に設定して表示されないようにしておく）
            CalibrationValue1 = 0.0;

            // コンフィグ-「キャリブレーション（初期値:T.B）」の場合に使用
            //（初期値を隠し値に設定して表示されないようにしておく）
            CalibrationValue2 = 10.0;

            // コンフィグ-「入力値１」(デフォルト:5.0mm)
            HighValue = 5.0;

            // コンフィグ-「入力値2」(デフォルト:1.0mm)
            LowValue = 1.0;

            // コンフィグ-「教示モード」(デフォルト:点教示入力)
            TeachingMode = TeachingModes.Point1;

            // コンフィグ-「検知点(しきい値)」(デフォルト:0.1mm)
            TeachingTolerance = 0.1;

            // コンフィグ-「ヒステリシス」(デフォルト:0.003mm)
            Hysteresis = 0.003;

            // コンフィグ-「外部入力バッチ指令（初期値:無効）」
            BatchInput = false;

            // コンフィグ-「外部入力機能」(デフォルト:プライベート主プリセット)
            ExternalInput = InputFunctions.PRT;

            // コンフィグ-「外部出力機能」(デフォルト:出力統合判定３)
            ExternalOutput = OutputFunctions.Val3;

            // コンフィグ-「外部出力モード」
            OutputMode = default(Solriro.Types.ConetEnums.OutputModes);

            // コンフィグ-「外部出力指令」(デフォルト:Off)
            DelayTimerType = DelayTimerTypes.Off;

            // コンフィグ-「外部出力指令」(デフォルト:100ms)
            DelayTimer = 100;

            // コンフィグ- 「アナログ出力切換（初期値：電圧）」
            AnalogOutputType = AnalogOutputTypes.Voltage;

            // コンフィグ- 「アナログスケーリング」(デフォルト:無効)
            AnalogScaling = false;

            // コンフィグ-「アナログスケーリング・上限」(デフォルト:10)
            AnalogScalingHighValue = 10.0;

            // コンフィグ-「アナログスケーリング・下限」(デフォルト:0)
            AnalogScalingLowValue = 0.0;

            // コンフィグ-「警報遅延時間」(デフォルト:1000ms)
            AlarmDeferredTimes = 1000;

            // コンフィグ-「警報状態選択」(デフォルト:警報時出力)
            AlarmSelectionState = AlarmSelectionStates.Alarm;

            // コンフィグ-「汚れ検出」(デフォルト:Low)
            DirtyCheck = DirtyCheckTypes.Low;

            // コンフィグ-「汚れ検出設定値」(デフォルト:55)
            DirtyCheckValue = 55;

            // コンフィグ-「接続個数チェック動作」(デフォルト:無効)
            IsConnectionCountCheck = false;

            // コンフィグ-「逆挿逆測定エラー動作」(デフォルト:有効)
            IsReverseInsertionCheck = true;

            // コンフィグ-「EX信号」(デフォルト:設定保存バンク)
            BankSetting = BankModes.SaveThreshold;

            // コンフィグ-「EX信号ブライベートバンクメモリー」(デフォルト:無効)
            IsExInPresetMemory = false;

            // コンフィグ-「EX信号リファレンスウェーブ」(デフォルト:無効)
            IsExInReferenceWaveMemory = false;

            // コンフィグ-「光干渉流れ防止機能」(デフォルト:有効)
            IsInterferenceProtect = true;

            // コンフィグ-「デジット表示切換」
            DigitType = DigitTypes.Digit3;

            // コンフィグ-「エコモード」(デフォルト:無効)
            IsEcoMode = false;

            // コンフィグ-「オートキーロック」(デフォルト:OFF)
            IsAutoKeyLock = false;

            // コンフィグ-「計測値反転」(デフォルト:無効)
            IsMeasuredValueReverse = false;

            // コンフィグ-「ユーザーエッジ１」
            UserEdge1 = EdgeNums.Val01;

            // コンフィグ-「ユーザーエッジ２」
            UserEdge2 = EdgeNums.Val02;
        }

        /// <summary>
        /// テーティング時の動作
        /// </summary>
        private CalculationModes _operationApp;

        /// <summary>
        /// デシリアライズ時のコンストラクタ呼び出し対応
        /// </summary>
        /// <param name="sc"></param>
        [OnDeserializing]
        void OnDeserializingObject(StreamingContext sc)
        {
            // Neither DataContractSerializer nor the formatter for [Serializable] types runs the
            // constructor. This resets every property to its default before the stream is read, so
            // a member missing from an older file keeps its default instead of 0 or false. Stored
            // values then overwrite the defaults.
            InitValue();
        }
    }
}
