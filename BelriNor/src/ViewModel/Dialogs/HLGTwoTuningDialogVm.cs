/*
 * Runs a two-step automatic measurement on the HLG controller currently selected in AppManager,
 * with one button per step, inside a dialog. The constructor reads the device's step status, so a
 * device already in its second step opens with only the second button enabled. Each button handler
 * starts an async runner that checks the write lock, shows a splash, stops polling and runs the
 * step on a worker thread. The runner then restarts polling and reports through the message and
 * close delegates that the host assigns. The result, isBusy and isFirstTuningFinished fields carry
 * state between the two steps and ExitDialog.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using AldaTia.Logs;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Drivers.HLG.Command;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// HLG自動計測ダイアログのViewModelクラス
    /// </summary>
    public class HLGTwoTuningDialogVm : ViewModelBase, IDialogVm
    {
        /// <summary>
        /// Cast from the selected device with no type check, so the cast throws unless an
        /// HLGController is selected when the dialog is built.
        /// </summary>
        private readonly HLGController controller;
        /// <summary>
        /// True between a successful first step and the end of the second step; it decides which
        /// button is enabled and whether ExitDialog reports Canceld.
        /// </summary>
        private bool isFirstTuningFinished;
        /// <summary>
        /// Set at the start of every run so that further clicks are ignored while it holds; a
        /// successful first step is the only path that clears it.
        /// </summary>
        private bool isBusy;
        // 判定結果
        private HLGController.TwoTuningResult result = HLGController.TwoTuningResult.None;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HLGTwoTuningDialogVm()
        {
            controller = (HLGController)AppManager.Instance.SelectedDevice;
            // コマンド設定
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);

            // okをおしてhlg2を選んだ後このコンストラクタに入りますが、
            // 背景にはHlgMainPageが既にあるため、ここでウィンドウを閉じればhlg2を直接読みに落とす可能性が高いです。
            // 2工程目が完了済みの機体を選んだら１工程完了ウィンドウにならないといけないので、以下のようにします。
            // ※2工程目完了とは、Tuning_Operation2=TuneSucceededの時
            TwoTuningStatus status = TwoTuningStatus.TuneFailed;
            // status starts as TuneFailed, so unless the read yields SecondTuning the dialog opens
            // on the first step.
            controller.ReadTwoTuningStatus(ref status);
            if(status==TwoTuningStatus.SecondTuning)
            {
                isFirstTuningFinished = true;
                OnPropertyChanged(() => IsEnabledForFirstWork);
                OnPropertyChanged(() => IsEnabledForSecondWork);
            }
        }

        /// <summary>
        /// キャンセルボタンコマンド
        /// </summary>
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// Message Dialog の表示を要求するデリゲート
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        /// <summary>
        /// Warningダイアログの表示を要求するデリゲート
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }

        /// <summary>
        /// スプラッシュ画面の表示を要求するデリゲート
        /// </summary>
        public Action<string, Action> ShowSplash { get; set; }

        /// <summary>
        /// スプラッシュ非表示を要求するデリゲート
        /// </summary>
        public Action CloseSplash { get; set; }

        /// <summary>
        /// スプラッシュ画面が閉じるまで待つ非同期関数
        /// </summary>
        public Func<Task> WaitSplash { get; set; }

        /// <summary>
        /// ダイアログ表示を要求するデリゲート
        /// </summary>
        public Action<IDialogVm> ShowDialogWindow { get; set; }

        /// <summary>
        /// ダイアログのCloseを要求するデリゲート
        /// </summary>
        public Action CloseDialogWindow { get; set; }

        /// <summary>
        /// 判定結果がSucceedかどうか.
        /// </summary>
        public bool IsSucceed => result == HLGController.TwoTuningResult.Succeed;

        /// <summary>
        /// 判定結果
        /// </summary>
        public HLGController.TwoTuningResult Result => result;

        /// <summary>
        /// 1工程目実施可能かどうかを取得どうか.
        /// </summary>
        public bool IsEnabledForFirstWork => !isFirstTuningFinished;

        /// <summary>
        /// 2工程目実施可能かどうかを取得どうか.
        /// </summary>
        public bool IsEnabledForSecondWork => isFirstTuningFinished;

        /// <summary>
        /// ダイアログ表示時の処理.
        /// </summary>
        public void EnterDialog()
        {
        }

        /// <summary>
        /// ダイアログ終了時の処理.
        /// </summary>
        public void ExitDialog()
        {
            // Example: the first step succeeds, then the user cancels while the flag is still
            // true, so Result becomes Canceld. After the second step every outcome clears the flag
            // first, so its Succeed or failure result is kept.
            if (isFirstTuningFinished) result = HLGController.TwoTuningResult.Canceld;
        }

        /// <summary>
        /// 選択デバイス変更時の処理. 本ダイアログ表示中に選択デバイスは変更されない.
        /// </summary>
        public void SelectedDeviceChanged()
        {
            // Only logs a warning; the dialog state is left unchanged.
            ConetLog.Print(LogLevels.Warning, LogTypes.METHODIN, "本ダイアログ表示中に選択デバイスは変更されない。");
        }

        /// <summary>
        /// 第１工程実施ボタン ButtonPreviewUserInputイベントハンドラ
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        public void FirstTuningButtonPreviewUserInput(object sender, RoutedEventArgs e)
        {
            // Marks the routed event handled so WPF does not pass it on to further handlers,
            // whether or not the step actually starts.
            e.Handled = true;
            // After a successful first step this button does nothing, even if the view still
            // delivers input to it.
            if (isFirstTuningFinished) return;
            // 非同期により待たずに先に進む
            ExecuteFirstTuningCommandAsync();
        }

        /// <summary>
        /// 第2工程実施ボタン ButtonPreviewUserInputイベントハンドラ
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        public void SecondTuningButtonPreviewUserInput(object sender, RoutedEventArgs e)
        {
            // Unlike the first-step handler there is no isFirstTuningFinished check here; only
            // isBusy and the write lock inside the runner gate the second step.
            e.Handled = true;
            // 非同期により待たずに先に進む
            ExecuteSecondTuningCommandAsync();
        }

        /// <summary>
        /// Closeメソッド. ダイアログを閉じる.
        /// </summary>
        private void Close()
        {
            // ダイアログCloseを要求
            CloseDialogWindow();
        }

        /// <summary>
        /// 第１工程自動計測の開始
        /// </summary>
        private async void ExecuteFirstTuningCommandAsync()
        {
            // The check and the set both happen on the calling thread before any await, so a
            // repeated click during a run returns at once.
            if (isBusy) return;
            isBusy = true;

            // With the write lock on, nothing is sent to the device: the user is told, and the
            // dialog closes.
            if (AppSettings.Instance.IsWriteLock)
            {
                ShowMessageDialog(Resources.MsgWriteLock,MessageTypes.OK);
                Close();
                return;
            }

            // スプラッシュ画面表示
            ShowSplash(Resources.MsgHLGTwoTuning, null);

            // Polling is turned off and the step runs on a thread-pool thread, so the UI thread
            // stays free to show the splash.
            var task = Task.Run(() =>
            {
                // ポーリングを止める
                PollingManager.Instance.IsEnabled = false;

                // If polling cannot be confirmed as stopped, the step is skipped and OtherFailed
                // is returned, which the switch below reports with the other-error message.
                var isSuccessPollingStopped = controller.WaitUntilStopPollingManager(50, 60000);
                if (!isSuccessPollingStopped)
                {
                    return HLGController.TwoTuningResult.OtherFailed;
                }

                // 実行
                return controller.TwoTuningFirst();
            });

            // 実行と、スプラッシュ表示終了を待つ
            await Task.WhenAll(task, WaitSplash());

            // WhenAll has completed, so reading Result here does not block. Polling is then
            // re-enabled on every outcome, including OtherFailed.
            result = task.Result;

            // ポーリングを再開
            PollingManager.Instance.IsEnabled = true;

            // スプラッシュ画面終了
            CloseSplash();

            // 完了
            switch (task.Result)
            {
                // A device-reported failure gets its own message. Every other value except Succeed
                // falls to the other-error message below.
                case HLGController.TwoTuningResult.Failed:
                    // 失敗メッセージ表示
                    ShowMessageDialog(Resources.MsgHLGTwoTuningError, MessageTypes.OK);
                    // ダイアログを閉じる
                    Close();
                    break;
                case HLGController.TwoTuningResult.OtherFailed:
                case HLGController.TwoTuningResult.None:
                case HLGController.TwoTuningResult.Canceld:
                // default sits among the other labels but only catches values that no case names;
                // Succeed still matches its own case.
                default:
                    // その他失敗メッセージ表示
                    ShowMessageDialog(Resources.MsgHLGTwoTuningOtherError, MessageTypes.OK);
                    // ダイアログを閉じる
                    Close();
                    break;
                case HLGController.TwoTuningResult.Succeed:
                    // Succeed is the only outcome that keeps the dialog open, which leaves the
                    // second-step button usable.
                    isBusy = false;
                    isFirstTuningFinished = true;
                    OnPropertyChanged(() => IsEnabledForFirstWork);
                    OnPropertyChanged(() => IsEnabledForSecondWork);
                    break;
            }
        }

        /// <summary>
        /// 第2工程自動計測の開始
        /// </summary>
        private async void ExecuteSecondTuningCommandAsync()
        {
            // Same busy guard as the first step, checked and set before any await.
            if (isBusy) return;
            isBusy = true;

            if (AppSettings.Instance.IsWriteLock)
            {
                ShowMessageDialog(Resources.MsgWriteLock, MessageTypes.OK);
                Close();
                return;
            }

            // スプラッシュ画面表示
            ShowSplash(Resources.MsgHLGTwoTuning, null);

            var task = Task.Run(() =>
            {
                // ポーリングを止める
                PollingManager.Instance.IsEnabled = false;

                var isSuccessPollingStopped = controller.WaitUntilStopPollingManager(50, 60000);
                if (!isSuccessPollingStopped)
                {
                    return HLGController.TwoTuningResult.OtherFailed;
                }

                // 実行
                return controller.TwoTuningSecond();
            });

            // 実行と、スプラッシュ表示終了を待つ
            await Task.WhenAll(task, WaitSplash());

            result = task.Result;

            // ポーリングを再開
            PollingManager.Instance.IsEnabled = true;

            // スプラッシュ画面終了
            CloseSplash();

            // 完了
            switch (result)
            {
                // On success the flag is cleared, so ExitDialog leaves Result as Succeed. The code
                // after the switch then raises IsSucceed, shows the success message and closes.
                case HLGController.TwoTuningResult.Succeed:
                    // 次にどちらでも実行できるように戻しておく。
                    isFirstTuningFinished = false;
                    break;
                // Both failure branches return before IsSucceed is raised, so only a successful
                // second step sends that notification.
                case HLGController.TwoTuningResult.Failed:
                    // 失敗メッセージ表示
                    ShowMessageDialog(Resources.MsgHLGTwoTuningError, MessageTypes.OK);
                    // 次にどちらでも実行できるように戻しておく。
                    isFirstTuningFinished = false;
                    // ダイアログを閉じる
                    Close();
                    return;
                case HLGController.TwoTuningResult.OtherFailed:
                case HLGController.TwoTuningResult.None:
                case HLGController.TwoTuningResult.Canceld:
                default:
                    // その他失敗メッセージ表示
                    ShowMessageDialog(Resources.MsgHLGTwoTuningOtherError, MessageTypes.OK);
                    // 次にどちらでも実行できるように戻しておく。
                    isFirstTuningFinished = false;
                    // ダイアログを閉じる
                    Close();
                    return;
            }
            OnPropertyChanged(() => IsSucceed); // IsSucceedがtrueになってもCloseしない現象回避

            // 成功メッセージ表示
            ShowMessageDialog(Resources.MsgHLGTwoTuningSuccess, MessageTypes.OK);
            // ダイアログを閉じる
            Close();
        }

        /// <summary>
        /// キャンセルボタン実行時の処理
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // ダイアログを閉じる
            Close();
        }
    }
}
