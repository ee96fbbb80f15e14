/*
 * Runs a two-point calibration dialog for the selected device, which is cast to HGController.
 * After EnterDialog starts a 200 ms timer, each tick reads the device value into two display
 * slots, skipping any slot the user has fixed; the user also picks two targets within ±199.999.
 * The configuration command checks the pair (distinct readings, matching signs, span and shift
 * limits), writes readings and targets to the device in a fixed order, and closes the dialog.
 * EnterDialog and ExitDialog must be paired, because they adjust a shared polling counter and
 * subscription. If calibration did not succeed, ExitDialog writes calibration mode off and sets
 * Result from the outcome.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Timers;
using Solriro.Types;
using AldaTia.Logs;
using SolveRex;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Drivers.HGT.Command;
using BelriNor.Model;
using BelriNor.Model.Managers;
using System.Windows;
using BelriNor.Properties;
using ConnectionStatus = Solriro.Types.ConetEnums.ConnectionStatus;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// ViewModel for Calibration dialog window.
    /// </summary>
    public class CalibrationDialogVm : ViewModelBase, IDialogVm
    {
        #region Constants

        /// <summary>
        /// Both slots show this text until the first tick. Because both strings are equal,
        /// ValidateCalibration rejects two untouched slots as duplicate readings.
        /// </summary>
        private const string IntializeValue = "000.000";

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the handler
        /// routes its UI flag changes through the dispatcher.
        /// </summary>
        private const int MeasuredUpdateTimerIntarval = 200; // [msec]

        #endregion Constants


        #region Fields

        /// <summary>
        /// Started in EnterDialog, and stopped in ExitDialog and again just before the calibration
        /// writes, so no reading changes while values are sent.
        /// </summary>
        private readonly Timer measuredValueUpdateTimer;

        /// <summary>
        /// Targets are kept as text. The setters store a value only if it parses and lies inside
        /// the inclusive target range.
        /// </summary>
        private string firstTarget;
        private string secondTarget;

        /// <summary>
        /// Holds DoCalibration's outcome. ExitDialog copies it to Result and skips the
        /// calibration-mode restore when it is true.
        /// </summary>
        private bool isCalibration = false;

        #endregion Fields


        #region Properties

        /// <summary>
        /// 測定値之前器.
        /// </summary>
        public ObservableCollection<string> MeasuredValue { get; } = new ObservableCollection<string> { IntializeValue, IntializeValue };

        #endregion Properties


        #region Constructors

        /// <summary>
        /// The commands are created before anything else so the view can bind to them as soon as
        /// the instance exists.
        /// </summary>
        public CalibrationDialogVm()
        {
            SettingFirstTargetCommand = new DelegateCommand(ExecuteSettingFirstTargetCommand);
            SettingSecondTargetCommand = new DelegateCommand(ExecuteSettingSecondTargetCommand);
            ConfigurationCommand = new DelegateCommand(ExecuteConfigurationCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
            MeasureValueFixedCommand = new DelegateCommand(ExecuteMeasureValueFixedCommand);

            // Created but not started; only EnterDialog starts it.
            measuredValueUpdateTimer = new Timer(MeasuredUpdateTimerIntarval);
            measuredValueUpdateTimer.Elapsed += MeasuredValueUpdateTimer_Elapsed;

            // Reads the shared selection once, so the dialog keeps this device for its whole life,
            // and the cast requires the selected device to be an HGController.
            HgController = (HGController)AppManager.Instance.SelectedDevice;

            // The stored settings pass through the target setters, so they get the same parse and
            // range rules as user input.
            FirstTarget = HgController.Settings.CalibrationValue1.ToString();
            SecondTarget = HgController.Settings.CalibrationValue2.ToString();
        }

        #endregion Constructors


        #region Functions

        #region DelegateCommand

        /// <summary>
        /// Both target commands pass their parameter's text to the validating setters.
        /// MeasureValueFixedCommand takes the slot number as its parameter.
        /// </summary>
        public DelegateCommand SettingFirstTargetCommand { get; private set; }
        public DelegateCommand SettingSecondTargetCommand { get; private set; }
        public DelegateCommand ConfigurationCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand MeasureValueFixedCommand { get; private set; }

        #endregion DelegateCommand


        /// <summary>
        /// ウィンドウを閉じる処理メソッドを抽象メソッドで扱うため子ウインドウを開くときにImpliment.
        /// </summary>
        public Action CloseDialogWindow { get; set; }

        /// <summary>
        /// To show Hot melter setting information.
        /// </summary>
        public HGController HgController { get; protected set; }

        /// <summary>
        /// To show message dialog.
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        /// <summary>
        /// To show warning dialog.
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }

        /// <summary>
        /// To show splash window.
        /// </summary>
        public Action<string, Action> ShowSplash { get; set; }

        /// <summary>
        /// To close splash window.
        /// </summary>
        public Action CloseSplash { get; set; }

        /// <summary>
        /// To wait for splash window.
        /// </summary>
        public Func<Task> WaitSplash { get; set; }

        /// <summary>
        /// To show dialog window.
        /// </summary>
        public Action<IDialogVm> ShowDialogWindow { get; set; }

        /// <summary>
        /// When true, the timer stops refreshing slot 0, so its reading is held for calibration.
        /// Change notification is raised only on a real change.
        /// </summary>
        public bool IsFirstMeasuredValueFixed
        {
            get { return isMeasuredValueFixed[0]; }
            set
            {
                if (isMeasuredValueFixed[0] == value)
                {
                    return;
                }

                isMeasuredValueFixed[0] = value;
                OnPropertyChanged(() => IsFirstMeasuredValueFixed);
            }
        }

        /// <summary>
        /// Same rule for slot 1: when set, the timer leaves MeasuredValue[1] untouched.
        /// </summary>
        public bool IsSecondMeasuredValueFixed
        {
            get { return isMeasuredValueFixed[1]; }
            set
            {
                if (isMeasuredValueFixed[1] == value)
                {
                    return;
                }

                isMeasuredValueFixed[1] = value;
                OnPropertyChanged(() => IsSecondMeasuredValueFixed);
            }
        }

        /// <summary>
        /// Text that does not parse (for example "abc") throws inside the try and is shown through
        /// ShowMessageDialog. Parseable text out of range (for example "250") is dropped silently,
        /// and the previous value stays with no notification.
        /// </summary>
        public string FirstTarget
        {
            get { return firstTarget; }
            set
            {
                try
                {
                    if (firstTarget == value)
                    {
                        return;
                    }

                    // Both bounds are inclusive: "199.999" and "-199.999" are accepted, "200" is
                    // not.
                    if (!(double.Parse(value) >= TargetValueMinimum && double.Parse(value) <= TaragetValueMaximum))
                    {
                        return;
                    }

                    firstTarget = value;
                    OnPropertyChanged(() => FirstTarget);
                }
                catch (Exception ex)
                {
                    ShowMessageDialog(ex.Message, MessageTypes.OK);
                }
            }
        }

        /// <summary>
        /// Same parse and range rules as FirstTarget, applied to the second calibration point.
        /// </summary>
        public string SecondTarget
        {
            get { return secondTarget; }
            set
            {
                try
                {
                    if (secondTarget == value)
                    {
                        return;
                    }

                    if (!(double.Parse(value) >= TargetValueMinimum && double.Parse(value) <= TaragetValueMaximum))
                    {
                        return;
                    }

                    secondTarget = value;
                    OnPropertyChanged(() => SecondTarget);
                }
                catch (Exception ex)
                {
                    ShowMessageDialog(ex.Message, MessageTypes.OK);
                }
            }
        }

        /// <summary>
        /// The shift check in ValidateCalibration uses the same ±199.999 limits as literals.
        /// </summary>
        public double TargetValueMinimum
        {
            get { return -199.999; }
        }

        public double TaragetValueMaximum
        {
            get { return 199.999; }
        }

        /// <summary>
        /// Written from the timer handler through the dispatcher. It is false while slot 0 shows
        /// "------", and notification is raised on every set, even when the value is unchanged.
        /// </summary>
        public bool IsMeasureValue1Enabled
        {
            get { return isMeasureValue1Enabled; }
            set
            {
                isMeasureValue1Enabled = value;
                OnPropertyChanged(() => IsMeasureValue1Enabled);
            }
        }

        public bool IsMeasureValue2Enabled
        {
            get { return isMeasureValue2Enabled; }
            set
            {
                isMeasureValue2Enabled = value;
                OnPropertyChanged(() => IsMeasureValue2Enabled);
            }
        }

        /// <summary>
        /// True only when DoCalibration returned true before the dialog closed. Cancel, failed
        /// validation or a failed write leave it false.
        /// </summary>
        public bool Result { get; private set; }

        /// <summary>
        /// Increments a shared counter on PollingManager and attaches the error handler. ExitDialog
        /// reverses both, so each EnterDialog needs exactly one ExitDialog for the counter to
        /// return to its earlier value.
        /// </summary>
        public void EnterDialog()
        {
            PollingManager.Instance.ReadDeviceErrorAndAlarm++;
            PollingManager.Instance.EventSlow += ErrorPollingHander;
            measuredValueUpdateTimer.Start();
        }

        /// <summary>
        /// The timer and polling hooks are released first, so no reading refresh or error-close can
        /// run while calibration mode is being restored.
        /// </summary>
        public async void ExitDialog()
        {
            #region TimerStop

            measuredValueUpdateTimer.Stop();
            PollingManager.Instance.ReadDeviceErrorAndAlarm--;
            PollingManager.Instance.EventSlow -= ErrorPollingHander;

            #endregion TimerStop

            // キャリブレーション後はキャリモードが解除されているため、設定ダイアログのキャリブレーションモードに合わせる
            if (!isCalibration)
            {
                // Stays false when the device is not connected, so a disconnected device always
                // ends with the communication error message.
                bool isCommSuccessed = false;

                if (HgController.ConnectionState == ConnectionStatus.Connected)
                {
                    ShowSplash.Invoke(Resources.MsgCalibrationLeave, null);

                    // The mode write runs on a pool thread while the splash is shown. Its detailed
                    // command result is discarded, and only the boolean return is used.
                    var modeRestoreTask = Task.Run(() =>
                    {
                        CommandBase.CommandResultTypes dummy;
                        return HgController.WriteCalibrationMode(false, out dummy);
                    });

                    // Awaiting the single task lets the caller keep running while the write is in
                    // progress. The splash closes only after the write has finished.
                    await Task.WhenAll(modeRestoreTask);

                    if (modeRestoreTask.Result)
                    {
                        isCommSuccessed = true;
                    }

                    CloseSplash.Invoke();
                }

                // Covers both a failed write and a device that was never connected.
                if (!isCommSuccessed)
                {
                    ShowMessageDialog.Invoke(HgController.GetComErrorMessage(), MessageTypes.OK);

                    ConetLog.Print(LogLevels.Warn,
                        LogTypes.Application,
                        "[CalibrationSettingDialogVm][ExitDialog]キャリブレーションモード変更中に通信異常発生");
                }
            }

            // MEMO:キャリブレーション終了後はコミットを行わない。理由はコミット押下時にキャリモードを変更するため。

            Result = isCalibration;
        }

        /// <summary>
        /// 使用デバイス変更のハンドラ.
        /// </summary>
        public void SelectedDeviceChanged()
        {
            // Only logs a warning; HgController keeps the device captured in the constructor.
            ConetLog.Print(LogLevels.Warn, LogTypes.Application, "本ダイアログ表示中に選択デバイスは変更されない。");
        }

        /// <summary>
        /// The parameter's text goes through the FirstTarget setter, so an invalid value is
        /// rejected there rather than here.
        /// </summary>
        private void ExecuteSettingFirstTargetCommand(object obj)
        {
            FirstTarget = obj.ToString();
        }

        private void ExecuteSettingSecondTargetCommand(object obj)
        {
            SecondTarget = obj.ToString();
        }

        /// <summary>
        /// Runs in this order: validate, stop the timer so the slots cannot change, show the
        /// splash, write, report any failure, close the splash, close the dialog. The dialog closes
        /// whether or not the writes succeed; the outcome reaches ExitDialog only through
        /// isCalibration.
        /// </summary>
        private void ExecuteConfigurationCommand()
        {
            if (!ValidateCalibration())
            {
                return;
            }

            measuredValueUpdateTimer.Stop();
            ShowSplash.Invoke(Resources.MsgCalibrationRunning, null);

            // キャリブレーション操作
            isCalibration = DoCalibration();

            if (isCalibration == false)
            {
                ShowMessageDialog.Invoke(HgController.GetComErrorMessage(), MessageTypes.OK);
            }

            CloseSplash.Invoke();
            CloseDialogWindow();
        }

        /// <summary>
        /// Do Calibration.
        /// </summary>
        /// <returns></returns>
        private bool DoCalibration()
        {
            // Writes in a fixed order: the first reading, the first target, the second target, the
            // second reading, then WriteCalibrationPoint2. A true argument pairs with slot 0 and
            // FirstTarget, false with slot 1 and SecondTarget. The first failed write stops the
            // sequence, so no later values are sent.
            if (!HgController.WriteCalibrationMeasuredValue(true, double.Parse(MeasuredValue[0])))
            {
                return false;
            }

            if (!HgController.WriteCalibrationTargetValue(true, double.Parse(FirstTarget)))
            {
                return false;
            }

            if (!HgController.WriteCalibrationTargetValue(false, double.Parse(SecondTarget)))
            {
                return false;
            }

            if (!HgController.WriteCalibrationMeasuredValue(false, double.Parse(MeasuredValue[1])))
            {
                return false;
            }

            if (!HgController.WriteCalibrationPoint2())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only closes the window. isCalibration stays false, so ExitDialog still restores
        /// calibration mode.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            CloseDialogWindow();
        }

        /// <summary>
        /// Acts only in MeasureModes.Real and reads the slot's current fixed flag. Once a slot is
        /// fixed, the device's work insert direction is read: the first fixed slot records it, and
        /// a later fixed slot must match it or is unfixed with a message. A read failure also
        /// unfixes the slot.
        /// </summary>
        private void ExecuteMeasureValueFixedCommand(object measureValueNo)
        {
            if (HgController.Settings.MeasureMode != MeasureModes.Real)
            {
                return;
            }
            // Only "0" and "1" are valid, because the value indexes the two-element flag array.
            var no = byte.Parse(measureValueNo.ToString());

            if (isMeasuredValueFixed[no])
            {
                if (!HgController.ReadWorkInsertDirection())
                {
                    ShowMessageDialog(Resources.MsgWorkInsertDirectionGetError, MessageTypes.OK);
                    SetFixedMeasureValue(no, false);
                    return;
                }
                // Non means no direction has been recorded yet, so this slot becomes the reference
                // the other slot is compared with.
                if (tempFixedWorkInsertDirection == WorkInsertDirections.Non)
                {
                    tempFixedWorkInsertDirection = HgController.WorkInsertDirection;
                    return;
                }
                if (tempFixedWorkInsertDirection != HgController.WorkInsertDirection)
                {
                    ShowMessageDialog(Resources.MsgWorkInsertDirectionMismatch, MessageTypes.OK);
                    SetFixedMeasureValue(no, false);
                }
            }
            else
            {
                // refNo is the other slot: 0 maps to 1 and 1 maps to 0.
                byte refNo = 0;
                if (no == 0)
                {
                    refNo = 1;
                }

                // The recorded direction is cleared only when neither slot is fixed. If the other
                // slot is still held, its direction stays as the reference.
                if (!isMeasuredValueFixed[refNo])
                {
                    tempFixedWorkInsertDirection = WorkInsertDirections.Non;
                }
            }
        }

        /// <summary>
        /// 測定値を取得、設定する.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The data for System.Timers.Timer.Elapsed event.</param>
        private void MeasuredValueUpdateTimer_Elapsed(object sender, EventArgs e)
        {
            // The handler detaches itself for the whole tick and reattaches on every exit path.
            // Ticks that fire while a slow device read is still running find no handler and are
            // skipped, so reads never overlap.
            measuredValueUpdateTimer.Elapsed -= MeasuredValueUpdateTimer_Elapsed;

            if (IsFirstMeasuredValueFixed == false)
            {
                // A failed read logs and returns early, which also skips slot 1 on this tick.
                if (HgController.ReadNormalValue() == false)
                {
                    ConetLog.Print(LogLevels.Warn,
                        LogTypes.Application,
                        "[CalibrationSettingDialogVm][NormalValue1]GetError");

                    measuredValueUpdateTimer.Elapsed += MeasuredValueUpdateTimer_Elapsed;
                    return;
                }

                // Both slots are filled from the same NormalValue property after a fresh read;
                // only the fixed flags decide which slot changes.
                MeasuredValue[0] = HGController.MeasuredValueToString(HgController.NormalValue);

                // Invoke blocks the timer thread until the UI thread has set the flag. A slot
                // showing "------" is disabled, so it cannot be fixed.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (MeasuredValue[0] == "------")
                    {
                        IsMeasureValue1Enabled = false;
                    }
                    else
                    {
                        IsMeasureValue1Enabled = true;
                    }
                }));
            }

            if (IsSecondMeasuredValueFixed == false)
            {
                if (HgController.ReadNormalValue() == false)
                {
                    ConetLog.Print(LogLevels.Warn,
                        LogTypes.Application,
                        "[CalibrationSettingDialogVm][NormalValue2]GetError");

                    measuredValueUpdateTimer.Elapsed += MeasuredValueUpdateTimer_Elapsed;
                    return;
                }

                MeasuredValue[1] = HGController.MeasuredValueToString(HgController.NormalValue);

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (MeasuredValue[1] == "------")
                    {
                        IsMeasureValue2Enabled = false;
                    }
                    else
                    {
                        IsMeasureValue2Enabled = true;
                    }
                }));
            }
            else
            {
                // While slot 1 is fixed, its enabled flag is not recomputed, only re-announced to
                // the view.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    OnPropertyChanged(() => IsMeasureValue2Enabled);
                }));
            }

            measuredValueUpdateTimer.Elapsed += MeasuredValueUpdateTimer_Elapsed;
        }

        /// <summary>
        /// Any index other than 0 means the second slot. Going through the properties makes the
        /// view see the slot being unfixed.
        /// </summary>
        private void SetFixedMeasureValue(int index, bool value)
        {
            if (index == 0)
            {
                IsFirstMeasuredValueFixed = value;
            }
            else
            {
                IsSecondMeasuredValueFixed = value;
            }
        }

        /// <summary>
        /// Validate calibration parameter.
        /// </summary>
        /// <returns></returns>
        bool ValidateCalibration()
        {
            double firstTargetValue = double.Parse(FirstTarget);
            double secondTargetValue = double.Parse(SecondTarget);
            // A reading of "------" cannot be parsed, and the check then fails without a message.
            // The enabled flags set in the timer handler are what keep such a reading from being
            // fixed.
            double firstMeasureValue;
            double secondMeasureValue;
            if (!double.TryParse(MeasuredValue[0], out firstMeasureValue) || !double.TryParse(MeasuredValue[1], out secondMeasureValue))
            {
                return false;
            }

            // 測定値が重複していないことの検査
            if (MeasuredValue[0] == MeasuredValue[1])
            {
                ShowMessageDialog.Invoke(Resources.MsgCalibrationMeasureValueDuplicate, MessageTypes.OK);
                return false;
            }

            // 測定値と目標値のSignチェック
            if (Math.Sign(firstTargetValue) != 0 && Math.Sign(firstMeasureValue) != 0 && Math.Sign(firstMeasureValue) != Math.Sign(firstTargetValue))
            {
                ShowMessageDialog.Invoke(Resources.MsgCalibrationSignMismatch, MessageTypes.OK);
                return false;
            }

            if (Math.Sign(secondTargetValue) != 0 && Math.Sign(secondMeasureValue) != 0 && Math.Sign(secondMeasureValue) != Math.Sign(secondTargetValue))
            {
                ShowMessageDialog.Invoke(Resources.MsgCalibrationSignMismatch, MessageTypes.OK);
                return false;
            }

            // 目標値と測定値の差分が2倍以下か
            // Span = (目標２-目標１) / (測定値２-測定値１)              
            double span = (secondTargetValue - firstTargetValue) / (secondMeasureValue - firstMeasureValue);
            // Example: with targets 0 and 100 and readings 10 and 60, span = 100 / 50 = 2 and
            // passes, since 2 is allowed. Readings 10 and 40 give 100 / 30 ≈ 3.33, which is
            // rejected. A negative span means targets and readings are ordered in opposite
            // directions.
            if ((span <= 0) || (span > 2))
            {
                ShowMessageDialog.Invoke(Resources.MsgCalibrationSpanOverflow, MessageTypes.OK);
                return false;
            }

            // 表示シフト量が±200以内に収まるか
            // 表示シフト量　Shift = (目標１×測定値２-目標２×測定値１) / (測定値２-測定値１)
            double shift = (firstTargetValue * secondMeasureValue - secondTargetValue * firstMeasureValue)
                            / (secondMeasureValue - firstMeasureValue);
            // With the same example (targets 0 and 100, readings 10 and 60), shift = (0 × 60 − 100
            // × 10) / 50 = −20, which is inside the limit. Check: 2 × 10 − 20 = 0 and 2 × 60 − 20
            // = 100.
            if ((shift < -199.999) || (shift > 199.999))
            {
                ShowMessageDialog.Invoke(Resources.MsgCalibrationShiftOverflow, MessageTypes.OK);
                return false;
            }

            return true;
        }

        /// <summary>
        /// エラーポーリング処理.
        /// </summary>
        /// <param name="sender">EventHandler.</param>
        /// <param name="pollingEventArgs">pollingEventArgs.</param>
        private void ErrorPollingHander(object sender, PollingEventArgs pollingEventArgs)
        {
            //エラー発生の有無を確認しない場合はスキップ
            if ((HgController.ConnectionState == ConnectionStatus.Connected) && (HgController.ErrorCount == 0))
            {
                // A connected device with no errors leaves the dialog open; this check runs on
                // every slow polling event while the handler is attached.
                return;
            }

            // A disconnect or any nonzero error count shows the error message and closes the
            // dialog, both on the UI thread, because the polling event arrives from outside it.
            Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    //エラー発生を確認した場合は終了
                    ShowMessageDialog.Invoke(Resources.MsgDialogError, MessageTypes.OK);
                    CloseDialogWindow();
                })
                );
        }


        #endregion Functions

        #region Fields

        /// <summary>
        /// Index 0 and 1 match the MeasuredValue slots. The flags are written by the view and read
        /// by the timer thread.
        /// </summary>
        readonly bool[] isMeasuredValueFixed = new bool[2];

        /// <summary>
        /// Both start enabled, so the fix controls are usable before the first tick.
        /// </summary>
        bool isMeasureValue1Enabled = true;
        bool isMeasureValue2Enabled = true;

        /// <summary>
        /// The work insert direction recorded when the first slot was fixed in Real mode. Non means
        /// nothing is recorded.
        /// </summary>
        WorkInsertDirections tempFixedWorkInsertDirection = WorkInsertDirections.Non;

        #endregion
    }
}
