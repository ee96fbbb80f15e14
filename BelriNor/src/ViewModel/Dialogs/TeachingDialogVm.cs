/*
 * Runs the teaching dialog, where the user fixes live measured values from the selected controller
 * and the dialog derives upper and lower thresholds from them. A System.Timers.Timer started by
 * EnterDialog polls the device every 200 ms and fills the three shared display slots until each
 * slot is fixed. The six check flags map to modes: index 0 to Point1, indexes 1–2 to Point2 and
 * indexes 3–5 to Point3. Fixing values computes HighValue and LowValue, which the user can then
 * adjust by dragging grid splitters. Mode and tolerance are written straight into the controller's
 * display settings, so ExitDialog puts the snapshots taken in the constructor back unless the
 * confirm command set IsTeaching.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AldaTia.Logs;
using static SolveRex.MessageDialog;
using SolveRex.Utilities.Helpers;
using SolveRex.ViewModel;
using BelriNor.Drivers.HGT.Command;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using TeachingModeType = BelriNor.Drivers.HGT.Command.TeachingModes;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// 教示値設定ダイアログ VMクラス.
    /// </summary>
    public class TeachingDialogVm : ViewModelBase, IDialogVm
    {
        #region 定数定義

        /// <summary>
        /// しきい値のイニシャル値.
        /// </summary>
        private const double InitialValue = 0.0;

        /// <summary>
        /// 測定値更新用タイマーのインターバル
        /// </summary>
        private const int RecievedWaveGraphUpdateTimerIntarval = 200;

        #endregion

        #region 内部変数

        /// <summary>
        /// ダイアログ表示前の教示モード設定値 キャンセル時に元へ戻すため.
        /// </summary>
        private readonly TeachingModes showPointTeachingType;

        /// <summary>
        /// ダイアログ表示前の許容幅設定値 キャンセル時に元へ戻すため.
        /// </summary>
        private readonly double showPointAllowance;

        /// <summary>
        /// 上限しきい値.
        /// </summary>
        private double highValue;

        /// <summary>
        /// 下限しきい値.
        /// </summary>
        private double lowValue;

        /// <summary>
        /// ダイアログ内のリセット利用判定.
        /// </summary>
        private bool isReset;

        /// <summary>
        /// 測定値更新用タイマー
        /// </summary>
        private Timer measuredValueUpdateTimer;

        /// <summary>
        /// 測定値更新用タイマーを開始したかをチェックする.
        /// </summary>
        private bool isStartMeasuredValueUpdateTimer;

        /// <summary>
        /// しきい値設定エリアを有効にするか否か
        /// </summary>
        private bool isThresholdAreaEnabled;

        /// <summary>
        /// しきい値設定エリアのドラッグ時に一時的に利用する幅を操作する対象の値.
        /// </summary>
        private Border borderArea;

        /// <summary>
        /// dividerをドラッグしたときに、そのparentのGridを保持.
        /// </summary>
        private Grid gridThresholdArea;

        #endregion

        #region 内部プロパティ

        /// <summary>
        /// 測定値のバッファ.
        /// </summary>
        private readonly ObservableCollection<string> measuredValue = new ObservableCollection<string> { "------", "------", "------" };

        /// <summary>
        /// 各測定値のボタン設定状態の配列を生成.
        /// </summary>
        private ObservableCollection<bool> isFixedMeasurementValueState = new ObservableCollection<bool>();

        /// <summary>
        /// 測定値更新タイマー処理の多重実行を防止するフラグ.
        /// </summary>
        private bool measuredValueUpdatingFlg = true;

        /// <summary>
        /// 向き固定仮設定保持用.
        /// </summary>
        private WorkInsertDirections tempFixedWorkInsertDirection = WorkInsertDirections.Non;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public TeachingDialogVm()
        {
            // The dialog works on whatever device is selected when it is built;
            // SelectedDeviceChanged only logs, so the controller is not swapped while the dialog
            // is open.
            HgController = (HGController)AppManager.Instance.SelectedDevice;

            // This only creates the timer and attaches its handler; polling does not start until
            // EnterDialog calls StartPolingTimer.
            InitPolingTimer();

            // Both thresholds start at 0.0 and go through the setters, which raise change
            // notifications for the values and for IsHighLowValueError.
            HighValue = InitialValue;
            LowValue = InitialValue;

            // There are six flags in each collection because each teaching point of every mode has
            // its own slot: 1 + 2 + 3 = 6.
            IsFixedMeasuredValueChecked = new ObservableCollection<bool> { false, false, false, false, false, false };
            IsEnableMeasuredValueEnabled = new ObservableCollection<bool> { false, false, false, false, false, false };

            IsTeaching = false;

            // Snapshots of tolerance and mode taken before any binding can change them; ExitDialog
            // writes them back on cancel.
            showPointAllowance = HgController.DisplaySettings.TeachingTolerance;
            showPointTeachingType = HgController.DisplaySettings.TeachingMode;

            // Only the confirm command has a CanExecute check; every handler that changes fix
            // state calls RecruitCommand.RaiseCanExecuteChanged so the button re-evaluates.
            RecruitCommand = new DelegateCommand(ExecuteRecruitCommand, CanExecuteRecruitCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
            FixedMeasuredValueCommand = new DelegateCommand(ExecuteFixedMeasuredValueCommand);
            ChahgedTeachingModeCommand = new DelegateCommand(ExecuteChahgedTeachingModeCommand);
            ResetCommand = new DelegateCommand(ExecuteResetCommand);
            DragStartedCommand = new DelegateCommand(ExecuteDragStartedCommand);
            DragDeltaCommand = new DelegateCommand(ExecuteDragDeltaCommand);
            DragCompletedCommand = new DelegateCommand(ExecuteDragCompletedCommand);
        }

        #endregion

        #region 公開プロパティ

        /// <summary>
        /// Model.HGController.
        /// </summary>
        public HGController HgController { get; protected set; }


        /// <summary>
        /// 確定コマンド
        /// </summary>
        public DelegateCommand RecruitCommand { get; set; }

        /// <summary>
        /// キャンセルコマンド
        /// </summary>
        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// 測定値を固定するコマンド
        /// </summary>
        public DelegateCommand FixedMeasuredValueCommand { get; set; }

        /// <summary>
        /// 教示モードの変更に合わせて、しきい値等の設定項目／表示項目をクリアするコマンド.
        /// </summary>
        public DelegateCommand ChahgedTeachingModeCommand { get; set; }

        /// <summary>
        /// しきい値と測定値の固定状態をリセットするコマンド.
        /// </summary>
        public DelegateCommand ResetCommand { get; set; }

        /// <summary>
        /// しきい値エリアのドラッグ開始時に発動するコマンド.
        /// </summary>
        public DelegateCommand DragStartedCommand { get; private set; }

        /// <summary>
        /// しきい値エリアのドラッグ中に発動するコマンド.
        /// </summary>
        public DelegateCommand DragDeltaCommand { get; private set; }

        /// <summary>
        /// しきい値エリアのドラッグ完了時に発動するコマンド.
        /// </summary>
        public DelegateCommand DragCompletedCommand { get; private set; }

        /// <summary>
        /// 教示モードの一覧.
        /// </summary>
        public List<TeachingModes> TeachingModes => Enum.GetValues(typeof(TeachingModes)).Cast<TeachingModes>().ToList();

        /// <summary>
        /// 選択中の教示モード.
        /// </summary>
        public TeachingModes SelectedMode
        {
            get
            {
                // The selected mode is not a field of this view model; it reads and writes the
                // controller's display settings directly.
                return HgController.DisplaySettings.TeachingMode;
            }

            set
            {
                if (HgController.DisplaySettings.TeachingMode == value) return;

                // Writing here changes the device-side display setting immediately, which is why
                // the pre-dialog value is kept for restore.
                HgController.DisplaySettings.TeachingMode = value;

                // プロパティ変更の通知
                OnPropertyChanged(() => SelectedMode);
            }
        }

        /// <summary>
        /// 教示モードの許容幅変更時に発動.
        /// </summary>
        public double Allowance
        {
            get
            {
                return HgController.DisplaySettings.TeachingTolerance;
            }

            set
            {
                if (HgController.DisplaySettings.TeachingTolerance == value) return;

                // Like SelectedMode, this writes straight into the controller settings; it is used
                // as the ± half width around a Point1 measurement.
                HgController.DisplaySettings.TeachingTolerance = value;

                // プロパティ変更の通知
                OnPropertyChanged(() => Allowance);
            }
        }

        /// <summary>
        /// 教示モードの許容幅の最小値.
        /// </summary>
        public double AllowanceMinimum => 0.0;

        /// <summary>
        /// 教示モードの許容幅の最大値.
        /// </summary>
        public double AllowanceMaximum => 199.999;

        /// <summary>
        /// Set or Get 測定値.
        /// </summary>
        public ObservableCollection<string> MeasuredValue => measuredValue;

        /// <summary>
        /// 確定ボタン押下時のエラー発生時に表示するメッセージを表示するかのフラグ.
        /// </summary>
        public bool IsHighLowValueError
        {
            get
            {
                // After ResetCommand the error is suppressed until CanExecuteRecruitCommand clears
                // isReset, which happens once every point of the current mode is fixed again.
                if (isReset)
                {
                    return false;
                }

                // The error only counts once all points of the mode are fixed, so partly fixed
                // input never shows the popup; equal values count as an error, e.g. High 1.0 and
                // Low 1.0 gives true.
                switch (SelectedMode)
                {
                    //Point1
                    case TeachingModeType.Point1:
                        if (IsFixedMeasuredValueChecked[0])
                        {
                            return highValue <= lowValue;
                        }

                        break;

                    //Point2
                    case TeachingModeType.Point2:
                        // Point2 uses flags 1 and 2, so flag 0 has no effect on this mode.
                        if (IsFixedMeasuredValueChecked[1] && IsFixedMeasuredValueChecked[2])
                        {
                            return highValue <= lowValue;
                        }

                        break;

                    //Point3
                    case TeachingModeType.Point3:
                        // Point3 needs all three of its flags 3, 4 and 5 before the ordering check
                        // applies.
                        if (IsFixedMeasuredValueChecked[3] && IsFixedMeasuredValueChecked[4] && IsFixedMeasuredValueChecked[5])
                        {
                            return highValue <= lowValue;
                        }

                        break;

                    default:
                        break;
                }

                // Unfixed points, and any mode outside the three handled, report no error.
                return false;
            }
        }

        /// <summary>
        /// 確定ボタン押下時のエラー発生時に表示するメッセージ.
        /// </summary>
        public string HighLowValueErrorPopupText => Resources.ErrorPopupThreshold;

        /// <summary>
        /// Set or Get 上限しきい値.
        /// </summary>
        public double HighValue
        {
            get
            {
                return highValue;
            }

            set
            {
                if (highValue == value) return;

                highValue = value;

                OnPropertyChanged(() => HighValue);
                // IsHighLowValueError depends on both thresholds, so it is re-notified whenever
                // either one changes.
                OnPropertyChanged(() => IsHighLowValueError);
            }
        }

        /// <summary>
        /// 上限しきい値の最小値.
        /// </summary>
        public double HighValueMinimum
        {
            get
            {
                return -199.999;
            }
        }

        /// <summary>
        /// 上限しきい値の最大値.
        /// </summary>
        public double HighValueMaximum
        {
            get
            {
                return 199.999;
            }
        }

        /// <summary>
        /// Set or Get 下限しきい値.
        /// </summary>
        public double LowValue
        {
            get
            {
                return lowValue;
            }

            set
            {
                if (lowValue == value) return;

                lowValue = value;

                OnPropertyChanged(() => LowValue);
                OnPropertyChanged(() => IsHighLowValueError);
            }
        }

        /// <summary>
        /// 下限しきい値の最小値.
        /// </summary>
        public double LowValueMinimum
        {
            get
            {
                return -199.999;
            }
        }

        /// <summary>
        /// 下限しきい値の最大値.
        /// </summary>
        public double LowValueMaximum
        {
            get
            {
                return 199.999;
            }
        }

        /// <summary>
        /// 各測定値がセットされているか保持する.
        /// </summary>
        public ObservableCollection<bool> IsFixedMeasuredValueChecked { get; }

        /// <summary>
        /// 教示モードの変更によりしきい値エリアの有効／無効を切り替える.
        /// </summary>
        public bool IsThresholdAreaEnabled
        {
            get
            {
                return isThresholdAreaEnabled;
            }

            set
            {
                // No equality check here, so every assignment raises a notification even when the
                // value is unchanged.
                isThresholdAreaEnabled = value;
                OnPropertyChanged(() => IsThresholdAreaEnabled);
            }
        }

        /// <summary>
        /// 各測定値ボタンを有効にするか否か.
        /// </summary>
        public ObservableCollection<bool> IsEnableMeasuredValueEnabled { get; }

        /// <summary>
        /// 確定を押して教示値設定を更新するか否か.
        /// </summary>
        public bool IsTeaching { get; set; }

        #endregion

        #region 内部Delegate

        /// <summary>
        /// ダイアログCloseを指示する内部Delegate.
        /// </summary>
        /// <value>ダイアログCloseを指示するDelegate.</value>
        public Action CloseDialogWindow { get; set; }

        /// <summary>
        /// メッセージダイアログ表示Deleate.
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        /// <summary>
        /// 警告ダイアログ表示Deleate.
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }

        /// <summary>
        /// スプラッシュ表示Deleate.
        /// </summary>
        public Action<string, System.Action> ShowSplash { get; set; }

        /// <summary>
        /// ダイアログ表示Action.
        /// </summary>
        /// <value>ダイアログ表示Action.</value>
        public Action<IDialogVm> ShowDialogWindow { get; set; }

        /// <summary>
        /// スプラッシュ非表示Deleate.
        /// </summary>
        public Action CloseSplash { get; set; }

        /// <summary>
        /// スプラッシュ終了待ちDeleate.
        /// </summary>
        public Func<Task> WaitSplash { get; set; }

        #endregion

        #region 内部メソッド

        /// <summary>
        /// ダイアログアクティブへの移行時に発動する処理.
        /// </summary>
        public void EnterDialog()
        {
            // Increments a shared counter rather than setting a flag, so every increment here must
            // be matched by the decrement in ExitDialog.
            PollingManager.Instance.ReadDeviceErrorAndAlarm++;
            // Hooks the slow polling event so a lost connection or device error closes this
            // dialog; ExitDialog removes the same handler.
            PollingManager.Instance.EventSlow += ErrorPollingHander;
            StartPolingTimer();
        }

        /// <summary>
        /// ダイアログ非アクティブへの移行時に発動する処理.
        /// </summary>
        public void ExitDialog()
        {
            // Reverses both steps of EnterDialog before stopping the measurement timer.
            PollingManager.Instance.ReadDeviceErrorAndAlarm--;
            PollingManager.Instance.EventSlow -= ErrorPollingHander;

            StopPolingTimer();

            //教示ダイアログのキャンセルボタンを押した場合は、ダイアログ表示前の各設定値に戻しておくように
            if (IsTeaching)
            {
                return;
            }

            // Reached only on cancel or error close, because ExecuteRecruitCommand sets IsTeaching
            // before closing; settings chosen in the dialog are then discarded.
            HgController.DisplaySettings.TeachingTolerance = showPointAllowance;
            HgController.DisplaySettings.TeachingMode = showPointTeachingType;
        }

        /// <summary>
        /// 選択デバイスの変更通知のメソッド.
        /// </summary>
        public void SelectedDeviceChanged()
        {
            //本ダイアログが閉じるまでは実行されないように制御されているはずのため、発生時にはログ出力する
            ConetLog.Print(LogLevels.Error, LogTypes.Event, "本ダイアログ表示中に選択デバイスは変更されない。");
        }

        #endregion

        #region コマンド処理

        /// <summary>
        /// 教示値確定コマンドの実処理.
        /// </summary>
        private void ExecuteRecruitCommand()
        {
            // An inverted or equal threshold pair keeps the dialog open and shows a message
            // instead of committing.
            if (IsHighLowValueError)
            {
                ShowMessageDialog(Resources.MsgSendSettingHighLowValueError, MessageTypes.Message);
                return;
            }

            // Must be set before closing because closing leads to ExitDialog, which checks this
            // flag to decide whether to restore the old settings.
            IsTeaching = true;

            CloseDialogWindow();
        }

        /// <summary>
        /// 教示値確定コマンドの実処理可否.
        /// </summary>
        /// <returns>実行可能判定結果.</returns>
        private bool CanExecuteRecruitCommand()
        {
            // Besides answering whether confirm is allowed, each complete case clears isReset and
            // re-notifies the error flag, so a reset's suppression ends as soon as the mode is
            // fully fixed again.
            switch (SelectedMode)
            {
                //Point1
                case TeachingModeType.Point1:
                    if (IsFixedMeasuredValueChecked[0] == false)
                    {
                        break;
                    }

                    // Side effect inside CanExecute: re-arms the high/low error check after a
                    // reset.
                    isReset = false;
                    OnPropertyChanged(() => IsHighLowValueError);
                    return true;

                //Point2
                case TeachingModeType.Point2:
                    // Both Point2 points must be fixed; one alone leaves confirm disabled.
                    if (IsFixedMeasuredValueChecked[1] == false || IsFixedMeasuredValueChecked[2] == false)
                    {
                        break;
                    }

                    isReset = false;
                    OnPropertyChanged(() => IsHighLowValueError);
                    return true;

                //Point3
                case TeachingModeType.Point3:
                    // Any one of the three Point3 points still unfixed keeps confirm disabled.
                    if (IsFixedMeasuredValueChecked[3] == false || IsFixedMeasuredValueChecked[4] == false || IsFixedMeasuredValueChecked[5] == false)
                    {
                        break;
                    }

                    isReset = false;
                    OnPropertyChanged(() => IsHighLowValueError);
                    return true;

                default:
                    break;
            }

            // Reached for incomplete fix state or any other mode.
            return false;
        }

        /// <summary>
        /// 教示値確定ダイアログキャンセル押下コマンドの実処理.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // Closing without IsTeaching set lets ExitDialog restore the snapshot settings.
            CloseDialogWindow();
        }

        /// <summary>
        /// 教示値ダイアログの測定値固定ボタン押下コマンドの実処理.
        /// </summary>
        /// <param name="measureValueNo">教示値ダイアログの測定値固定ボタン押下コマンドのコマンド時にセットした情報（ボタン）.</param>
        private void ExecuteFixedMeasuredValueCommand(object measureValueNo)
        {
            // The command parameter is the button's index into IsFixedMeasuredValueChecked, 0 to
            // 5, given as text or a number and parsed through ToString.
            var intParameter = byte.Parse(measureValueNo.ToString());

            // Runs first because it may uncheck the pressed flag again when the insert direction
            // is missing or mismatched; the mode switch below then sees that corrected state.
            ValidateWorkInsertDirection(intParameter);

            //スロットによって挙動を変更する
            switch (SelectedMode)
            {
                //Point1
                case TeachingModeType.Point1:
                    // Disabled first so the area stays off when Point1 is being unfixed; it is
                    // turned back on only after new thresholds are set.
                    IsThresholdAreaEnabled = false;
                    if (IsFixedMeasuredValueChecked[0])
                    {
                        // A failed parse leaves measure at 0, so the "------" placeholder would be
                        // taken as 0.0.
                        double.TryParse(MeasuredValue[0], out double measure);
                        double high = measure + Allowance;
                        double low = measure - Allowance;

                        // Example: measure 10.0 with allowance 0.5 gives High 10.5 and Low 9.5.
                        // With measure 199.8 and allowance 0.5, high would be 200.3, which is
                        // above 199.999, so high is set to 199.999 and low stays 199.3. The low
                        // limit is only checked when high was within range.
                        if (high > HighValueMaximum)
                        {
                            high = HighValueMaximum;
                        }
                        else if (low < LowValueMinimum)
                        {
                            low = LowValueMinimum;
                        }

                        // Setting through the properties raises notifications for the thresholds
                        // and for IsHighLowValueError.
                        HighValue = high;
                        LowValue = low;

                        IsThresholdAreaEnabled = true;
                    }

                    break;

                //Point2
                case TeachingModeType.Point2:
                    if (IsFixedMeasuredValueChecked[1] && IsFixedMeasuredValueChecked[2])
                    {
                        // Point2 reads display slots 0 and 1, which the timer fills for flags 1
                        // and 2.
                        double.TryParse(MeasuredValue[0], out double measure1);
                        double.TryParse(MeasuredValue[1], out double measure2);

                        // The larger reading becomes the upper threshold whatever order the points
                        // were fixed in, e.g. 1.5 and 3.2 give High 3.2 and Low 1.5.
                        HighValue = Math.Max(measure1, measure2);
                        LowValue = Math.Min(measure1, measure2);

                        IsThresholdAreaEnabled = true;
                    }
                    else
                    {
                        IsThresholdAreaEnabled = false;
                    }

                    break;

                //Point3
                case TeachingModeType.Point3:
                    if (IsFixedMeasuredValueChecked[3] && IsFixedMeasuredValueChecked[4] && IsFixedMeasuredValueChecked[5])
                    {
                        // Point3 reads the three slots that the timer fills in order for flags 3,
                        // 4 and 5.
                        double.TryParse(MeasuredValue[0], out double measure1);
                        double.TryParse(MeasuredValue[1], out double measure2);
                        double.TryParse(MeasuredValue[2], out double measure3);

                        // Thresholds sit halfway between neighbouring readings, e.g. 1.0, 2.0 and
                        // 3.0 give High 2.5 and Low 1.5.
                        HighValue = (measure3 + measure2) / 2;
                        LowValue = (measure2 + measure1) / 2;

                        IsThresholdAreaEnabled = true;
                    }
                    else
                    {
                        IsThresholdAreaEnabled = false;
                    }

                    // 測定値ボタン活性化制御
                    for (var i = 3; i <= 5; i++)
                    {
                        // Each fixed Point3 button is disabled, so fixed points are released
                        // through Reset or a mode change rather than one by one.
                        if (IsFixedMeasuredValueChecked[i])
                        {
                            IsEnableMeasuredValueEnabled[i] = false;
                        }
                    }

                    break;
                default:
                    ConetLog.Assert(false, LogTypes.Event, "設計上ここには来ない。");
                    break;
            }

            // Fix state has changed, so the confirm button's enabled state is recomputed.
            RecruitCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        ///     教示値ダイアログの教示値スロットのラジオボタン変更時の実処理.
        ///     しきい値、測定値および測定値の固定状態をクリアする.
        /// </summary>
        private void ExecuteChahgedTeachingModeCommand()
        {
            // Changing mode discards everything from the previous mode, since slot and flag
            // meanings differ between modes.
            HighValue = InitialValue;
            LowValue = InitialValue;

            MeasuredValue[0] = "------";
            MeasuredValue[1] = "------";
            MeasuredValue[2] = "------";

            // All six flags are cleared, not only those of the new mode, so no stale flag from
            // another mode can satisfy a check later.
            IsFixedMeasuredValueChecked[0] = false;
            IsFixedMeasuredValueChecked[1] = false;
            IsFixedMeasuredValueChecked[2] = false;
            IsFixedMeasuredValueChecked[3] = false;
            IsFixedMeasuredValueChecked[4] = false;
            IsFixedMeasuredValueChecked[5] = false;

            IsThresholdAreaEnabled = false;

            // Clearing the recorded direction lets the first point fixed in the new mode set it
            // again.
            tempFixedWorkInsertDirection = WorkInsertDirections.Non;

            RecruitCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        ///     リセットコマンドの実処理.
        /// </summary>
        private void ExecuteResetCommand()
        {
            // Set before the thresholds go back to 0.0, so the resulting 0.0 ≤ 0.0 comparison does
            // not raise the error popup.
            isReset = true;

            HighValue = InitialValue;
            LowValue = InitialValue;

            // Unlike the mode change, reset keeps the displayed measured strings; only fix state
            // and thresholds are cleared.
            for (var i = 0; i < IsFixedMeasuredValueChecked.Count; i++)
            {
                IsFixedMeasuredValueChecked[i] = false;
            }

            // In Point3 only the first button can be pressed after a reset; buttons 4 and 5 stay
            // disabled until JudgeMeasureValue enables them in sequence.
            if (SelectedMode == TeachingModeType.Point3)
            {
                //測定値の制御状態をリセット.
                IsEnableMeasuredValueEnabled[4] = false;
                IsEnableMeasuredValueEnabled[5] = false;
            }

            IsThresholdAreaEnabled = false;

            tempFixedWorkInsertDirection = WorkInsertDirections.Non;

            RecruitCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// 教示値ダイアログの測定値ボタン押下処理時に向きスイッチの整合性を確認する.
        /// 押下された測定値インデックスの固定状態に応じて
        /// 向きスイッチの整合性チェック処理を行う.
        /// </summary>
        /// <param name="measureValueIndex">押下された測定値インデックス.</param>
        private void ValidateWorkInsertDirection(byte measureValueIndex)
        {
            // The direction check applies only when the controller's measure mode uses the work
            // insert direction; otherwise fixing is unconditional.
            if (HgController.Settings.MeasureMode != MeasureModes.WorkInsertDirectionOn)
            {
                return;
            }

            // 押下された測定値ボタンの固定解除押下されていた場合は折曲方向チェックしない.
            if (!IsFixedMeasuredValueChecked[measureValueIndex])
            {
                // The bound toggle has already flipped the flag, so false here means the user just
                // released this point. The recorded direction is kept only while another point of
                // the same mode is still fixed.
                switch (SelectedMode)
                {
                    //Point1
                    case TeachingModeType.Point1:
                        tempFixedWorkInsertDirection = WorkInsertDirections.Non;
                        return;

                    //Point2
                    case TeachingModeType.Point2:
                        // The partner of index 1 is 2 and the partner of index 2 is 1; the default
                        // of 1 covers index 2.
                        byte otherIndex = 1;
                        if (measureValueIndex == 1)
                        {
                            otherIndex = 2;
                        }

                        // 他に固定された測定値が残っている場合は向きの仮設定を保持する.
                        if (IsFixedMeasuredValueChecked[otherIndex])
                        {
                            break;
                        }

                        tempFixedWorkInsertDirection = WorkInsertDirections.Non;

                        return;

                    //Point3
                    case TeachingModeType.Point3:

                        byte check1;
                        byte check2;

                        // Picks the two other Point3 indexes, e.g. pressing 4 checks 3 and 5; any
                        // other index, in practice 3, checks 4 and 5.
                        if (measureValueIndex == 4)
                        {
                            check1 = 3;
                            check2 = 5;
                        }
                        else if (measureValueIndex == 5)
                        {
                            check1 = 3;
                            check2 = 4;
                        }
                        else
                        {
                            check1 = 4;
                            check2 = 5;
                        }

                        // 他に固定された測定値が残っている場合は向きの仮設定を保持する.
                        if (IsFixedMeasuredValueChecked[check1] || IsFixedMeasuredValueChecked[check2])
                        {
                            break;
                        }

                        tempFixedWorkInsertDirection = WorkInsertDirections.Non;

                        return;

                    default:
                        ConetLog.Assert(false, LogTypes.Event, "設計上ここには来ない。");
                        break;
                }

                return;
            }

            // Reads the current direction from the device; both "no direction" and a failed read
            // undo the fix just made.
            if (HgController.ReadWorkInsertDirection())
            {
                if (HgController.WorkInsertDirection == WorkInsertDirections.Non)
                {
                    IsFixedMeasuredValueChecked[measureValueIndex] = false;
                    return;
                }
            }
            else
            {
                // A failed read is treated as a lost connection: it is logged, shown to the user,
                // and the pressed point is unfixed.
                ConetLog.Print(LogLevels.Error, LogTypes.Event, "通常は起こりえない。ケーブル切断。");
                ShowMessageDialog(Resources.MsgWorkInsertDirectionGetError, MessageTypes.Message);
                IsFixedMeasuredValueChecked[measureValueIndex] = false;
                return;
            }

            // 教示値ダイアログの折曲り方向のチェック.
            if (tempFixedWorkInsertDirection == WorkInsertDirections.Non)
            {
                // The first fixed point of a mode records the direction, and later points in the
                // same mode must match it.
                tempFixedWorkInsertDirection = HgController.WorkInsertDirection;
                return;
            }

            // A different direction from the one already recorded is rejected and the point is
            // unfixed, so all fixed points of a mode share one direction.
            if (tempFixedWorkInsertDirection != HgController.WorkInsertDirection)
            {
                ShowMessageDialog(Resources.MsgWorkInsertDirectionMismatch, MessageTypes.Message);
                IsFixedMeasuredValueChecked[measureValueIndex] = false;
                return;
            }
        }

        /// <summary>
        /// 測定値を最新状態にするTimer実行.
        /// </summary>
        /// <param name="sender">this.</param>
        /// <param name="e">タイマ情報.</param>
        private void MeasuredValueUpdateTimer_Elapsed(object sender, EventArgs e)
        {
            // The timer fires on a thread-pool thread; this flag makes a tick that overlaps a
            // running one return at once, and StopPolingTimer clears it so pending ticks do
            // nothing.
            if (!measuredValueUpdatingFlg)
            {
                return;
            }

            try
            {
                // Cleared inside the try so the finally block always sets it back, even after an
                // early return on a read error.
                measuredValueUpdatingFlg = false;

                switch (SelectedMode)
                {
                    //Point1
                    case TeachingModeType.Point1:
                        // Point1 keeps refreshing slot 0 only while its point is not fixed, so a
                        // fixed value freezes on screen.
                        if (IsFixedMeasuredValueChecked[0] == false)
                        {
                            if (!HgController.ReadNormalValue())
                            {
                                ConetLog.Print(LogLevels.Error, LogTypes.Event, "通信エラー発生。ダイアログ表示等の処理が無いため、検討必要");
                                return;
                            }

                            MeasuredValue[0] = HGController.MeasuredValueToString(HgController.NormalValue);

                            JudgeMeasureValue(MeasuredValue[0], 0);
                        }

                        break;

                    //Point2
                    case TeachingModeType.Point2:
                        // Point2 refreshes each unfixed slot with its own device read, so slots 0
                        // and 1 may show slightly different samples on the same tick.
                        if (IsFixedMeasuredValueChecked[1] == false)
                        {
                            if (!HgController.ReadNormalValue())
                            {
                                return;
                            }

                            MeasuredValue[0] = HGController.MeasuredValueToString(HgController.NormalValue);

                            JudgeMeasureValue(MeasuredValue[0], 1);
                        }

                        // A failed read on the first slot returns before this one is attempted,
                        // leaving both slots unchanged for that tick.
                        if (IsFixedMeasuredValueChecked[2] == false)
                        {
                            if (!HgController.ReadNormalValue())
                            {
                                return;
                            }

                            MeasuredValue[1] = HGController.MeasuredValueToString(HgController.NormalValue);

                            JudgeMeasureValue(MeasuredValue[1], 2);
                        }

                        break;

                    // Point3
                    case TeachingModeType.Point3:
                        // Point3 fills its slots strictly in order: slot 0 while flag 3 is open,
                        // then slot 1, then slot 2.
                        if (IsFixedMeasuredValueChecked[3] == false)
                        {
                            if (!HgController.ReadNormalValue())
                            {
                                return;
                            }

                            MeasuredValue[0] = HGController.MeasuredValueToString(HgController.NormalValue);

                            JudgeMeasureValue(MeasuredValue[0], 3);
                        }

                        // Slot 1 follows the live value only once point 3 is fixed and neither 4
                        // nor 5 is.
                        if (IsFixedMeasuredValueChecked[3] && !IsFixedMeasuredValueChecked[4] && !IsFixedMeasuredValueChecked[5])
                        {
                            if (!HgController.ReadNormalValue())
                            {
                                return;
                            }

                            MeasuredValue[1] = HGController.MeasuredValueToString(HgController.NormalValue);

                            JudgeMeasureValue(MeasuredValue[1], 4);
                        }

                        // Slot 2 follows the live value only once points 3 and 4 are fixed and 5
                        // is not.
                        if (IsFixedMeasuredValueChecked[3] && IsFixedMeasuredValueChecked[4] && !IsFixedMeasuredValueChecked[5])
                        {
                            if (!HgController.ReadNormalValue())
                            {
                                return;
                            }

                            MeasuredValue[2] = HGController.MeasuredValueToString(HgController.NormalValue);

                            JudgeMeasureValue(MeasuredValue[2], 5);
                        }

                        break;
                    default:
                        ConetLog.Assert(false, LogTypes.Event, "設計上ここには来ない。");
                        break;
                }
            }
            finally
            {
                // Re-enables ticks after the work or an early return; this also undoes a clear
                // made by StopPolingTimer during a running tick.
                measuredValueUpdatingFlg = true;
            }
        }

        /// <summary>
        /// 測定値の状態とインデックスに合わせて測定値ボタンの活性状態を制御する.
        /// </summary>
        /// <param name="measureValue">現在の測定値.</param>
        /// <param name="index">インデックス.</param>
        private void JudgeMeasureValue(string measureValue, int index)
        {
            // Runs on the UI dispatcher because this is called from the timer thread and the
            // collection is bound to buttons.
            Application.Current.Dispatcher.Invoke(
                () =>
                    {
                        // The placeholder means no valid reading, so that button cannot be pressed
                        // to fix it.
                        if (measureValue == "------")
                        {
                            IsEnableMeasuredValueEnabled[index] = false;
                            return;
                        }

                        // Point3 enables only the next button in sequence, matching the order in
                        // which the timer fills its slots.
                        if (SelectedMode == TeachingModeType.Point3)
                        {
                            switch (index)
                            {
                                case 3:
                                    if (IsFixedMeasuredValueChecked[3] == false)
                                    {
                                        IsEnableMeasuredValueEnabled[index] = true;
                                        return;
                                    }

                                    IsEnableMeasuredValueEnabled[index] = false;
                                    return;

                                case 4:
                                    // Button 4 becomes pressable only after point 3 is fixed and
                                    // while 4 is not.
                                    if (IsFixedMeasuredValueChecked[3] && IsFixedMeasuredValueChecked[4] == false)
                                    {
                                        IsEnableMeasuredValueEnabled[index] = true;
                                    }
                                    else
                                    {
                                        IsEnableMeasuredValueEnabled[index] = false;
                                    }

                                    return;

                                default:
                                    // Any other index here is 5, which needs both 3 and 4 fixed
                                    // and 5 still open.
                                    if (IsFixedMeasuredValueChecked[3] && IsFixedMeasuredValueChecked[4] && IsFixedMeasuredValueChecked[5] == false)
                                    {
                                        IsEnableMeasuredValueEnabled[index] = true;
                                        return;
                                    }

                                    IsEnableMeasuredValueEnabled[index] = false;
                                    return;
                            }
                        }

                        // Point1 and Point2 enable their button whenever a real value is shown,
                        // fixed or not.
                        IsEnableMeasuredValueEnabled[index] = true;
                        return;
                    });
        }

        /// <summary>
        /// 測定値更新用のタイマー初期化.
        /// </summary>
        private void InitPolingTimer()
        {
            // The interval is 200 ms; Elapsed is raised on a thread-pool thread, not the UI
            // thread.
            measuredValueUpdateTimer = new Timer(RecievedWaveGraphUpdateTimerIntarval);
            // Removing before adding leaves exactly one subscription even if this method runs more
            // than once on the same timer.
            measuredValueUpdateTimer.Elapsed -= MeasuredValueUpdateTimer_Elapsed;
            measuredValueUpdateTimer.Elapsed += MeasuredValueUpdateTimer_Elapsed;
        }

        /// <summary>
        /// 測定値更新用のタイマー開始.
        /// </summary>
        private void StartPolingTimer()
        {
            // Sets the guard before starting so the first tick is not skipped because of a clear
            // left by an earlier stop.
            measuredValueUpdatingFlg = true;
            measuredValueUpdateTimer.Start();
            isStartMeasuredValueUpdateTimer = true;
        }

        /// <summary>
        /// 測定値更新用のタイマー終了.
        /// </summary>
        private void StopPolingTimer()
        {
            // Makes a second stop, or a stop without a start, do nothing.
            if (!isStartMeasuredValueUpdateTimer)
            {
                return;
            }

            // Clearing the guard first makes any tick already queued return without reading the
            // device.
            measuredValueUpdatingFlg = false;
            isStartMeasuredValueUpdateTimer = false;
            measuredValueUpdateTimer.Stop();
        }

        /// <summary>
        /// しきい値エリアのドラッグ開始時に発動するコマンドの実処理.
        /// </summary>
        /// <param name="parameter">ドラッグ開始時のイベント引数.</param>
        private void ExecuteDragStartedCommand(object parameter)
        {
            // Records which splitter is dragged so DragDelta knows which border and grid column to
            // adjust; DragDelta depends on these fields being set here first.
            if (parameter is DragStartedEventArgs e)
            {
                if (e.OriginalSource is GridSplitter gridSplitter)
                {
                    // The grid that contains the splitter holds the threshold layout; its children
                    // and columns are addressed by fixed indexes below.
                    gridThresholdArea = TreeHelper.FindVisualParent<Grid>(gridSplitter);

                    switch (gridSplitter.Name)
                    {
                        case "gridSplitter1":
                            // Child 0 is expected to be the low-side border and child 4 the
                            // high-side border, matching column definitions 0 and 4 in DragDelta.
                            borderArea = gridThresholdArea.Children[0] as Border;
                            break;

                        case "gridSplitter2":
                            borderArea = gridThresholdArea.Children[4] as Border;
                            break;

                        default:
                            ConetLog.Assert(false, LogTypes.Event, "設計上ここには来ない。");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// しきい値エリアのドラッグ中に発動するコマンドの実処理.
        /// </summary>
        /// <param name="parameter">ドラッグ中のイベント引数.</param>
        private void ExecuteDragDeltaCommand(object parameter)
        {
            if (parameter is DragDeltaEventArgs e)
            {
                // Horizontal pixel movement is converted to a threshold change at 0.01 per pixel
                // after being limited by the column's width bounds.
                var xchange = e.HorizontalChange;
                var setTeachigValue = 0.0;

                switch (borderArea.Name)
                {
                    case "borderLowArea":
                        // When the new width would leave the column's range, the change is cut to
                        // reach the limit exactly. Example: width 40, MinWidth 20, change −30
                        // gives 10, so the change becomes −20.
                        var lowAreaWidth = borderArea.ActualWidth + xchange;
                        if (lowAreaWidth < gridThresholdArea.ColumnDefinitions[0].MinWidth)
                        {
                            xchange = gridThresholdArea.ColumnDefinitions[0].MinWidth - borderArea.ActualWidth;
                        }
                        else if (lowAreaWidth > gridThresholdArea.ColumnDefinitions[0].MaxWidth)
                        {
                            xchange = gridThresholdArea.ColumnDefinitions[0].MaxWidth - borderArea.ActualWidth;
                        }

                        // Moving the low splitter right by 50 px raises LowValue by 0.5; the −20
                        // px example above lowers it by 0.2.
                        setTeachigValue = LowValue + (xchange * 0.01);

                        if (setTeachigValue > LowValueMaximum)
                        {
                            setTeachigValue = LowValueMaximum;
                        }
                        else if (setTeachigValue < LowValueMinimum)
                        {
                            setTeachigValue = LowValueMinimum;
                        }

                        LowValue = setTeachigValue;
                        break;

                    case "borderHighArea":
                        // The high border grows when the splitter moves left, so the sign is
                        // flipped to express the change as a width change of the high-side area.
                        xchange *= -1;

                        var highAreaWidth = borderArea.ActualWidth + xchange;
                        if (highAreaWidth < gridThresholdArea.ColumnDefinitions[4].MinWidth)
                        {
                            xchange = gridThresholdArea.ColumnDefinitions[4].MinWidth - borderArea.ActualWidth;
                        }
                        else if (highAreaWidth > gridThresholdArea.ColumnDefinitions[4].MaxWidth)
                        {
                            xchange = gridThresholdArea.ColumnDefinitions[4].MaxWidth - borderArea.ActualWidth;
                        }

                        // A growing high area lowers the upper threshold, e.g. dragging left 30 px
                        // gives xchange 30 and reduces HighValue by 0.3.
                        setTeachigValue = HighValue - (xchange * 0.01);

                        if (setTeachigValue > HighValueMaximum)
                        {
                            setTeachigValue = HighValueMaximum;
                        }
                        else if (setTeachigValue < HighValueMinimum)
                        {
                            setTeachigValue = HighValueMinimum;
                        }

                        HighValue = setTeachigValue;
                        break;

                    default:
                        ConetLog.Assert(false, LogTypes.Event, "設計上ここには来ない。");
                        break;
                }
            }
        }

        /// <summary>
        /// しきい値エリアのドラッグ完了時に発動するコマンドの実処理.
        /// </summary>
        /// <param name="parameter">ドラッグ完了時のイベント引数.</param>
        private void ExecuteDragCompletedCommand(object parameter)
        {
        }

        /// <summary>
        /// 通信エラー発生時の割込処理.
        /// </summary>
        /// <param name="o">イベント発生元.</param>
        /// <param name="pollingEventArgs">ポーリングのイベント引数.</param>
        private void ErrorPollingHander(object o, PollingEventArgs pollingEventArgs)
        {
            // A connected device with no errors needs nothing; any other state closes the dialog.
            if (HgController.ConnectionState == Solriro.Types.ConetEnums.ConnectionStatus.Connected && HgController.ErrorCount == 0)
            {
                return;
            }

            // The polling event may arrive off the UI thread, so the message and close are
            // dispatched; the close then reaches ExitDialog, which restores the settings because
            // IsTeaching is still false.
            Application.Current.Dispatcher.Invoke(
                () =>
                    {
                        ShowMessageDialog(Resources.MsgDialogError, MessageTypes.Message);
                        CloseDialogWindow();
                    });
        }

        #endregion
    }
}
