/*
 * Runs the bank initialization of the device that was selected when the dialog opened. The
 * constructor captures that device and fills Banks only when it is an HLGController, so for any
 * other device the list of bank choices stays empty. InitBankCommand follows a fixed chain: a
 * write-lock check, a confirmation, an optional save prompt when the bank now in use on the device
 * is among the targets, and then a background task that stops polling, initializes the bank and
 * rereads settings while the splash is shown. Once the splash has been shown, the dialog closes
 * whatever the result.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using AldaTia.Logs;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using Solriro.Models;
using Solriro.Models.Managers;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.Drivers.HLG.Command;
using AldaTia.Utilities.Attributes;
using System.Threading.Tasks;
using System.Windows;

namespace BelriNor.ViewModel.Dialogs
{
    public class BankInitDialogVm : ViewModelBase, IDialogVm
    {
        /// <summary>
        /// 画面起動時に選択されていたデバイスを保持する。
        /// 画面表示中に選択デバイスが変更されるのは設計上ありえない挙動なため。
        /// </summary>
        private readonly ISetting controller;

        // 選択されているバンク。
        private InitParameter selectedBank = InitParameter.Bank1;


        // 全バンクの一覧
        public List<InitParameter> Banks { get; private set; } = new List<InitParameter>();


        public BankInitDialogVm()
        {
            InitBankCommand = new DelegateCommand(ExecuteInitBankCommandAsync);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
            // Captured once for the life of the dialog. The cast throws InvalidCastException when
            // the selected device is a non-null object that does not implement ISetting.
            controller = (ISetting)AppManager.Instance.SelectedDevice;


            // コンボボックスの選択肢に適用。
            if (controller is HLGController)
            {
                // The order of these calls is the order of the choices. BankAll comes last;
                // choosing it always makes the bank now in use a target below.
                Banks.Add(InitParameter.Bank1);
                Banks.Add(InitParameter.Bank2);
                Banks.Add(InitParameter.Bank3);
                Banks.Add(InitParameter.Bank4);
                Banks.Add(InitParameter.BankAll);
            }
        }

        /// <summary>
        /// バンク初期化コマンド。
        /// </summary>
        public DelegateCommand InitBankCommand { get; private set; }

        /// <summary>
        /// 終了コマンド。
        /// </summary>
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// ダイアログを閉じるアクション。
        /// </summary>
        public Action CloseDialogWindow { get; set; }

        /// <summary>
        /// 選択中のバンク。
        /// </summary>
        public InitParameter SelectedBank
        {
            get { return selectedBank; }
            set
            {
                selectedBank = value;
                OnPropertyChanged(() => this.SelectedBank);
            }
        }

        /// <summary>
        /// メッセージダイアログを表示する。
        /// msg：メッセージ内容
        /// type：メッセージタイプ
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        /// <summary>
        /// 警告ダイアログを表示する。
        /// msg：メッセージ内容
        /// type：メッセージタイプ
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }

        /// <summary>
        /// スプラッシュ画面を表示する。
        /// msg: スプラッシュ画面に表示するメッセージ。
        /// closeAction: スプラッシュがユーザアクションによりクローズされた時の挙動。
        /// </summary>
        public Action<string, Action> ShowSplash { get; set; }

        /// <summary>
        /// スプラッシュ画面を閉じる。
        /// </summary>
        public Action CloseSplash { get; set; }

        /// <summary>
        /// スプラッシュ画面を閉じるまで待機する。
        /// </summary>
        public Func<Task> WaitSplash { get; set; }

        /// <summary>
        /// ダイアログを表示する。
        /// </summary>
        public Action<IDialogVm> ShowDialogWindow { get; set; }

        /// <summary>
        /// ダイアログに入ってきた時にコールされる。
        /// </summary>
        public void EnterDialog() { }

        /// <summary>
        /// ダイアログを抜ける時にコールされる。
        /// </summary>
        public void ExitDialog() { }

        /// <summary>
        /// 選択デバイス変更時にコールされる。
        /// </summary>
        public void SelectedDeviceChanged()
        {
            ConetLog.Print(LogLevels.Info, LogTypes.Fatal, "本ダイアログ表示中に選択デバイスは変更されない。");
        }



        /// <summary>
        /// バンク番号から初期化項目を返す。
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        private InitParameter ToInitParameter(BankNumbers num)
        {
            // The dictionary is built on each call. Only Bank1 to Bank4 are mapped, so any other
            // BankNumbers value makes the indexer throw KeyNotFoundException.
            var dict = new Dictionary<Solriro.Models.BankNumbers, InitParameter>
            {
                { BankNumbers.Bank1, InitParameter.Bank1 },
                { BankNumbers.Bank2, InitParameter.Bank2 },
                { BankNumbers.Bank3, InitParameter.Bank3 },
                { BankNumbers.Bank4, InitParameter.Bank4 }
            };
            return dict[num];
        }

        /// <summary>
        /// バンク初期化コマンドを実行する。
        /// HLG専用。
        /// </summary>
        private async void ExecuteInitBankCommandAsync()
        {
            ConetLog.Assert(controller is HLGController, LogTypes.Fatal, "想定外のデバイスが利用している。本メソッドはHLGのみが利用する想定。");

            // 書き込み禁止なら抜け。
            if (AppSettings.Instance.IsWriteLock)
            {
                // This check comes before any confirmation, so while writing is locked nothing is
                // sent to the device and the dialog stays open.
                ShowMessageDialog(Resources.MsgWriteLock, MessageTypes.Information);
                return;
            }

            // 重ねてダイアログ確認。
            string msg = string.Format(Resources.MsgBankInitializing,
                                        EnumDisplayNameBaseAttribute.GetLabel(SelectedBank));
            // Any answer other than Yes returns here, leaving the dialog open with nothing
            // changed.
            if (ShowWarningDialog(msg, MessageTypes.TwoButtonWithMessage) != MessageBoxResult.Yes)
            {
                return;
            }


            // Every step after this needs hlgController to be non-null. When it is null, no
            // initialization runs and the method goes straight to closing the splash and the
            // dialog.
            HLGController hlgController = controller as HLGController;
            bool isCurrentBankToInitialize = false;

            // 初期化対象に現選択中のバンクが含まれるか判定する。
            if (hlgController != null)
            {
                // Example: if the device is on Bank2 and Bank2 is chosen, both sides are
                // InitParameter.Bank2, so the flag is set. If Bank3 is chosen, the flag stays
                // false, which skips the save prompt and the settings reread.
                if (SelectedBank == InitParameter.BankAll || SelectedBank == ToInitParameter(hlgController.SelectedBank))
                {
                    isCurrentBankToInitialize = true;
                }
            }


            // 現選択中のバンクを初期化する場合は、設定ファイルの保存を確認する。
            if (isCurrentBankToInitialize)
            {
                // This is asked only when the bank in use is a target, because that case ends with
                // ReadSettings reloading the device's settings.
                switch (ShowMessageDialog(Resources.MsgInitSensorFileSave, MessageTypes.ThreeButtonsWithCancel))
                {
                    case MessageBoxResult.No: // No: 保存せずに進む。
                        break;

                    case MessageBoxResult.Yes: // Yes: 名前を付けて保存して進む。
                        ((MainWindowVm)App.Current.MainWindow.DataContext).SaveFileAsCommand.Execute(null);
                        AppManager.Instance.IsSaved = true;
                        break;

                    // None and Cancel abort without closing this dialog. Any result not listed
                    // falls through the switch and continues.
                    case MessageBoxResult.None:
                    case MessageBoxResult.Cancel: // キャンセルされた場合は、コマンドを抜ける。
                        return;
                }
            }


            // スプラッシュ起動。
            ShowSplash(Resources.MsgInitializingController, null);


            // ポーリングを停止してバンク初期化を実行する。
            if (hlgController != null)
            {
                var task = Task.Run(() =>
                {
                    // Polling is switched off first. WaitUntilStopPollingManager is then called
                    // with delayMSec 50 and timeoutMSec 60000, that is, up to 60 seconds. Each of
                    // the three steps returns false on failure and skips the steps after it.
                    PollingManager.Instance.IsEnabled = false;

                    // タイムアウト時間を越えてもポーリングが停止しない場合、ここで終了する。
                    if (!hlgController.WaitUntilStopPollingManager(delayMSec: 50, timeoutMSec: 60000))
                    {
                        return false;
                    }


                    // バンク初期化実行。
                    if (!hlgController.InitializeBank(SelectedBank))
                    {
                        return false;
                    }


                    // 初期化対象に現選択中のバンクが含まれる場合は、設定を読み直す。
                    if (isCurrentBankToInitialize && !hlgController.ReadSettings())
                    {
                        return false;
                    }

                    return true;
                });

                // Goes on only when both the worker and the splash wait have completed, so
                // task.Result is read without blocking. Polling is re-enabled right after this,
                // whether the task succeeded or not.
                await Task.WhenAll(task, WaitSplash());



                // ポーリング再開。
                PollingManager.Instance.IsEnabled = true;


                // ダイアログ表示。
                if (task.Result)
                {
                    msg = string.Format(Resources.MsgBankInitializingSuccess,
                                        EnumDisplayNameBaseAttribute.GetLabel(SelectedBank));

                    ShowMessageDialog(msg, MessageTypes.Information);
                }
                else
                {
                    // Any failed step, including the polling-stop timeout, ends here with the
                    // device's communication error text.
                    ShowMessageDialog(hlgController.GetComErrorMessage(), MessageTypes.Information);
                }

            }


            // スプラッシュ終了。
            CloseSplash();


            // ダイアログを抜ける。
            CloseDialogWindow();

        }

        /// <summary>
        /// キャンセルコマンドを実行する。
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // ダイアログを抜ける。
            CloseDialogWindow();
        }

    }
}
