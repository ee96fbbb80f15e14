/*
 * Lets the user pick a bank number and read that bank from, or write it to, the device that was
 * selected when the view model was built. The constructor fills Banks and the starting
 * SelectedBank by controller type: three banks starting at Bank1 for HGController, and four banks
 * starting at the controller's own SelectedBank for HLGController. The read and write commands
 * share one flow: a write-lock check, a Yes/No confirmation, a splash, the device call on a worker
 * thread, then an error report and closing of the splash and the window. The host view must set
 * the dialog, splash and close delegates before any command runs, because the commands invoke them
 * directly.
 */
namespace BelriNor.ViewModel.Dialogs
{
    using AldaTia.Logs;
    using AldaTia.Utilities;
    using AldaTia.Utilities.Attributes;
    using SolveRex;
    using static SolveRex.MessageDialog;
    using SolveRex.ViewModel;
    using Solriro.Models;
    using BelriNor.Model;
    using BelriNor.Model.Managers;
    using BelriNor.Properties;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;

    public class BankDialogVm : SolveRex.ViewModel.ViewModelBase, IDialogVm
    {
        /// <summary>
        /// Cast with as, so it is null when the selected device does not implement ISetting, and
        /// then every type test below fails.
        /// </summary>
        private readonly ISetting controller;

        private BankNumbers selectedBank;

        public BankDialogVm()
        {
            this.ReadBankCommand = new DelegateCommand(this.ExecuteBankLoadCommandAsync);
            this.WriteBankCommand = new DelegateCommand(this.ExecuteBankSaveCommandAsync);
            this.CancelCommand = new DelegateCommand(this.ExecuteCancelCommand);

            this.controller = AppManager.Instance.SelectedDevice as ISetting;
            if (this.controller is HGController)
            {
                this.selectedBank = BankNumbers.Bank1;
                this.Banks.Add(BankNumbers.Bank1);
                this.Banks.Add(BankNumbers.Bank2);
                this.Banks.Add(BankNumbers.Bank3);
            }
            else if (this.controller is HLGController)
            {
                this.selectedBank = (this.controller as HLGController).SelectedBank;
                this.Banks.Add(BankNumbers.Bank1);
                this.Banks.Add(BankNumbers.Bank2);
                this.Banks.Add(BankNumbers.Bank3);
                this.Banks.Add(BankNumbers.Bank4);
            }
        }

        /// <summary>
        /// Filled only in the constructor, so it stays empty when the device is neither controller
        /// type.
        /// </summary>
        public List<BankNumbers> Banks { get; private set; } = new List<BankNumbers>();

        public SolveRex.ViewModel.DelegateCommand ReadBankCommand { get; private set; }

        public SolveRex.ViewModel.DelegateCommand WriteBankCommand { get; private set; }

        public SolveRex.ViewModel.DelegateCommand CancelCommand { get; private set; }

        public Action CloseDialogWindow { get; set; }

        public BankNumbers SelectedBank
        {
            get { return this.selectedBank; }
            set
            {
                this.selectedBank = value;
                // Raises PropertyChanged on every set, even when the value is unchanged, and the
                // commands rely on this when they assign SelectedBank to itself.
                this.OnPropertyChanged(() => this.SelectedBank);
            }
        }

        /// <summary>
        /// True only for the two controller types that the constructor fills Banks for.
        /// </summary>
        public bool IsBankSetting
        {
            get
            {
                if (this.controller is HGController)
                {
                    return true;
                }
                else if (this.controller is HLGController)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Reads the bank setting label from the controller's DisplaySettings on each get, so it
        /// shows the device's value rather than SelectedBank. It is empty for other devices.
        /// </summary>
        public string BankSettingText
        {
            get
            {
                if (this.controller is HGController)
                {
                    return EnumDisplayNameBaseAttribute.GetLabel((this.controller as HGController).DisplaySettings.BankSetting);
                }
                else if (this.controller is HLGController)
                {
                    return EnumDisplayNameBaseAttribute.GetLabel((this.controller as HLGController).DisplaySettings.BankSetting);
                }
                return string.Empty;
            }
        }

        public Func<string, MessageDialog.MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        public Func<string, MessageDialog.MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }

        public Action<string, Action> ShowSplash { get; set; }

        public Action CloseSplash { get; set; }

        public Func<Task> WaitSplash { get; set; }

        public Action<IDialogVm> ShowDialogWindow { get; set; }

        public void EnterDialog()
        {
        }

        public void ExitDialog()
        {
        }

        /// <summary>
        /// Only logs a warning, and the dialog keeps the controller it captured at construction.
        /// </summary>
        public void SelectedDeviceChanged()
        {
            ConetLog.Print(LogLevels.Warning, LogTypes.ViewModel, "本ダイアログ表示中に選択デバイスは変更されない。");
        }

        /// <summary>
        /// [BANK 読み込み] コマンド実行処理
        /// </summary>
        private async void ExecuteBankLoadCommandAsync()
        {
            // When the write lock is set, only a warning is shown and the device is not touched,
            // even for a read.
            if (AppSettings.Instance.IsWriteLock)
            {
                this.ShowMessageDialog(Resources.MsgWriteLock, MessageDialog.MessageTypes.Warning);
                return;
            }

            var confirm = string.Format(Resources.MsgBankLoad, EnumDisplayNameBaseAttribute.GetLabel(this.SelectedBank));
            // Any answer other than Yes cancels the read before the splash appears.
            if (this.ShowMessageDialog(confirm, MessageDialog.MessageTypes.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            this.ShowSplash(Resources.MsgReadingSetting, null);
            if (this.controller is HGController)
            {
                // Assigns SelectedBank to itself only to fire the change notification for HG
                // controllers before the read starts.
                this.SelectedBank = this.SelectedBank;
            }

            var commandTask = Task.Run(() =>
            {
                // For HLG controllers, polling is switched off and the worker waits, with the
                // arguments 50 and 60000, for the polling manager to stop. If that wait fails, the
                // read is skipped and the task yields false.
                if (this.controller is HLGController hlgController)
                {
                    PollingManager.Instance.IsEnabled = false;
                    if (!hlgController.WaitUntilStopPollingManager(50, 60000))
                    {
                        return false;
                    }
                }
                return this.controller.ReadBank(this.SelectedBank);
            });

            // Waits for both the device call and WaitSplash, so the flow goes on only after both
            // have completed, even if the read finishes first.
            await Task.WhenAll(commandTask, this.WaitSplash());

            // Polling is turned back on for every device type and every outcome, including a
            // failed wait, before the result is checked.
            PollingManager.Instance.IsEnabled = true;

            // A false result from either the polling wait or ReadBank shows the device's
            // communication error text.
            if (!commandTask.Result)
            {
                this.ShowMessageDialog(AppManager.Instance.SelectedDevice.GetComErrorMessage(), MessageDialog.MessageTypes.Warning);
            }

            this.CloseSplash();
            // The window closes after success and after failure, so a retry needs the dialog to be
            // opened again.
            this.CloseDialogWindow();
        }

        /// <summary>
        /// [BANK 書き込み] コマンド実行処理
        /// </summary>
        private async void ExecuteBankSaveCommandAsync()
        {
            if (AppSettings.Instance.IsWriteLock)
            {
                this.ShowMessageDialog(Resources.MsgWriteLock, MessageDialog.MessageTypes.Warning);
                return;
            }

            // Only HLG controllers check the High, Low and Hysteresis values from DisplaySettings
            // before writing. A threshold error stops the write before the confirmation is shown.
            if (this.controller is HLGController hlgController && hlgController.IsThresholdError(hlgController.DisplaySettings.HighValue, hlgController.DisplaySettings.LowValue, hlgController.DisplaySettings.Hysteresis))
            {
                this.ShowMessageDialog(Resources.MsgHLGSendSettingThresholdError, MessageDialog.MessageTypes.Warning);
                return;
            }

            var confirm = string.Format(Resources.MsgBankSave, EnumDisplayNameBaseAttribute.GetLabel(this.SelectedBank));
            if (this.ShowMessageDialog(confirm, MessageDialog.MessageTypes.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            this.ShowSplash(Resources.MsgWritingSetting, null);
            if (this.controller is HGController)
            {
                this.SelectedBank = this.SelectedBank;
            }

            // Follows the same worker flow as the read, but calls WriteBank for the selected bank.
            var task = Task.Run(() =>
            {
                if (this.controller is HLGController taskController)
                {
                    PollingManager.Instance.IsEnabled = false;
                    if (!taskController.WaitUntilStopPollingManager(50, 60000))
                    {
                        return false;
                    }
                }
                return this.controller.WriteBank(this.SelectedBank);
            });

            await Task.WhenAll(task, this.WaitSplash());

            PollingManager.Instance.IsEnabled = true;

            if (!task.Result)
            {
                this.ShowMessageDialog(AppManager.Instance.SelectedDevice.GetComErrorMessage(), MessageDialog.MessageTypes.Warning);
            }

            this.CloseSplash();
            this.CloseDialogWindow();
        }

        /// <summary>
        /// [CANCEL] コマンド実行処理
        /// </summary>
        private void ExecuteCancelCommand()
        {
            this.CloseDialogWindow();
        }
    }
}
