/*
 * Drives a dialog that teaches HLG High and Low thresholds from one, two or three captured
 * measurements. A System.Timers.Timer polls the controller every 200 ms and writes live readings
 * into three shared MeasuredValue slots until the user fixes each point. Once every point of the
 * selected mode is fixed, polling stops and High and Low are computed from the fixed texts.
 * Teaching mode and tolerance are written straight into the controller's DisplaySettings, so
 * ExitDialog restores the values captured at construction unless the recruit command set
 * IsTeaching. EnterDialog and ExitDialog must be called as a pair because they register and
 * unregister the slow error poll, which closes the dialog when the device is not connected or
 * reports errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Timers;
using AldaTia.Logs;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Drivers.HLG.Command;
using BelriNor.Model;
using BelriNor.Model.Managers;
using Application = System.Windows.Application;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// View model behind the teaching dialog; the host supplies the dialog callbacks
    /// (CloseDialogWindow, ShowMessageDialog and the others) before any command runs, since the
    /// commands invoke them without null checks.
    /// </summary>
    public class HLGTeachingDialogVm : ViewModelBase, IDialogVm
    {
        #region フィールド

        #region 定数

        /// <summary>
        /// Value that High and Low are reset to by the constructor, a mode change and the reset
        /// command.
        /// </summary>
        private const double InitialValue = 0.0;

        /// <summary>
        /// 計測値の更新時間
        /// </summary>
        private const int RecievedWaveGraphUpdateTimerIntarval = 200;

        #endregion

        /// <summary>計測値</summary>
        private readonly ObservableCollection<string> measuredValue = new ObservableCollection<string>();

        /// <summary>ダイアログ表示開始時に取得した教示モード(キャンセル時に戻す用)</summary>
        private readonly HLGTeachingModes showPointTeachingType;

        /// <summary>ダイアログ表示開始時に取得した教示モードの誤差範囲(キャンセル時に戻す用)</summary>
        private readonly double showPointAllowance;

        /// <summary>しきい値High</summary>
        private double highValue;

        /// <summary>しきい値Low</summary>
        private double lowValue;

        /// <summary>
        /// 計測値の更新中
        /// </summary>
        private bool measuredValueUpdatingFlg = true;

        /// <summary>リセットが実行されたかを取得・設定します。</summary>
        private bool isReset;

        /// <summary>
        /// 計測値の更新をスキップするかを取得・設定します。
        /// </summary>
        private bool isMeasureSkip;

        /// <summary>
        /// 計測値の更新間隔タイマー
        /// </summary>
        private Timer measuredValueUpdateTimer;

        /// <summary>
        /// Set by StartPolingTimer and cleared by StopPolingTimer, so StopPolingTimer can return
        /// early when polling is already stopped, for example after all points were fixed and
        /// ExitDialog stops it again.
        /// </summary>
        private bool isStartMeasuredValueUpdateTimer = false;
        /// <summary>
        /// These two flags are kept as opposites by the IsThresholdAreaEnabled setter.
        /// </summary>
        private bool isThresholdAreaEnabled;
        private bool isNotThresholdAreaEnabled;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HLGTeachingDialogVm()
        {
            #region フィールドの初期化

            // The selected device must be an HLGController; any other device type makes this cast
            // throw InvalidCastException and the dialog cannot be built.
            this.HlgController = (HLGController)AppManager.Instance.SelectedDevice;
            // The timer is created and subscribed here but does not run until EnterDialog calls
            // StartPolingTimer.
            this.InitPolingTimer();
            // The backing fields already hold 0.0, so these setters hit their equality guard and
            // raise no notifications.
            this.HighValue = HLGTeachingDialogVm.InitialValue;
            this.LowValue = HLGTeachingDialogVm.InitialValue;
            // Six fix flags indexed by point: 0 is the one-point master, 1 and 2 the two-point
            // first and second, 3, 4 and 5 the three-point Lo, Go and Hi.
            this.IsFixedMeasuredValueChecked = new ObservableCollection<bool> { false, false, false, false, false, false };
            // Same six-slot layout as the fix flags; JudgeMeasureValue turns each slot on or off
            // from the latest reading.
            this.IsEnableMeasuredValueEnabled = new ObservableCollection<bool> { false, false, false, false, false, false };
            // Three text slots shared by all modes: Point1 uses slot 0, Point2 slots 0 and 1,
            // Point3 slots 0, 1 and 2 for Lo, Go and Hi.
            this.measuredValue.Add(this.HlgController.MeasureOffString);
            this.measuredValue.Add(this.HlgController.MeasureOffString);
            this.measuredValue.Add(this.HlgController.MeasureOffString);
            this.IsTeaching = false;
            // Snapshots taken before any edit, because Allowance and SelectedMode write live into
            // DisplaySettings and ExitDialog puts these back on every close except a recruit.
            this.showPointAllowance = this.HlgController.DisplaySettings.TeachingTolerance;
            this.showPointTeachingType = this.HlgController.DisplaySettings.TeachingMode;

            #endregion

            #region コマンドの初期化

            // Only the recruit command has a can-execute check; it stays disabled until every
            // point of the current mode is fixed.
            this.RecruitCommand = new DelegateCommand(this.ExecuteRecruitCommand, this.CanExecuteRecruitCommand);
            this.CancelCommand = new DelegateCommand(this.ExecuteCancelCommand);
            this.FixedMeasuredValueCommand = new DelegateCommand(this.ExecuteFixedMeasuredValueCommand);
            this.ChahgedTeachingModeCommand = new DelegateCommand(this.ExecuteChahgedTeachingModeCommand);
            this.ResetCommand = new DelegateCommand(this.ExecuteResetCommand);

            #endregion
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// センサコントローラのインスタンス
        /// </summary>
        public HLGController HlgController { get; protected set; }

        /// <summary>
        /// 取込コマンド
        /// </summary>
        public DelegateCommand RecruitCommand { get; set; }

        /// <summary>
        /// キャンセルコマンド
        /// </summary>
        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// 固定ボタン押下コマンド
        /// </summary>
        public DelegateCommand FixedMeasuredValueCommand { get; set; }

        /// <summary>
        /// 教示モード変更コマンド
        /// </summary>
        public DelegateCommand ChahgedTeachingModeCommand { get; set; }

        /// <summary>
        /// リセットコマンド
        /// </summary>
        public DelegateCommand ResetCommand { get; set; }

        /// <summary>
        /// 教示モードの一覧
        /// </summary>
        public List<HLGTeachingModes> TeachingModes
            => Enum.GetValues(typeof(HLGTeachingModes)).Cast<HLGTeachingModes>().ToList();

        /// <summary>
        /// 選択モード
        /// </summary>
        public HLGTeachingModes SelectedMode
        {
            // Reads and writes the controller's DisplaySettings directly, so a mode change takes
            // effect on the device settings at once, not only when the dialog is confirmed.
            get => this.HlgController.DisplaySettings.TeachingMode;
            set
            {
                if (this.HlgController.DisplaySettings.TeachingMode == value)
                    return;

                this.HlgController.DisplaySettings.TeachingMode = value;
                this.OnPropertyChanged(() => this.SelectedMode);
            }
        }

        /// <summary>
        /// しきい値の最小値
        /// </summary>
        public double ThresholdMin { get; set; }

        /// <summary>
        /// しきい値の最大値
        /// </summary>
        public double ThresholdMax { get; set; }

        /// <summary>
        /// しきい値の小数点以下表示桁数
        /// </summary>
        public int ThresholdDecimalPlaces { get; set; }

        /// <summary>
        /// 誤差範囲
        /// </summary>
        public double Allowance
        {
            // Like SelectedMode, the tolerance lives in DisplaySettings, so edits are live and
            // ExitDialog restores the snapshot unless teaching was recruited.
            get => this.HlgController.DisplaySettings.TeachingTolerance;
            set
            {
                if (this.HlgController.DisplaySettings.TeachingTolerance == value)
                    return;

                this.HlgController.DisplaySettings.TeachingTolerance = value;
                this.OnPropertyChanged(() => this.Allowance);
            }
        }

        /// <summary>
        /// 誤差範囲 最小値
        /// </summary>
        public double AllowanceMinimum => this.HlgController.TeachingToleranceMinimum;

        /// <summary>
        /// 誤差範囲 最大値
        /// </summary>
        public double AllowanceMaximum => this.HlgController.TeachingToleranceMaximum;

        /// <summary>
        /// 誤差範囲 桁
        /// </summary>
        public double AllowanceDecimalPlaces => this.HlgController.TeachingToleranceDecimalPlaces;

        /// <summary>
        /// 計測値
        /// </summary>
        public ObservableCollection<string> MeasuredValue => this.measuredValue;

        /// <summary>
        /// しきい値HighとLowの組み合わせがエラーになっているか
        /// </summary>
        public bool IsHighLowValueError
        {
            get
            {
                // After the reset command the error stays hidden until CanExecuteRecruitCommand
                // clears this flag.
                if (this.isReset)
                    return false;

                // No error is reported until every point of the selected mode is fixed, because
                // High and Low are not computed before then.
                switch (this.SelectedMode)
                {
                    case HLGTeachingModes.Point1:
                        {
                            if (this.IsFixedMeasuredValueChecked[0] == false)
                                return false;
                        }
                        break;
                    case HLGTeachingModes.Point2:
                        {
                            if (this.IsFixedMeasuredValueChecked[1] == false)
                                return false;
                            if (this.IsFixedMeasuredValueChecked[2] == false)
                                return false;
                        }
                        break;
                    case HLGTeachingModes.Point3:
                        {
                            if (this.IsFixedMeasuredValueChecked[3] == false || this.IsFixedMeasuredValueChecked[4] == false || this.IsFixedMeasuredValueChecked[5] == false)
                                return false;
                        }
                        break;
                    default:
                        return false;
                }

                // With all points fixed, the High and Low pair is checked by the controller
                // together with the configured hysteresis.
                return this.HlgController.IsThresholdError(this.HighValue, this.LowValue, this.HlgController.DisplaySettings.Hysteresis);
            }
        }

        /// <summary>しきい値HighとLowの組み合わせエラーのポップアップメッセージ</summary>
        public string HighLowValueErrorPopupText => Properties.Resources.HLG2ErrorPopupThreshold;

        /// <summary>
        /// しきい値 High
        /// </summary>
        public double HighValue
        {
            get => this.highValue;
            set
            {
                // Equality guard avoids redundant notifications; IsHighLowValueError is notified
                // as well because its result depends on this value.
                if (this.highValue == value)
                    return;

                this.highValue = value;
                this.OnPropertyChanged(() => this.HighValue);
                this.OnPropertyChanged(() => this.IsHighLowValueError);
            }
        } 

        /// <summary>
        /// しきい値 High 最小値
        /// </summary>
        public double HighValueMinimum => this.ThresholdMin;

        /// <summary>
        /// しきい値 High 最大値
        /// </summary>
        public double HighValueMaximum => this.ThresholdMax;

        /// <summary>
        /// しきい値 Low
        /// </summary>
        public double LowValue
        {
            get => this.lowValue;
            set
            {
                // Same pattern as HighValue: skip unchanged values and re-notify the derived error
                // flag.
                if (this.lowValue == value)
                    return;

                this.lowValue = value;
                this.OnPropertyChanged(() => this.LowValue);
                this.OnPropertyChanged(() => this.IsHighLowValueError);
            }
        }

        /// <summary>
        /// しきい値 Low 最小値
        /// </summary>
        public double LowValueMinimum => this.ThresholdMin;

        /// <summary>
        /// しきい値 Low 最大値
        /// </summary>
        public double LowValueMaximum => this.ThresholdMax;

        /// <summary>
        /// 計測値の固定ボタンの有効・無効状態
        /// </summary>
        public ObservableCollection<bool> IsFixedMeasuredValueChecked { get; }

        /// <summary>
        /// しきい値強制表示
        /// </summary>
        public bool IsThresholdAreaEnabled
        {
            get => this.isThresholdAreaEnabled;
            set
            {
                // Writes both backing fields and notifies both properties, so bindings to either
                // flag stay consistent.
                this.isThresholdAreaEnabled = value;
                this.isNotThresholdAreaEnabled = !value;
                this.OnPropertyChanged(() => this.IsThresholdAreaEnabled);
                this.OnPropertyChanged(() => this.IsNotThresholdAreaEnabled);
            }
        }

        /// <summary>
        /// しきい値強制表示
        /// </summary>
        public bool IsNotThresholdAreaEnabled
        {
            get => this.isNotThresholdAreaEnabled;
            set
            {
                this.isNotThresholdAreaEnabled = !value;
                this.OnPropertyChanged(() => this.IsNotThresholdAreaEnabled);
            }
        }

        /// <summary>
        /// 計測値のText表示の有効・無効
        /// </summary>
        public ObservableCollection<bool> IsEnableMeasuredValueEnabled { get; }

        /// <summary>
        /// 教示中であるか否かを取得・設定するプロパティ
        /// </summary>
        public bool IsTeaching { get; set; }

        /// <summary>
        /// ダイアログを閉じるAction
        /// </summary>
        public Action CloseDialogWindow { get; set; }

        /// <summary>
        /// メッセージダイアログを表示する
        /// </summary>
        public Func<string, SolveRex.MessageDialog.MessageTypes, System.Windows.MessageBoxResult> ShowMessageDialog { get; set; }

        /// <summary>
        /// 注意喚起ダイアログを表示する
        /// </summary>
        public Func<string, SolveRex.MessageDialog.MessageTypes, System.Windows.MessageBoxResult> ShowWarningDialog
        {
            get;
            set;
        }

        /// <summary>
        /// スプラッシュを出す。
        /// </summary>
        public Action<string, Action> ShowSplash { get; set; }

        /// <summary>
        /// モーダルダイアログを表示する
        /// </summary>
        public Action<IDialogVm> ShowDialogWindow { get; set; }

        /// <summary>
        /// スプラッシュを消す。
        /// </summary>
        public Action CloseSplash { get; set; }

        /// <summary>
        /// スプラッシュが出ていたら消えるのを待機する
        /// </summary>
        public Func<Task> WaitSplash { get; set; }

        #endregion

        #region メソッド

        /// <summary>
        /// ダイアログ開始
        /// </summary>
        public void EnterDialog()
        {
            // This counter is incremented here and decremented in ExitDialog, so the calls must
            // stay paired.
            PollingManager.Instance.ReadDeviceErrorAndAlarm++;
            PollingManager.Instance.EventSlow += this.ErrorPollingHander;
            // First start of measured-value polling for this dialog instance.
            this.StartPolingTimer();
        }

        /// <summary>
        /// ダイアログ終了
        /// </summary>
        public void ExitDialog()
        {
            PollingManager.Instance.ReadDeviceErrorAndAlarm--;
            PollingManager.Instance.EventSlow -= this.ErrorPollingHander;
            // Polling and the error subscription are torn down before the restore, so no tick or
            // error handler runs against restored settings.
            this.StopPolingTimer();

            // IsTeaching is set only by ExecuteRecruitCommand; every other way of closing falls
            // through to the restore below.
            if (this.IsTeaching)
                return;

            // 取込コマンド以外のすべてのキャンセル系処理
            this.HlgController.DisplaySettings.TeachingTolerance = this.showPointAllowance;
            // Returns mode and tolerance to the values snapshotted in the constructor.
            this.HlgController.DisplaySettings.TeachingMode = this.showPointTeachingType;
        }

        /// <summary>
        /// 選択デバイスが変わった
        /// </summary>
        public void SelectedDeviceChanged()
        {
            // Only logs; the dialog does not react to a device change.
            ConetLog.Print(LogLevels.Info, LogTypes.DialogCommand, "本ダイアログ表示中に選択デバイスは変更されない。");
        }

        /// <summary>
        /// 取込コマンドを実行する
        /// </summary>
        private void ExecuteRecruitCommand()
        {
            // Checked again at execution because the thresholds can be edited after the command
            // became enabled.
            if (this.IsHighLowValueError)
            {
                this.ShowMessageDialog(Properties.Resources.MsgHLGTeachingRecruitHighLowValueError, MessageTypes.Warning);
                return;
            }

            // Set before closing so that ExitDialog, whenever it runs, keeps the edited mode and
            // tolerance instead of restoring them.
            this.IsTeaching = true;
            this.CloseDialogWindow();
        }

        /// <summary>
        /// 取込コマンドが実行できるか
        /// </summary>
        /// <returns>実行可能/不可能</returns>
        private bool CanExecuteRecruitCommand()
        {
            // Same completeness rule as IsHighLowValueError: Point1 needs slot 0, Point2 slots 1
            // and 2, Point3 slots 3 to 5; any other mode is never recruitable.
            switch (this.SelectedMode)
            {
                case HLGTeachingModes.Point1:
                    {
                        if (this.IsFixedMeasuredValueChecked[0] == false)
                            return false;
                    }
                    break;
                case HLGTeachingModes.Point2:
                    {
                        if (this.IsFixedMeasuredValueChecked[1] == false)
                            return false;
                        if (this.IsFixedMeasuredValueChecked[2] == false)
                            return false;
                    }
                    break;
                case HLGTeachingModes.Point3:
                    {
                        if (this.IsFixedMeasuredValueChecked[3] == false || this.IsFixedMeasuredValueChecked[4] == false || this.IsFixedMeasuredValueChecked[5] == false)
                            return false;
                    }
                    break;
                default:
                    return false;
            }

            // Reaching here means all points are fixed, so the post-reset suppression of the error
            // check is lifted.
            this.isReset = false;

            // Re-notified because clearing isReset can turn the reported error on.
            this.OnPropertyChanged(() => this.IsHighLowValueError);
            return true;
        }

        /// <summary>
        /// キャンセルコマンドを実行する
        /// </summary>
        private void ExecuteCancelCommand()
        {
            this.CloseDialogWindow();
        }

        /// <summary>
        /// 固定ボタンコマンドを実行する
        /// </summary>
        /// <param name="fixedWorkPoint">固定ボタンのフラグ</param>
        private void ExecuteFixedMeasuredValueCommand(object fixedWorkPoint)
        {
            // The command parameter must be a boxed FixWorkEvents; another type makes the unboxing
            // throw.
            var fixWorkEvent = (FixWorkEvents)fixedWorkPoint;
            switch (fixWorkEvent)
            {
                case FixWorkEvents.OnePointMasterFixed:
                    this.IsFixedMeasuredValueChecked[0] = true;
                    break;
                case FixWorkEvents.OnePointMasterUnfixed:
                    this.IsFixedMeasuredValueChecked[0] = false;
                    break;
                case FixWorkEvents.TwoPoint1stFixed:
                    this.IsFixedMeasuredValueChecked[1] = true;
                    break;
                case FixWorkEvents.TwoPoint1stUnfixed:
                    this.IsFixedMeasuredValueChecked[1] = false;
                    break;
                case FixWorkEvents.TwoPoint2ndFixed:
                    this.IsFixedMeasuredValueChecked[2] = true;
                    break;
                case FixWorkEvents.TwoPoint2ndUnfixed:
                    this.IsFixedMeasuredValueChecked[2] = false;
                    break;
                // Hi maps to slot 5 and Lo to slot 3, matching the timer, which writes Lo into
                // MeasuredValue[0] and Hi into MeasuredValue[2].
                case FixWorkEvents.ThreePointHiFixed:
                    this.IsFixedMeasuredValueChecked[5] = true;
                    break;
                case FixWorkEvents.ThreePointHiUnfixed:
                    this.IsFixedMeasuredValueChecked[5] = false;
                    break;
                case FixWorkEvents.ThreePointGoFixed:
                    this.IsFixedMeasuredValueChecked[4] = true;
                    break;
                case FixWorkEvents.ThreePointGoUnfixed:
                    this.IsFixedMeasuredValueChecked[4] = false;
                    break;
                case FixWorkEvents.ThreePointLoFixed:
                    this.IsFixedMeasuredValueChecked[3] = true;
                    break;
                case FixWorkEvents.ThreePointLoUnfixed:
                    this.IsFixedMeasuredValueChecked[3] = false;
                    break;
                default:
                    ConetLog.Assert(false, LogTypes.DialogCommand, "設計上ここには来ない。");
                    break;
            }

            // Second pass decides polling: it stops once every point of the mode is fixed and
            // restarts as soon as any point is unfixed again.
            switch (this.SelectedMode)
            {
                case HLGTeachingModes.Point1:
                    {
                        if (this.IsFixedMeasuredValueChecked[0] == false)
                        {
                            this.isMeasureSkip = false;
                            this.StartPolingTimer();
                        }
                        else
                        {
                            // isMeasureSkip is set as well as stopping the timer, so a tick
                            // already queued returns without overwriting fixed texts.
                            this.isMeasureSkip = true;
                            this.StopPolingTimer();
                        }
                    }
                    break;
                case HLGTeachingModes.Point2:
                    {
                        if (this.IsFixedMeasuredValueChecked[1] == false || this.IsFixedMeasuredValueChecked[2] == false)
                        {
                            this.isMeasureSkip = false;
                            this.StartPolingTimer();
                        }
                        else
                        {
                            this.isMeasureSkip = true;
                            this.StopPolingTimer();
                        }
                    }
                    break;
                case HLGTeachingModes.Point3:
                    {
                        if (this.IsFixedMeasuredValueChecked[3] == false || this.IsFixedMeasuredValueChecked[4] == false || this.IsFixedMeasuredValueChecked[5] == false)    
                        {
                            this.isMeasureSkip = false;
                            this.StartPolingTimer();
                        }
                        else
                        {
                            this.isMeasureSkip = true;
                            this.StopPolingTimer();
                        }
                    }
                    break;
                default:
                    // Unknown modes keep polling.
                    this.isMeasureSkip = false;
                    this.StartPolingTimer();
                    break;
            }

            // Stay zero when the mode's points are not all fixed, so High and Low are written back
            // as 0.
            decimal max = 0;
            decimal min = 0;

            switch (this.SelectedMode)
            {
                case HLGTeachingModes.Point1:
                    {
                        // Cleared first and only set again when the master point is fixed.
                        this.IsThresholdAreaEnabled = false;

                        if (this.IsFixedMeasuredValueChecked[0])
                        {
                            // A text that does not parse leaves the value at 0.
                            decimal.TryParse(this.MeasuredValue[0], out var measuredValue);
                            var highValueMaximum = Convert.ToDecimal(this.HighValueMaximum);
                            var lowValueMinimum = Convert.ToDecimal(this.LowValueMinimum);
                            var allowance = Convert.ToDecimal(this.Allowance);
                            // Threshold band is the fixed reading plus and minus the tolerance;
                            // e.g. reading 5.0 with tolerance 0.5 gives High 5.5 and Low 4.5.
                            max = measuredValue + allowance;
                            min = measuredValue - allowance;
                            
                            // If max is above HighValueMaximum it is capped; only when it is not
                            // is min compared with LowValueMinimum and raised to it.
                            if (max > highValueMaximum)
                                max = highValueMaximum;
                            else if (min < lowValueMinimum)
                                min = lowValueMinimum;
                            this.IsThresholdAreaEnabled = true;
                        }
                        break;
                    }
                case HLGTeachingModes.Point2:
                    {
                        if (this.IsFixedMeasuredValueChecked[1] && this.IsFixedMeasuredValueChecked[2])
                        {
                            decimal.TryParse(this.MeasuredValue[0], out var at);
                            decimal.TryParse(this.MeasuredValue[1], out var bt);
                            // Order of the two points does not matter: readings 1.8 and 3.2 in
                            // either order give High 3.2 and Low 1.8.
                            max = Math.Max(at, bt);
                            min = Math.Min(at, bt);
                            this.IsThresholdAreaEnabled = true;
                        }
                        else
                        {
                            this.IsThresholdAreaEnabled = false;
                        }
                        break;
                    }
                case HLGTeachingModes.Point3:
                    {
                        if (this.IsFixedMeasuredValueChecked[3] && this.IsFixedMeasuredValueChecked[4] && this.IsFixedMeasuredValueChecked[5])
                        {
                            decimal.TryParse(this.MeasuredValue[0], out var at);
                            decimal.TryParse(this.MeasuredValue[1], out var bt);
                            decimal.TryParse(this.MeasuredValue[2], out var ct);
                            // Thresholds sit midway between neighbouring points; e.g. Lo 10, Go
                            // 20, Hi 30 give High (30+20)/2 = 25 and Low (20+10)/2 = 15.
                            max = (ct + bt) / 2;
                            min = (bt + at) / 2;
                            this.IsThresholdAreaEnabled = true;
                        }
                        else
                        {
                            this.IsThresholdAreaEnabled = false;
                        }
                        break;
                    }
                default:
                    ConetLog.Assert(false, LogTypes.DialogCommand, "設計上ここには来ない。");
                    break;
            }

            // Both values are cut to the threshold display precision through the controller before
            // being stored.
            max = this.HlgController.Truncate(max, this.ThresholdDecimalPlaces);
            min = this.HlgController.Truncate(min, this.ThresholdDecimalPlaces);
            // Backing fields are written directly, skipping the setters' guards, and the
            // notifications are raised once below.
            this.highValue = Convert.ToDouble(max);
            this.lowValue = Convert.ToDouble(min);

            // Re-evaluating the recruit command runs CanExecuteRecruitCommand, which clears
            // isReset when all points are fixed, before the error flag is re-notified.
            this.RecruitCommand.RaiseCanExecuteChanged();
            this.OnPropertyChanged(() => this.LowValue);
            this.OnPropertyChanged(() => this.HighValue);
            this.OnPropertyChanged(() => this.IsHighLowValueError);
        }

        /// <summary>
        /// 教示モードを変えたときのイベント
        /// </summary>
        private void ExecuteChahgedTeachingModeCommand()
        {
            // Starting a new mode discards computed thresholds; the setters notify the view.
            this.HighValue = HLGTeachingDialogVm.InitialValue;
            this.LowValue = HLGTeachingDialogVm.InitialValue;
            // Polling was stopped if the previous mode had all points fixed, so it is restarted
            // for the new mode.
            if (this.isMeasureSkip)
            {
                this.isMeasureSkip = false;
                this.StartPolingTimer();
            }

            // All three shared slots go back to the off text so readings from the previous mode
            // are not shown.
            this.MeasuredValue[0] = this.HlgController.MeasureOffString;
            this.MeasuredValue[1] = this.HlgController.MeasureOffString;
            this.MeasuredValue[2] = this.HlgController.MeasureOffString;
            // All six flags are cleared, not just those of the previous mode, so the new mode
            // starts with nothing fixed.
            this.IsFixedMeasuredValueChecked[0] = false;
            this.IsFixedMeasuredValueChecked[1] = false;
            this.IsFixedMeasuredValueChecked[2] = false;
            this.IsFixedMeasuredValueChecked[3] = false;
            this.IsFixedMeasuredValueChecked[4] = false;
            this.IsFixedMeasuredValueChecked[5] = false;
            this.IsThresholdAreaEnabled = false;
            // Disables recruit, since no point is fixed any more.
            this.RecruitCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// リセットコマンドを実行する
        /// </summary>
        private void ExecuteResetCommand()
        {
            // Set before the setters below so their IsHighLowValueError notifications report no
            // error.
            this.isReset = true;
            this.HighValue = HLGTeachingDialogVm.InitialValue;
            this.LowValue = HLGTeachingDialogVm.InitialValue;
            // Restores the tolerance snapshot only; the selected mode is left as it is.
            this.Allowance = this.showPointAllowance;
            if (this.isMeasureSkip)
            {
                this.isMeasureSkip = false;
                this.StartPolingTimer();
            }
            // Measured texts are not cleared here; restarted polling refreshes every slot whose
            // flag is now false.
            for (var index = 0; index < this.IsFixedMeasuredValueChecked.Count; index++)
                this.IsFixedMeasuredValueChecked[index] = false;
            this.IsThresholdAreaEnabled = false;
            this.RecruitCommand.RaiseCanExecuteChanged();
            this.OnPropertyChanged(() => this.IsHighLowValueError);
        }

        #region 計測値更新に関するメソッド

        /// <summary>
        /// 計測値の更新タイマーのイベント
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void MeasuredValueUpdateTimer_Elapsed(object sender, EventArgs e)
        {
            // Set when all points of the mode are fixed, so a tick that fires around the stop does
            // nothing.
            if (this.isMeasureSkip)
                return;

            // Elapsed runs on a thread-pool thread, so a slow controller read can overlap the next
            // tick; this flag drops overlapping ticks, and StopPolingTimer clears it to block
            // ticks during a stop.
            if (measuredValueUpdatingFlg == false)
                return;

            try
            {
                measuredValueUpdatingFlg = false;
                // デバイスの値を更新して計測値のプロパティを変更する。

                switch (this.SelectedMode)
                {
                    case HLGTeachingModes.Point1:
                        {
                            if (this.IsFixedMeasuredValueChecked[0] == false)
                            {
                                // Each unfixed slot takes its own controller read; slots that are
                                // fixed keep their captured text.
                                this.MeasuredValue[0] = this.HlgController.MeasuredValueToString();
                                this.JudgeMeasureValue(this.MeasuredValue[0], 0);
                            }
                            break;
                        }
                    case HLGTeachingModes.Point2:
                        {
                            if (this.IsFixedMeasuredValueChecked[1] == false)
                            {
                                this.MeasuredValue[0] = this.HlgController.MeasuredValueToString();
                                // Point1 and Point2 both write MeasuredValue[0], but the enable
                                // flag index follows the fix-flag layout, so the second argument
                                // differs from the text slot.
                                this.JudgeMeasureValue(this.MeasuredValue[0], 1);
                            }

                            if (this.IsFixedMeasuredValueChecked[2] == false)
                            {
                                this.MeasuredValue[1] = this.HlgController.MeasuredValueToString();
                                this.JudgeMeasureValue(this.MeasuredValue[1], 2);
                            }
                            break;
                        }
                    case HLGTeachingModes.Point3:
                        {
                            if (this.IsFixedMeasuredValueChecked[3] == false)
                            {
                                this.MeasuredValue[0] = this.HlgController.MeasuredValueToString();
                                // Lo, Go and Hi go to text slots 0, 1 and 2 and to flag slots 3, 4
                                // and 5.
                                this.JudgeMeasureValue(this.MeasuredValue[0], 3);
                            }

                            if (this.IsFixedMeasuredValueChecked[4] == false)
                            {
                                this.MeasuredValue[1] = this.HlgController.MeasuredValueToString();
                                this.JudgeMeasureValue(this.MeasuredValue[1], 4);
                            }

                            if (this.IsFixedMeasuredValueChecked[5] == false)
                            {
                                this.MeasuredValue[2] = this.HlgController.MeasuredValueToString();
                                this.JudgeMeasureValue(this.MeasuredValue[2], 5);
                            }

                            break;
                        }
                    default:
                        ConetLog.Assert(false, LogTypes.DialogCommand, "設計上ここには来ない。");
                        break;
                }
            }
            finally
            {
                // Runs even when a controller read throws, so later ticks are not blocked for
                // good.
                measuredValueUpdatingFlg = true;
            }
        }

        /// <summary>
        /// 計測値のボタン・テキストボックスの制御
        /// </summary>
        /// <param name="measureValue">計測値のプロパティ</param>
        /// <param name="index">リスト番号</param>
        private void JudgeMeasureValue(string measureValue, int index)
        {
            // Invoke marshals onto the UI thread and waits, since the bound collection is changed
            // from the timer thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // A slot showing the off text is disabled; any other text enables it.
                if (measureValue == this.HlgController.MeasureOffString)
                    this.IsEnableMeasuredValueEnabled[index] = false;
                else
                    this.IsEnableMeasuredValueEnabled[index] = true;
            });
        }
        #region タイマーに関するメソッド

        /// <summary>
        /// 計測値更新用のタイマーを初期化する
        /// </summary>
        private void InitPolingTimer()
        {
            // 200 ms interval; a System.Timers.Timer repeats by default, so ticks continue until
            // Stop.
            this.measuredValueUpdateTimer = new Timer(HLGTeachingDialogVm.RecievedWaveGraphUpdateTimerIntarval);
            // Removing before adding keeps exactly one subscription to the handler.
            this.measuredValueUpdateTimer.Elapsed -= this.MeasuredValueUpdateTimer_Elapsed;
            this.measuredValueUpdateTimer.Elapsed += this.MeasuredValueUpdateTimer_Elapsed;
        }

        /// <summary>
        /// 計測値のポーリングを開始する
        /// </summary>
        private void StartPolingTimer()
        {
            // Reopens the re-entrancy guard before starting, since StopPolingTimer left it closed.
            measuredValueUpdatingFlg = true;
            this.measuredValueUpdateTimer.Start();
            this.isStartMeasuredValueUpdateTimer = true;
        }

        /// <summary>
        /// 計測値のポーリングを終了する
        /// </summary>
        private void StopPolingTimer()
        {
            // Nothing to do if polling is not running.
            if (!this.isStartMeasuredValueUpdateTimer)
                return;

            measuredValueUpdatingFlg = false;
            this.isStartMeasuredValueUpdateTimer = false;
            this.measuredValueUpdateTimer.Stop();
        }
        #endregion
        #endregion

        /// <summary>
        /// エラーポーリング実行時のイベントハンドラ
        /// </summary>
        /// <param name="o">オブジェクト</param>
        /// <param name="pollingEventArgs">ポーリング引数</param>
        private void ErrorPollingHander(object o, PollingEventArgs pollingEventArgs)
        {
            // Ignores slow-poll events while polling is not running.
            if (!pollingEventArgs.Running)
                return;
            
            // Normal state is connected with no errors; only a disconnect or a non-zero error
            // count goes further.
            if (this.HlgController.ConnectionState == Solriro.Types.ConetEnums.ConnectionStatus.Connected && this.HlgController.ErrorCount == 0)
                return;

            #region いずれかのエラー処理
            // Marshalled to the UI thread because the warning and the close touch the window; the
            // close then ends the dialog.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.ShowMessageDialog(Properties.Resources.MsgHLGTeachingDialogError, MessageTypes.Warning);
                this.CloseDialogWindow();
            });
            #endregion
        }
        #endregion
    }
}
