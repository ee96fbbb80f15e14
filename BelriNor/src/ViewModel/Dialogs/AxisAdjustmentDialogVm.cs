/*
 * Runs the optical-axis adjustment dialog for the selected HG controller. The constructor clears
 * the controller's reference wave, edges and arrow peaks. EnterDialog subscribes to slow error
 * polling and starts a 200 ms timer; each tick reads adjustment data and re-checks whether the
 * finish button may run. The finish command stops the timer, registers the reference wave on a
 * background task, reports the outcome and closes the window. ExitDialog undoes the polling and
 * colour changes and, unless registration succeeded or an error forced the close, switches the
 * device out of adjustment mode. The two flags must be set before CloseDialogWindow is invoked,
 * because ExitDialog reads them to choose its path.
 */
using System;
using System.Timers;
using System.Windows;
using AldaTia.Logs;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using static Solriro.Types.ConetEnums;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Drivers.HGT.Command;
using System.Threading.Tasks;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// 光軸調整を行うダイアログのVM
    /// </summary>
    public class AxisAdjustmentDialogVm : IDialogVm
    {
        /// <summary>
        /// グラフの更新周期の定義
        /// </summary>
        private const int RecievedWaveGraphUpdateTimerIntarval = 200;


        /// <summary>
        /// HGコントローラのクラスオブジェクト
        /// </summary>
        public HGController HgController { get; private set; }
        
        /// <summary>
        /// キャンセルボタンクリック時のコマンド
        /// </summary>
        public DelegateCommand CancelCommand { get; private set; }
        
        /// <summary>
        /// 調整終了（基準波形登録）ボタンクリック時のコマンド
        /// </summary>
        public DelegateCommand WriteReferenceWaveCommand { get; private set; }

        #region IDialogVmメンバ

        /// <summary>
        /// ダイアログのウインドウを閉じるときのデリゲート
        /// </summary>
        public Action CloseDialogWindow { get; set; }

        /// <summary>
        /// ダイアログを表示するデリゲート
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        /// <summary>
        /// 警告ダイアログを表示するデリゲート
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }

        /// <summary>
        /// スプラッシュを表示するデリゲート
        /// </summary>
        public Action<string, Action> ShowSplash { get; set; }

        /// <summary>
        /// スプラッシュを閉じるデリゲート
        /// </summary>
        public Action CloseSplash { get; set; }

        /// <summary>
        /// スプラッシュの閉じる処理が終了するまで待つデリゲート
        /// </summary>
        public Func<Task> WaitSplash { get; set; }

        /// <summary>
        /// ダイアログを表示するデリゲート
        /// </summary>
        public Action<IDialogVm> ShowDialogWindow { get; set; }
        #endregion

        /// <summary>
        /// 受光波形表示グラフの更新タイマー
        /// </summary>
        private readonly Timer graphUpdateTimer;

        /// <summary>
        /// 基準波形登録済みか
        /// </summary>
        private bool isReferenceWaveRegisterd;

        /// <summary>
        /// 強制的に終了するか
        /// </summary>
        private bool isCloseForce;


        /// <summary>
        /// ViewModel
        /// </summary>
        public AxisAdjustmentDialogVm()
        {
            // Cancel only closes the window; leaving adjustment mode is left to ExitDialog, which
            // finds neither flag set and so sends the mode restore.
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
            // The finish button's enabled state is re-queried on every timer tick through
            // RaiseCanExecuteChanged.
            WriteReferenceWaveCommand = new DelegateCommand(ExecuteWriteReferenceWaveCommandAsync, CanExecuteWriteReferenceWaveCommand);

            // The timer is not started here; EnterDialog starts it, and its Enabled state later
            // also keeps registration from running twice.
            graphUpdateTimer = new Timer(RecievedWaveGraphUpdateTimerIntarval);
            graphUpdateTimer.Elapsed += GraphUpdateTimer_Elapsed;

            // The cast requires the selected device to be an HGController; any other type throws
            // InvalidCastException here.
            HgController = (HGController)AppManager.Instance.SelectedDevice;

            // 発光側にオレンジの線を表示させないため、基準波形を消す
            HgController.ReferenceWave.Clear();
            HgController.RecievedWaveEdges.Clear();

            // 全矢印のピーク位置を初期化しておく
            foreach (var arrow in HgController.RecievedWaveArrows)
            {
                arrow.ClearPoint();
            }
        }

        /// <summary>
        /// モードが登録完了になるか、キャンセルが押された時にダイアログが閉じます。
        /// </summary>
        public void EnterDialog()
        {
            // エラー情報をポーリングする対象にする
            PollingManager.Instance.ReadDeviceErrorAndAlarm++;
            // The counter increment and the subscription are paired with the decrement and
            // unsubscription at the start of ExitDialog.
            PollingManager.Instance.EventSlow += ErrorPollingHander;

            // 基準波形と受光波形のグラフの色を変更する
            HgController.IsChangeColorRecievedWaveGraph = true;

            // 受光波形表示グラフの更新タイマーを開始する
            graphUpdateTimer.Start();
        }

        /// <summary>
        /// ダイアログハンドラー
        /// </summary>
        public async void ExitDialog()
        {
            // エラー情報をポーリングする対象から外す
            PollingManager.Instance.ReadDeviceErrorAndAlarm--;
            // This must mirror EnterDialog exactly, or the polling counter stays raised and
            // ErrorPollingHander keeps being called after the dialog has gone.
            PollingManager.Instance.EventSlow -= ErrorPollingHander;

            // 受光波形のグラフの色を通常のものに戻す
            HgController.IsChangeColorRecievedWaveGraph = false;

            // When the timer is already stopped and registration has succeeded, the mode restore
            // below is skipped.
            if (graphUpdateTimer.Enabled == false && isReferenceWaveRegisterd)
            {
                // 本ダイアログでは、必ずタイマーが動いていいるはず。
                ConetLog.Print(LogLevels.Error, LogTypes.View, "本ページでは、必ずタイマーが動いていいるはず。");
                return;
            }
            // Stopping here ends the periodic adjustment-data reads before the mode restore below
            // is sent.
            graphUpdateTimer.Stop();

            // The restore runs only when neither flag is set, as after Cancel; after a forced
            // close from an error poll, no command is sent.
            if (!(isReferenceWaveRegisterd || isCloseForce))
            {
                // 戻り処理を行う
                bool isCommSuccessed = false;
                // When the device is not connected, no command is sent and isCommSuccessed stays
                // false, so the communication error message is shown.
                if (HgController.ConnectionState == ConnectionStatus.Connected)
                {
                    ShowSplash.Invoke(Properties.Resources.MsgOpticalAxisAdjustmentLeave,null);

                    // The blocking mode write runs on the thread pool so the UI thread stays free
                    // while the splash is shown; the command result detail is discarded.
                    Task<bool> modeRestoreTask = Task.Run(() =>
                    {
                        CommandBase.CommandResultTypes commandResult;
                        return HgController.WriteAxisAdjustmentMode(false, out commandResult);
                    });

                    // Awaiting this single task completes when modeRestoreTask does, so reading
                    // Result below does not block.
                    await Task.WhenAll(new Task[] { modeRestoreTask });

                    if (modeRestoreTask.Result)
                    {
                        isCommSuccessed = true;
                    }

                    CloseSplash.Invoke();
                }
                if (!isCommSuccessed)
                {
                    // This is reached both when the write fails and when the device was never
                    // connected.
                    ShowMessageDialog.Invoke(HgController.GetComErrorMessage(), MessageTypes.Information);
                    ConetLog.Print(LogLevels.Error, LogTypes.View, "[CalibrationSettingDialogVm][ExitDialog]光軸調整モード変更中に通信異常発生");
                }
            }
        }

        /// <summary>
        /// This only logs, because the selected device does not change while the dialog is open, so
        /// the HgController captured in the constructor stays valid.
        /// </summary>
        public void SelectedDeviceChanged()
        {
            ConetLog.Print(LogLevels.Error, LogTypes.View, "本ダイアログ表示中に選択デバイスは変更されない。");
        }

        /// <summary>
        /// キャンセルボタンが押された時に呼ばれる関数
        /// </summary>
        private void ExecuteCancelCommand()
        {
            CloseDialogWindow.Invoke();
        }

        /// <summary>
        /// 調整終了ボタンが押された時に呼ばれる関数
        /// </summary>
        private async void ExecuteWriteReferenceWaveCommandAsync()
        {
            // A stopped timer means registration has already begun. The Stop below runs before the
            // first await, so a second click on the UI thread returns here.
            if (graphUpdateTimer.Enabled == false)
            {
                return;
            }
            graphUpdateTimer.Stop();

            // スプラッシュを出す
            ShowSplash.Invoke(Properties.Resources.MsgAdjustmentRegistration,null);

            // The status starts as Registering and is written only by a successful status read on
            // the background thread. If an earlier step fails or every retry fails, the final else
            // shows the communication error instead of the registration-failure message.
            ReferenceWaveRegistStatus registStatus = ReferenceWaveRegistStatus.Registering;
            // 基準波形登録中に、スプラッシュを切らないようにする
            bool isRegisterSccessed = await Task.Run(() =>
            {
                // 基準波動登録先メモリ設定
                if (!HgController.Settings.IsExInReferenceWaveMemory)
                {
                    // When the setting does not select external memory, the target memory is
                    // switched first (true), followed by a 100 ms pause.
                    if (!HgController.WriteReferenceWaveMemory(true))
                    {
                        return false;
                    }
                    System.Threading.Thread.Sleep(100);
                }

                // 基準波形取得
                if (!HgController.WriteReferenceWaveRegist())
                {
                    return false;
                }
                // There are up to five status reads, with a 1 s pause after each failure. If all
                // five fail, retry counts down 5→0, the loop ends and the task returns false after
                // about 5 s.
                int retry = 5;

                // 基準波形取得のステータスを確認する。最大5回リトライしてダメだったらエラーにする
                while (retry > 0)
                {
                    // The loop ends on the first read that succeeds; the status value it returns
                    // is not tested here.
                    if (HgController.ReadReferenceWaveRegistState(out registStatus))
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(1000);
                    retry--;
                }
                if (retry <= 0)
                {
                    return false;
                }

                // With external memory the reference wave stays where it was written, so there is
                // no switch back to work memory.
                if (HgController.Settings.IsExInReferenceWaveMemory)
                {
                    return true;
                }

                // ワークメモリに戻す
                if (!HgController.WriteReferenceWaveMemory(false))
                {
                    return false;
                }
                // The 100 ms pause after switching back to work memory mirrors the pause after the
                // first memory switch.
                System.Threading.Thread.Sleep(100);

                return true;
            });

            CloseSplash.Invoke();
            if (isRegisterSccessed)
            {
                ShowMessageDialog.Invoke(Properties.Resources.MsgAdjustmentRegistSuccess, MessageTypes.Information);
                // The flag is set before CloseDialogWindow so ExitDialog sees a completed
                // registration and sends no mode restore.
                isReferenceWaveRegisterd = true;
            }
            else if (registStatus == ReferenceWaveRegistStatus.Failure)
            {
                ShowMessageDialog.Invoke(Properties.Resources.MsgAdjustmentRegistFailure, MessageTypes.Information);
            }
            else
            {
                ShowMessageDialog.Invoke(HgController.GetComErrorMessage(), MessageTypes.Information);
            }
            // The window closes on every outcome. After a failure, ExitDialog finds neither flag
            // set and tries the mode restore.
            CloseDialogWindow.Invoke();
        }


        /// <summary>
        /// 調整終了ボタンを押すことができるかどうか。
        /// 調整状態が正常ならばコマンド実行可とする
        /// </summary>
        /// <returns>実行可能な場合はtrue、それ以外はfalse。</returns>
        private bool CanExecuteWriteReferenceWaveCommand()
        {
            return HgController.AdjustmentStatus == OpticalAxisAdjustmentStatus.Normal;
        }


        /// <summary>
        /// 受光波形表示グラフの更新タイマーが動作した時に呼ばれる関数
        /// </summary>
        private void GraphUpdateTimer_Elapsed(object sender, EventArgs e)
        {
            // Elapsed fires on a thread-pool thread. Detaching the handler while a read is in
            // progress means 200 ms ticks arriving in that time find no handler, so reads do not
            // overlap.
            graphUpdateTimer.Elapsed -= GraphUpdateTimer_Elapsed;

            // 受光波形を読み込む
            if (!HgController.ReadAxisAdjustmentData())
            {
                ConetLog.Print(LogLevels.Error, LogTypes.View, "基準波形登録ダイアログで波形の取得に失敗しました。");
            }

            // UI側のスレッドに決着した後の処理の登録。※グラフ操作はUI側から行うため
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Dispatcher.Invoke blocks this timer thread until the UI thread has re-queried
                // the finish button's CanExecute.
                WriteReferenceWaveCommand.RaiseCanExecuteChanged();
            });

            // The handler is re-attached only after the read and the UI update have finished.
            graphUpdateTimer.Elapsed += GraphUpdateTimer_Elapsed;
        }

        
        /// <summary>
        /// ポーリングハンドラ
        /// </summary>
        private void ErrorPollingHander(object o, PollingEventArgs pollingEventArgs)
        {
            // A non-zero ErrorCount while the device is connected forces the dialog closed; when
            // the device is disconnected, this handler does nothing.
            if (HgController.ConnectionState == ConnectionStatus.Connected && HgController.ErrorCount != 0)
            {
                // UI側のスレッドに決着した後の処理の登録。※グラフ操作はUI側から行うため
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ShowMessageDialog.Invoke(Properties.Resources.MsgDialogError, MessageTypes.Information);
                    // The flag is set before the close so ExitDialog skips the mode restore.
                    isCloseForce = true;
                    CloseDialogWindow.Invoke();
                });
            }
        }
    }
}
