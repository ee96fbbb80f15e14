/*
 * Shows and changes the zero-set state of the selected device, which is cast to HLGController. The
 * constructor formats the current zero-set value from the device settings and subscribes to the
 * controller's PropertyChanged so that MeasuredValue refreshes while the dialog is open. The ON
 * and OFF commands share one flow. Each checks the write lock, sets isBusy to disable both
 * commands and runs the device call on a worker thread while also awaiting WaitSplash. It then
 * reports a communication error or updates ZeroSetValue before re-enabling. The host must assign
 * the splash and message delegates before any command runs.
 */
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace BelriNor.ViewModel.Dialogs
{
    public class ZeroSetDialogVm : ViewModelBase, IDialogVm
    {
        #region フィールド

        /// <summary>
        /// 表示対象となっているコントローラー
        /// </summary>
        private readonly HLGController controller;

        /// <summary>
        /// ビジー状態か
        /// </summary>
        private bool isBusy;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ZeroSetDialogVm()
        {
            ZeroSetSettingCommand = new DelegateCommand(ExecuteZeroSetSettingCommandAsync, CanExecuteZeroSetOnCommand);
            ZeroSetOffCommand = new DelegateCommand(ExecuteZeroSetOffCommandAsync, CanExecuteZeroSetOffCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);

            // The cast throws if the selected device is not an HLGController. The dialog relies on
            // the selection staying fixed while it is shown, and SelectedDeviceChanged only logs.
            controller = (HLGController)AppManager.Instance.SelectedDevice;

            // The value is formatted here but shown only when the settings say zero set is on.
            // Otherwise the Off resource text is shown.
            string measuredValue = controller.ZeroPaddingForDecimalPlaces(controller.Settings.ZeroSet);

            ZeroSetValue = controller.Settings.IsZeroSetOn
                ? measuredValue : Resources.ControllerStatusOff;

            // Removing before adding leaves at most one subscription of this handler on the
            // controller.
            controller.PropertyChanged -= Controller_PropertyChanged;
            controller.PropertyChanged += Controller_PropertyChanged;
        }

        #endregion


        #region プロパティ

        #region コマンド

        /// <summary>
        /// ゼロセット(ON)コマンド
        /// </summary>
        public DelegateCommand ZeroSetSettingCommand { get; private set; }

        /// <summary>
        /// ゼロセット(OFF)コマンド
        /// </summary>
        public DelegateCommand ZeroSetOffCommand { get; private set; }

        /// <summary>
        /// 左上×ボタンまたはキャンセルボタンコマンド
        /// </summary>
        public DelegateCommand CancelCommand { get; private set; }

        #endregion

        #region バインディングプロパティ

        /// <summary>
        /// ゼロセット値
        /// </summary>
        public string ZeroSetValue { get; private set; } = Resources.ControllerStatusOff;

        /// <summary>
        /// 測定値
        /// </summary>
        public string MeasuredValue => controller.MeasuredValueToString();

        #endregion

        #endregion

        /// <summary>
        /// ダイアログを閉じるメソッド
        /// </summary>
        public Action CloseDialogWindow { get; set; }

        public Func<string, MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        public Func<string, MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }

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

        public void SelectedDeviceChanged()
        {
            AldaTia.Logs.ConetLog.Print(
                AldaTia.Logs.LogLevels.Warn,
                AldaTia.Logs.LogTypes.Ldc_Info,
                "本ダイアログ表示中に選択デバイスは変更されない。");
        }


        #region コマンドのメソッド

        /// <summary>
        /// ゼロセットONコマンドの実行メソッド
        /// </summary>
        private async void ExecuteZeroSetSettingCommandAsync()
        {
            // A write lock shows a warning and returns before isBusy is set, so both commands stay
            // enabled.
            if (AppSettings.Instance.IsWriteLock)
            {
                ShowMessageDialog(Resources.MsgWriteLock, MessageTypes.Warning);
                return;
            }

            // Both commands are re-queried so the UI disables the ON and OFF buttons during the
            // device call.
            isBusy = true;
            ZeroSetSettingCommand.RaiseCanExecuteChanged();
            ZeroSetOffCommand.RaiseCanExecuteChanged();

            ShowSplash(Resources.MsgZeroSetOn, null);

            // The device call runs off the UI thread, and its bool result reports success.
            var task = Task.Run(() => { return controller.ZeroSetSetting(); });

            // Awaiting both tasks keeps the splash up until the device call and WaitSplash have
            // both finished.
            await Task.WhenAll(task, WaitSplash());

            if (!task.Result)
            {
                ShowMessageDialog(controller.GetComErrorMessage(), MessageTypes.Warning);
            }
            else
            {
                // ZeroSetValue has a private auto setter with no notification. On success it is
                // reformatted from controller.Settings.ZeroSet and the change is raised manually.
                ZeroSetValue = controller.ZeroPaddingForDecimalPlaces(controller.Settings.ZeroSet);

                OnPropertyChanged(() => ZeroSetValue);
            }

            // CloseSplash runs only after the error dialog call has returned.
            CloseSplash();

            isBusy = false;
            ZeroSetSettingCommand.RaiseCanExecuteChanged();
            ZeroSetOffCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// ゼロセットOFFコマンドの実行メソッド
        /// </summary>
        private async void ExecuteZeroSetOffCommandAsync()
        {
            if (AppSettings.Instance.IsWriteLock)
            {
                ShowMessageDialog(Resources.MsgWriteLock, MessageTypes.Warning);
                return;
            }

            isBusy = true;
            ZeroSetSettingCommand.RaiseCanExecuteChanged();
            ZeroSetOffCommand.RaiseCanExecuteChanged();

            ShowSplash(Resources.MsgZeroSetOff, null);

            var task = Task.Run(() => { return controller.ZeroSetOff(); });

            await Task.WhenAll(task, WaitSplash());

            if (!task.Result)
            {
                ShowMessageDialog(controller.GetComErrorMessage(), MessageTypes.Warning);
            }

            CloseSplash();

            // Unlike the ON path, the display is set to Off whether or not the device call
            // succeeded.
            ZeroSetValue = Resources.ControllerStatusOff;

            OnPropertyChanged(() => ZeroSetValue);

            // CanExecuteZeroSetOffCommand reads controller.Settings.IsZeroSetOn when re-queried,
            // so OFF is enabled again only if the settings still report zero set on.
            isBusy = false;
            ZeroSetSettingCommand.RaiseCanExecuteChanged();
            ZeroSetOffCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// ゼロセットONコマンドのCanExecuteメソッド
        /// </summary>
        private bool CanExecuteZeroSetOnCommand() => !isBusy;

        /// <summary>
        /// ゼロセットOFFコマンドのCanExecuteメソッド
        /// </summary>
        private bool CanExecuteZeroSetOffCommand() => controller.Settings.IsZeroSetOn && !isBusy;

        /// <summary>
        /// キャンセルコマンドの実行メソッド
        /// </summary>
        private void ExecuteCancelCommand()
        {
            CloseDialogWindow();
        }

        #endregion

        /// <summary>
        /// プロパティの更新通知イベントで呼び出されるメソッド
        /// </summary>
        private void Controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "MeasuredValueText" is forwarded, and it is re-raised as MeasuredValue so the
            // binding re-reads MeasuredValueToString. Other controller property changes are
            // ignored.
            switch (e.PropertyName)
            {
                case "MeasuredValueText":
                    OnPropertyChanged(() => MeasuredValue);
                    break;
            }
        }
    }
}
