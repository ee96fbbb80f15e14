/*
 * Drives the monitor tab for one HL-G2 or HG controller. Two polling subscriptions keep the view
 * current: the fast one reads the received waveform and IO state, and the slow one reads the HL-G2
 * laser and timing-input status. A four-state machine (Stop, Logging, LoggingPause,
 * LoggingMaxPause) controls recording of measured values. Starting switches polling off and starts
 * a timer at the sampling cycle. Each timer tick reads logged values from the controller, and for
 * HL-G2 appends the new entries to LoggingItems. UpdateState is the single place that starts or
 * stops the timer, toggles the main window's logging mask, and refreshes the command enablement.
 * The remaining commands send laser, timing-input and reset requests to the HL-G2 in the
 * background, or export captures and waveform data.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using AldaTia.Logs;
using CommonUI.Utilities.Helpers;
using Microsoft.Win32;
using Solriro.Models;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.UserControls.MeasuredValueGraph;
using BelriNor.ViewModel.Items;

namespace BelriNor.ViewModel.Pages
{
    /// <summary>
    /// コントローラー(HL-G2コントローラー、HGコントローラー)1台の監視タブのViewModel
    /// </summary>
    public class ControllerMonitorTabPageVm : ViewModelBase, IPageVm
    {
        #region フィールド

        /// <summary>
        /// 計測値グラフロギングタイマー
        /// </summary>
        private readonly Timer measuredValueLoggingTimer = new Timer();

        /// <summary>
        /// 現在の画面状態
        /// </summary>
        private StateFlag currentState = StateFlag.Stop;

        /// <summary>
        /// ボタンを連続でクリックする対策用のフラグ
        /// </summary>
        private bool isButtonClicked;

        /// <summary>
        /// タイミング入力状態
        /// </summary>
        private bool isTriggerInput;

        #endregion

        #region イベント

        /// <summary>
        /// HL-G2計測値グラフ背景更新イベント
        /// </summary>
        public event Action<AnnotationEventArgs> HLGMeasuredValueGraphBackgroundUpdated;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ControllerMonitorTabPageVm()
        {
            // Start also resumes a paused recording, because the HG graph has no restart button.
            this.MeasuredValueGraphStartCommand = new DelegateCommand(this.ExecuteStartCommand, () => this.currentState == StateFlag.Stop || this.currentState == StateFlag.LoggingPause);
            // Restart runs the same path as Start, so data is kept, and is offered only while
            // paused.
            this.MeasuredValueGraphReStartCommand = new DelegateCommand(() => this.MeasuredValueGraphStartCommand.Execute(null), () => this.currentState == StateFlag.LoggingPause);
            // Pausing only stops the timer. Polling stays disabled, so the waveform graph remains
            // frozen while paused.
            this.MeasuredValueGraphPauseCommand = new DelegateCommand(() => this.UpdateState(StateFlag.LoggingPause), () => this.currentState == StateFlag.Logging);
            // Stop is offered only from a paused state, so a running recording must be paused
            // before it can be stopped.
            this.MeasuredValueGraphStopCommand = new DelegateCommand(this.ExecuteStopCommand, () => this.currentState == StateFlag.LoggingPause || this.currentState == StateFlag.LoggingMaxPause);
            // The null-conditional makes the slider commands do nothing on an HG controller.
            this.StartSliderDragCommand = new DelegateCommand(() => this.HlgController?.MeasuredValueGraphStartSliderDrag());
            this.CompletedSliderDragCommand = new DelegateCommand(() => this.HlgController?.MeasuredValueGraphCompletedSliderDrag());
            this.ImageOutputCommand = new DelegateCommand(this.ExecuteImageOutputCommand);
            this.RecieveWaveCSVOutputCommand = new DelegateCommand(this.ExecuteWaveCSVOutputCommand);
            this.LaserSwitchCommand = new DelegateCommand(this.ExecuteLaserSwitchCommand);
            this.InputCommand = new DelegateCommand(this.ExecuteInputCommand);
            this.ResetCommand = new DelegateCommand(this.ExecuteResetCommand);

            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the handler
            // sends its UI work through the dispatcher.
            this.measuredValueLoggingTimer.Elapsed += this.MeasuredValueLoggingTimer_Elapsed;
        }

        #endregion

        #region コマンド

        /// <summary>
        /// 計測値グラフ記録開始ボタンコマンド
        /// </summary>
        public DelegateCommand MeasuredValueGraphStartCommand { get; private set; }

        /// <summary>
        /// 計測値グラフ記録再開ボタンコマンド
        /// </summary>
        public DelegateCommand MeasuredValueGraphReStartCommand { get; private set; }

        /// <summary>
        /// 計測値グラフ記録一時停止ボタンコマンド
        /// </summary>
        public DelegateCommand MeasuredValueGraphPauseCommand { get; private set; }

        /// <summary>
        /// 計測値グラフ記録停止ボタンコマンド
        /// </summary>
        public DelegateCommand MeasuredValueGraphStopCommand { get; private set; }

        /// <summary>
        /// 計測値グラフのスライダーのドラッグが開始された際のコマンド
        /// </summary>
        public DelegateCommand StartSliderDragCommand { get; private set; }

        /// <summary>
        /// 計測値グラフのスライダーのドラッグが完了した際のコマンド
        /// </summary>
        public DelegateCommand CompletedSliderDragCommand { get; private set; }

        /// <summary>
        /// グラフ画像出力キャプチャコマンド(パラメータはキャプチャするVisual)
        /// </summary>
        public DelegateCommand ImageOutputCommand { get; private set; }

        /// <summary>
        /// 受光波形グラフCSVデータ出力コマンド
        /// </summary>
        public DelegateCommand RecieveWaveCSVOutputCommand { get; private set; }

        /// <summary>
        /// レーザ投光切替コマンド
        /// </summary>
        public DelegateCommand LaserSwitchCommand { get; private set; }

        /// <summary>
        /// タイミング入力ボタンコマンド
        /// </summary>
        public DelegateCommand InputCommand { get; private set; }

        /// <summary>
        /// 測定値リセットコマンド
        /// </summary>
        public DelegateCommand ResetCommand { get; private set; }

        #endregion

        #region プロパティ

        /// <summary>
        /// 選択中のデバイス
        /// </summary>
        public ConetDevice ConetDevice { get; private set; }

        /// <summary>
        /// 選択中のHL-G2コントローラー(HL-G2以外はnull)
        /// </summary>
        public HLGController HlgController => this.ConetDevice as HLGController;

        /// <summary>
        /// 選択中のHGコントローラー(HG以外はnull)
        /// </summary>
        public HGController HgController => this.ConetDevice as HGController;

        /// <summary>
        /// HL-G2コントローラーを表示しているか
        /// </summary>
        public bool IsHLGController => this.HlgController != null;

        /// <summary>
        /// HGコントローラーを表示しているか
        /// </summary>
        public bool IsHGController => this.HgController != null;

        /// <summary>
        /// 監視アイテム(モニタマスク、受光波形の表示状態)
        /// </summary>
        public MultiMonitorItem MonitorItem { get; private set; }

        /// <summary>
        /// HL-G2計測値グラフに記録済みのロギングデータ
        /// </summary>
        public ObservableCollection<MeasuredValueLoggingData> LoggingItems { get; } = new ObservableCollection<MeasuredValueLoggingData>();

        /// <summary>
        /// サンプリング周期を取得・設定
        /// </summary>
        public int SamplingCycle
        {
            get
            {
                // The value lives in AppManager, so it is shared rather than held per page.
                return AppManager.Instance.SamplingCycle;
            }
            set
            {
                // Setting the same value again does nothing, so logged data is not cleared.
                if (AppManager.Instance.SamplingCycle != value)
                {
                    AppManager.Instance.SamplingCycle = value;
                    this.OnPropertyChanged(() => this.SamplingCycle);
                    // The error flag is derived from the cycle, so it is re-announced together
                    // with it.
                    this.OnPropertyChanged(() => this.IsSamplingCycleError);

                    // Values logged at the old cycle are discarded.
                    this.HlgController?.ClearLoggingValue();
                    this.HgController?.ClearLoggingValue();
                    // LoggingItems mirrors the controller's logging list by index, so it is
                    // cleared along with the controllers to keep the two aligned.
                    this.LoggingItems.Clear();
                }
            }
        }

        /// <summary>
        /// サンプリング周期上限値
        /// </summary>
        public int SamplingCycleMaximum => 400;

        /// <summary>
        /// サンプリング周期下限値
        /// </summary>
        public int SamplingCycleMinimum => 10;

        /// <summary>
        /// サンプリング周期が変更可能か
        /// </summary>
        public bool IsSamplingCycleEnabled => this.currentState == StateFlag.Stop;

        /// <summary>
        /// サンプリング周期がエラーか(10ms単位でない)
        /// </summary>
        public bool IsSamplingCycleError => (this.SamplingCycle % 10) != 0;

        /// <summary>
        /// タイミング入力状態
        /// </summary>
        public bool IsTriggerInput
        {
            get
            {
                return this.isTriggerInput;
            }
            private set
            {
                // This can be set from the slow polling thread (ReadStatusFunc) as well as from
                // the UI thread (ExecuteInputCommand).
                this.isTriggerInput = value;
                this.OnPropertyChanged(() => this.IsTriggerInput);
            }
        }

        #endregion

        #region IPageVm実装

        /// <summary>
        /// ページに入場時に行う処理
        /// </summary>
        public void EnterPage()
        {
            // The assert only logs. A null device simply leaves every controller-specific path
            // idle.
            ConetLog.Assert(AppManager.Instance.SelectedDevice != null, LogTypes.Application, "設計上ここには来ない。");

            this.ConetDevice = AppManager.Instance.SelectedDevice;
            // A fresh monitor item is built on every entry, bound to the device selected now.
            this.MonitorItem = new MultiMonitorItem(this.ConetDevice);

            if (this.HlgController != null)
            {
                // Removing before adding keeps a single subscription across repeated entries.
                this.HlgController.EventMeasuredValueGraphBackgroundUpdated -= this.OnMeasuredValueGraphBackgroundUpdated;
                this.HlgController.EventMeasuredValueGraphBackgroundUpdated += this.OnMeasuredValueGraphBackgroundUpdated;
                this.HlgController.ClearLoggingValue();
            }

            // 受光波形、IO情報の更新(Fast)とレーザ投光・タイミング入力状態の更新(Slow)を登録する
            PollingManager.Instance.EventFast -= this.ReceivedWaveFunc;
            PollingManager.Instance.EventFast += this.ReceivedWaveFunc;
            PollingManager.Instance.EventSlow -= this.ReadStatusFunc;
            PollingManager.Instance.EventSlow += this.ReadStatusFunc;

            // The device changes on entry, so every derived property (controller casts, visibility
            // flags, monitor item) is announced at once.
            this.RaiseAllPropertyChanged();

            // Clearing after the controller is notified makes the HL-G2 graph restart from it.
            this.LoggingItems.Clear();
        }

        /// <summary>
        /// ページ退場時に行う処理
        /// </summary>
        /// <returns>常にtrue</returns>
        public bool ExitPage()
        {
            // Leaving the page stops recording and returns to waveform polling.
            PollingManager.Instance.IsEnabled = true;
            // Moving to Stop stops the timer and hides the logging mask. It does nothing if the
            // state is already Stop.
            this.UpdateState(StateFlag.Stop);

            // Both polling handlers are detached so no reads run for a page that is not shown.
            PollingManager.Instance.EventFast -= this.ReceivedWaveFunc;
            PollingManager.Instance.EventSlow -= this.ReadStatusFunc;

            // The background event is detached only here, on the HL-G2 path, matching where it was
            // attached.
            if (this.HlgController != null)
            {
                this.HlgController.EventMeasuredValueGraphBackgroundUpdated -= this.OnMeasuredValueGraphBackgroundUpdated;
            }

            return true;
        }

        #endregion

        #region ポーリング

        /// <summary>
        /// 受光波形、IO情報を読み込み、表示を更新する
        /// </summary>
        private void ReceivedWaveFunc(object sender, PollingEventArgs arg)
        {
            // The controllers and monitor item are copied into locals so one tick uses a
            // consistent set even if EnterPage swaps them.
            var hlgController = this.HlgController;
            var hgController = this.HgController;
            var item = this.MonitorItem;

            // Ticks are ignored when polling is not running or the device is offline.
            if (!arg.Running || this.ConetDevice == null || !this.ConetDevice.IsOnline)
            {
                return;
            }

            // A failed read is only logged, and the view is still notified. It then shows whatever
            // the controller already holds.
            if (hlgController != null)
            {
                if (!hlgController.ReadRecievedWave())
                {
                    ConetLog.Print(LogLevels.Warn, LogTypes.Application, "HLG2モニタ画面で受光波形の読み込みに失敗しました。");
                }

                if (!hlgController.ReadIoIndicator())
                {
                    ConetLog.Print(LogLevels.Warn, LogTypes.Application, "HLG2モニタ画面でIO情報の読み込みに失敗しました。");
                }

                // Dispatcher.Invoke is synchronous, so the polling thread waits until the view has
                // taken the update.
                Application.Current.Dispatcher.Invoke(() => item.NotifyUpdateForHlg());
            }
            else if (hgController != null)
            {
                if (!hgController.ReadRecievedWave())
                {
                    ConetLog.Print(LogLevels.Warn, LogTypes.Application, "HGTモニタ画面で受光波形の読み込みに失敗しました。");
                }

                // Only the HG path also reads a reference waveform.
                if (!hgController.ReadReferenceWave())
                {
                    ConetLog.Print(LogLevels.Warn, LogTypes.Application, "HGTモニタ画面で基準波形の読み込みに失敗しました。");
                }

                if (!hgController.ReadIoIndicator())
                {
                    ConetLog.Print(LogLevels.Warn, LogTypes.Application, "HGTモニタ画面でIO情報の読み込みに失敗しました。");
                }

                Application.Current.Dispatcher.Invoke(() => item.NotifyUpdateForHg());
            }
        }

        /// <summary>
        /// HL-G2のレーザ投光状態とタイミング入力状態を読み込む
        /// </summary>
        private void ReadStatusFunc(object sender, PollingEventArgs arg)
        {
            // Status reading applies only to HL-G2. On an HG controller, or offline, the tick does
            // nothing.
            var controller = this.HlgController;
            if (!arg.Running || controller == null || !controller.IsOnline)
            {
                return;
            }

            controller.ReadLaserStatus();
            // Timing-input state read from the device overwrites the local flag on every slow
            // tick.
            this.IsTriggerInput = controller.ReadTimingInput();
        }

        /// <summary>
        /// コントローラーの計測値グラフ背景更新をビューへ伝える
        /// </summary>
        private void OnMeasuredValueGraphBackgroundUpdated(object sender, AnnotationEventArgs e)
        {
            this.HLGMeasuredValueGraphBackgroundUpdated?.Invoke(e);
        }

        #endregion

        #region コマンドメソッド

        /// <summary>
        /// 計測値グラフの記録開始(一時停止中は再開)コマンド実行
        /// </summary>
        private async void ExecuteStartCommand()
        {
            // The handler is async void and yields while waiting. A second click during that wait
            // sees the flag and returns.
            if (this.isButtonClicked)
            {
                return;
            }

            this.isButtonClicked = true;

            try
            {
                // The cycle must be a multiple of 10 ms. For example, 25 gives 25 % 10 = 5 and
                // shows a warning, while 30 passes.
                if (this.IsSamplingCycleError)
                {
                    ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgHLGMonitorSamplingCycleError, MessageTypes.Warning);
                    return;
                }

                // 受光波形グラフの更新を停止し、ポーリングの停止を待つ
                PollingManager.Instance.IsEnabled = false;
                // The loop keeps reasserting IsEnabled=false and checks every 50 ms until polling
                // reports it is no longer running. After 60 s it logs a warning and carries on
                // starting anyway.
                var timeoutWatcher = Stopwatch.StartNew();
                while (PollingManager.Instance.IsRunning)
                {
                    PollingManager.Instance.IsEnabled = false;

                    if (timeoutWatcher.ElapsedMilliseconds > 60000)
                    {
                        ConetLog.Print(LogLevels.Warn, LogTypes.Application, "(ControllerMonitorTabPageVm.ExecuteStartCommand) Polling停止待ち タイムアウト発生");
                        break;
                    }

                    await Task.Delay(50);
                }

                // キレイな状態から始めるため、停止からの開始時のみ初期化する。
                if (this.currentState == StateFlag.Stop)
                {
                    // Starting from LoggingPause skips this block, so the data recorded so far is
                    // kept and logging resumes after it.
                    this.HlgController?.ClearLoggingValue();
                    this.HgController?.ClearLoggingValue();
                    this.LoggingItems.Clear();
                }

                if (this.HlgController != null)
                {
                    // The timestamp is reset on every start, including a resume from pause.
                    this.HlgController.LoggingDatetime = DateTime.Now;
                }

                // Entering Logging sets the timer interval from the sampling cycle and starts it.
                this.UpdateState(StateFlag.Logging);
            }
            finally
            {
                // The finally block clears the guard on every exit, including the early return
                // after a sampling-cycle warning.
                this.isButtonClicked = false;
            }
        }

        /// <summary>
        /// 計測値グラフの記録停止コマンド実行
        /// </summary>
        private async void ExecuteStopCommand()
        {
            if (this.isButtonClicked)
            {
                return;
            }

            this.isButtonClicked = true;

            try
            {
                // 記録したデータは停止すると参照できなくなるため確認する
                var result = ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowWarningDialog(Resources.MsgHLGLoggingStop, MessageTypes.YesNo);
                // Only an explicit No cancels. Any other result continues with the stop.
                if (result == MessageBoxResult.No)
                {
                    return;
                }

                PollingManager.Instance.IsEnabled = true;   // 受光波形グラフの更新を再開する
                // The state changes first so the timer stops before the data is cleared.
                this.UpdateState(StateFlag.Stop);

                // Lets a timer tick still in progress finish before the data is cleared.
                await Task.Delay(100);

                // The HL-G2, HG and view lists are cleared together so the index mirror used by
                // the timer handler starts empty.
                this.HlgController?.ClearLoggingValue();
                this.HgController?.ClearLoggingValue();
                this.LoggingItems.Clear();
            }
            finally
            {
                this.isButtonClicked = false;
            }
        }

        /// <summary>
        /// サンプリング周期で計測値を記録する
        /// </summary>
        private void MeasuredValueLoggingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The controllers are copied into locals so the tick uses one device throughout, even
            // if the page changes the selection.
            var hlgController = this.HlgController;
            var hgController = this.HgController;

            // Serializes overlapping ticks.
            lock (this.measuredValueLoggingTimer)
            {
                // This starts as Continue, so a tick with neither controller never triggers the
                // buffer-full pause.
                var status = LoggingStatus.Continue;

                if (hlgController != null)
                {
                    // しきい値とバンクは記録データに残すため、計測値より先に読む
                    hlgController.ReadThresholdLogging();
                    // These reads come before ReadLoggingValue so the threshold and bank values
                    // are stored with the measured value they accompany.
                    hlgController.ReadBankNumberLogging();
                    status = hlgController.ReadLoggingValue();
                    hlgController.ReadIoIndicatorLogging();

                    // 新たに記録されたデータをグラフへ追加する
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Only entries not yet shown are appended, from the current count up to
                        // LoggingIndex. For example, Count 5 and LoggingIndex 8 add entries 5, 6
                        // and 7.
                        for (int i = this.LoggingItems.Count; i < hlgController.LoggingIndex; i++)
                        {
                            this.LoggingItems.Add(hlgController.LoggingDataList[i]);
                        }
                    });
                }
                else if (hgController != null)
                {
                    // The HG path only reads values. It adds nothing to LoggingItems.
                    status = hgController.ReadLoggingValue();
                }

                // 計測値(最大値)まで記録すると一時停止し、メッセージを表示する。
                if (status == LoggingStatus.DataMax)
                {
                    // UpdateState touches the main window and command state, so it runs on the UI
                    // thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Polling is turned back on so the waveform graph updates again while
                        // paused at the limit.
                        PollingManager.Instance.IsEnabled = true;
                        // From LoggingMaxPause, Start and Restart are not offered; only Stop is.
                        this.UpdateState(StateFlag.LoggingMaxPause);
                        ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgHLGLoggingBufferFull, MessageTypes.Warning);
                    });
                }
            }
        }

        /// <summary>
        /// グラフキャプチャを出力
        /// </summary>
        /// <param name="parameter">キャプチャするVisual</param>
        private void ExecuteImageOutputCommand(object parameter)
        {
            try
            {
                // Any failure in capturing or saving the Visual is logged and reported with the
                // save-failure message.
                VisualCaptureHelper.SaveCapture(VisualCaptureHelper.GetCapture(parameter as Visual));
            }
            catch (Exception e)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.Application, e.Message);
                ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgFileSaveFailure, MessageTypes.Warning);  // ファイルの保存に失敗しました。
            }
        }

        /// <summary>
        /// HL-G2の受光波形データをEXCEL/CSVで出力
        /// </summary>
        private void ExecuteWaveCSVOutputCommand()
        {
            var saveFileDialog = new SaveFileDialog()
            {
                Filter = Resources.OtherFileDialogXLSXFilter + "|" + Resources.OtherFileDialogCSVFilter
            };

            // On an HG controller this returns before the dialog is shown, so nothing is offered
            // to save.
            if (this.HlgController == null || saveFileDialog.ShowDialog() != true)
            {
                return;
            }

            // The extension is compared case-sensitively. Only exactly ".xlsx" goes to Excel
            // output, and everything else is written as CSV.
            bool result = Path.GetExtension(saveFileDialog.FileName) == ".xlsx"
                ? this.HlgController.OutputRecievedValueExcelData(saveFileDialog.FileName)
                : this.HlgController.OutputRecievedValueCsvData(saveFileDialog.FileName);

            if (!result)
            {
                ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgFileSaveFailure, MessageTypes.Warning);  // ファイルの保存に失敗しました。
            }
        }

        /// <summary>
        /// レーザ投光の開始・停止を切り替える
        /// </summary>
        private async void ExecuteLaserSwitchCommand()
        {
            var controller = this.HlgController;
            if (controller == null)
            {
                return;
            }

            // The device calls run off the UI thread. The command stops the laser if it is running
            // and starts it otherwise, then re-reads the status. Because of &&, a failed start or
            // stop skips the status read, and either failure gives false.
            bool result = await Task.Run(() => (controller.IsLaserStart ? controller.StopLaser() : controller.StartLaser()) && controller.ReadLaserStatus());
            if (!result)
            {
                ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(controller.GetComErrorMessage(), MessageTypes.Error);
            }
        }

        /// <summary>
        /// タイミング入力を切り替える
        /// </summary>
        private async void ExecuteInputCommand()
        {
            var controller = this.HlgController;
            if (controller == null)
            {
                return;
            }

            // The requested state is the inverse of the last known state. The local flag changes
            // only after the write succeeds.
            bool input = !this.IsTriggerInput;
            if (await Task.Run(() => controller.WriteTimingInput(input)))
            {
                this.IsTriggerInput = input;
            }
            else
            {
                ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(controller.GetComErrorMessage(), MessageTypes.Error);
            }
        }

        /// <summary>
        /// 測定値リセットを行う
        /// </summary>
        private async void ExecuteResetCommand()
        {
            var controller = this.HlgController;
            if (controller == null)
            {
                return;
            }

            // The reset is sent in the background, and only a failure is reported to the user.
            if (!await Task.Run(() => controller.WriteMeasuredValueReset()))
            {
                ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(controller.GetComErrorMessage(), MessageTypes.Error);
            }
        }

        #endregion

        #region その他のメソッド

        /// <summary>
        /// 画面状態の更新
        /// </summary>
        /// <param name="newState">新しい状態</param>
        private void UpdateState(StateFlag newState)
        {
            // Moving to the current state is ignored, so an already running timer is not restarted
            // and the commands are not re-evaluated.
            if (this.currentState == newState)
            {
                return;
            }

            if (newState == StateFlag.Logging)
            {
                // Timer.Interval is in milliseconds, so a sampling cycle of 100 gives a tick every
                // 100 ms.
                this.measuredValueLoggingTimer.Interval = this.SamplingCycle;
                this.measuredValueLoggingTimer.Start();
            }
            else
            {
                this.measuredValueLoggingTimer.Stop();
            }

            // 記録中は他の画面操作を止めるオーバーレイを表示する
            ((MainWindowVm)Application.Current.MainWindow.DataContext).IsVisibleLoggingMask = newState != StateFlag.Stop;

            // The state is stored before the CanExecute refresh so every command predicate sees
            // the new value.
            this.currentState = newState;

            this.MeasuredValueGraphStartCommand.RaiseCanExecuteChanged();
            this.MeasuredValueGraphReStartCommand.RaiseCanExecuteChanged();
            this.MeasuredValueGraphPauseCommand.RaiseCanExecuteChanged();
            this.MeasuredValueGraphStopCommand.RaiseCanExecuteChanged();
            // The sampling cycle can be edited only in Stop, so its enabled flag is re-announced
            // on every transition.
            this.OnPropertyChanged(() => this.IsSamplingCycleEnabled);
        }

        /// <summary>
        /// 画面状態フラグ
        /// </summary>
        private enum StateFlag
        {
            /// <summary>
            /// 停止中
            /// </summary>
            Stop = 0,

            /// <summary>
            /// 計測中
            /// </summary>
            Logging,

            /// <summary>
            /// 計測一時停止中
            /// </summary>
            LoggingPause,

            /// <summary>
            /// 計測(最大値)一時停止中
            /// </summary>
            LoggingMaxPause
        }

        #endregion
    }
}
