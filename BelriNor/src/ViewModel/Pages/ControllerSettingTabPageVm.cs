/*
 * View model for the HG controller settings tab. EnterPage takes the selected device from
 * AppManager and exposes its DisplaySettings for binding, along with enum value lists for the
 * combo boxes. The commands are enabled only while the controller is online. Each one runs a
 * device read, a write or a mode switch on a background task behind a splash, reports failure in a
 * message dialog, and then refreshes the bindings. Every command except Receive first checks the
 * application's write-lock flag. HgController stays null until EnterPage has run.
 */
using AldaTia.Logs;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Drivers.HGT.Command;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.ViewModel.Dialogs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace BelriNor.ViewModel.Pages
{
    /// <summary>
    /// HGコントローラー設定画面タブの機能を持つクラス。
    /// 画面はDisplaySettingsを直接編集し、送信でWriteSettingsが違う項目だけを書き込む。
    /// </summary>
    public class ControllerSettingTabPageVm : ViewModelBase, IPageVm
    {
        #region フィールド
        /// <summary>
        /// Backing field for GridColWidthLeft. It holds the default GridLength until the view sets
        /// it.
        /// </summary>
        GridLength gridColWidthLeft;
        #endregion

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public ControllerSettingTabPageVm()
        {
            // Each CanExecute reads IsOnline, which is false when no device is selected or the
            // device is not an HGController. WPF re-queries these predicates only through
            // RaiseCanExecuteChanged, which EnterPage calls.
            this.ReceiveDeviceCommand = new DelegateCommand(ExecuteReceiveDeviceCommandAsync, () => IsOnline);
            this.SendDeviceCommand = new DelegateCommand(ExecuteSendDeviceCommandAsync, () => IsOnline);
            this.TeachingCommand = new DelegateCommand(ExecuteTeachingCommand, () => IsOnline);
            this.CalibrationCommand = new DelegateCommand(ExecuteCalibrationCommandAsync, () => IsOnline);
            this.AxisAdjustmentCommand = new DelegateCommand(ExecuteAxisAdjustmentCommandAsync, () => IsOnline);
            this.BankOperationDialogCommand = new DelegateCommand(ExecuteBankOperationDialogCommand, () => IsOnline);
        }

        #region コマンド

        /// <summary>
        /// 設定フィールドの受信ボタンのコマンド。
        /// </summary>
        public DelegateCommand ReceiveDeviceCommand { get; private set; }

        /// <summary>
        /// 設定フィールドの送信ボタンのコマンド。
        /// </summary>
        public DelegateCommand SendDeviceCommand { get; private set; }

        /// <summary>
        /// ティーチングダイアログのコマンド。
        /// </summary>
        public DelegateCommand TeachingCommand { get; private set; }

        /// <summary>
        /// キャリブレーションダイアログのコマンド。
        /// </summary>
        public DelegateCommand CalibrationCommand { get; private set; }

        /// <summary>
        /// 光軸調整ダイアログのコマンド。
        /// </summary>
        public DelegateCommand AxisAdjustmentCommand { get; private set; }

        /// <summary>
        /// バンク操作ダイアログのコマンド。
        /// </summary>
        public DelegateCommand BankOperationDialogCommand { get; private set; }

        #endregion

        #region プロパティ

        /// <summary>
        /// 接続確認用ConetDevice用のプロパティ。
        /// </summary>
        public ConetDevice ConetDevice { get; private set; }

        /// <summary>
        /// 選択中のHGコントローラー。
        /// </summary>
        public HGController HgController => ConetDevice as HGController;

        /// <summary>
        /// 画面で編集する設定値。
        /// </summary>
        public HGControllerSetting DisplaySettings => HgController?.DisplaySettings;

        /// <summary>
        /// オンライン状態か。
        /// </summary>
        public bool IsOnline => HgController?.IsOnline == true;

        /// <summary>
        /// 設定項目の左列(項目名)の幅。
        /// </summary>
        public GridLength GridColWidthLeft
        {
            get => gridColWidthLeft;
            set
            {
                gridColWidthLeft = value;
                // Raises the notification on every set, even when the new width equals the old
                // one.
                OnPropertyChanged(() => GridColWidthLeft);
            }
        }

        #endregion

        #region 選択肢

        /// <summary>
        /// Each read builds a new array of the enum's values, ordered by their underlying numeric
        /// value.
        /// </summary>
        public Array MeasureModeItems => Enum.GetValues(typeof(MeasureModes));
        public Array MeasureDirectionItems => Enum.GetValues(typeof(MeasureDirections));
        public Array MeasureCycleItems => Enum.GetValues(typeof(MeasurementCycles));
        public Array ResponseSpeedItems => Enum.GetValues(typeof(ResponseSpeeds));
        public Array PresetDataItems => Enum.GetValues(typeof(PresetDataTypes));

        /// <summary>
        /// テーティング時の動作の選択肢(演算無しは「動作する」のチェックで表す)。
        /// </summary>
        public List<CalculationModes> OperationAppItems => new List<CalculationModes>
        {
            CalculationModes.Max,
            CalculationModes.Min,
            CalculationModes.Average,
            CalculationModes.Stand,
            CalculationModes.Thick
        };

        /// <summary>
        /// These lists follow the same pattern: a fresh array of all enum values on every binding
        /// read.
        /// </summary>
        public Array HoldTypeItems => Enum.GetValues(typeof(HoldTypes));
        public Array HoldTriggerItems => Enum.GetValues(typeof(HoldTriggerModes));
        public Array CalibrationTypeItems => Enum.GetValues(typeof(CalibrationTypes));
        public Array TeachingModeItems => Enum.GetValues(typeof(TeachingModes));
        public Array ExternalInputItems => Enum.GetValues(typeof(InputFunctions));
        public Array ExternalOutputItems => Enum.GetValues(typeof(OutputFunctions));
        public Array OutputModeItems => Enum.GetValues(typeof(Solriro.Types.ConetEnums.OutputModes));
        public Array DelayTimerTypeItems => Enum.GetValues(typeof(DelayTimerTypes));
        public Array AnalogOutputTypeItems => Enum.GetValues(typeof(AnalogOutputTypes));
        public Array AlarmSelectionStateItems => Enum.GetValues(typeof(AlarmSelectionStates));
        public Array DirtyCheckItems => Enum.GetValues(typeof(DirtyCheckTypes));
        public Array BankSettingItems => Enum.GetValues(typeof(BankModes));
        public Array DigitTypeItems => Enum.GetValues(typeof(DigitTypes));
        public Array UserEdgeItems => Enum.GetValues(typeof(EdgeNums));

        #endregion

        #region IPageVmメソッド

        /// <summary>
        /// この画面ページに遷移する時に実行されるメソッド。
        /// </summary>
        public void EnterPage()
        {
            // The assertion records a design-level log entry when nothing is selected.
            ConetLog.Assert(AppManager.Instance.SelectedDevice != null, LogTypes.Designe, "設計上ここには来ない。");

            // If the selection is null, HgController and DisplaySettings evaluate to null and
            // IsOnline to false, so every command is disabled.
            ConetDevice = AppManager.Instance.SelectedDevice;
            // Properties are raised first so bindings re-read the new device's settings. Commands
            // are raised next because IsOnline now depends on the new device.
            RaiseAllPropertyChanged();
            RaiseCommandsCanExecuteChanged();
        }

        /// <summary>
        /// この画面ページから離脱する時に実行されるメソッド。
        /// </summary>
        public bool ExitPage()
        {
            // Returns true unconditionally, so leaving is never refused, even with unsent edits in
            // DisplaySettings.
            return true;
        }

        #endregion

        #region コマンドメソッド

        /// <summary>
        /// 「受信」ボタン: 本体から設定を読み込む。
        /// </summary>
        async void ExecuteReceiveDeviceCommandAsync()
        {
            // Cached once because the MainWindowVm property casts the main window's DataContext on
            // every access.
            var mainWindowVm = MainWindowVm;
            // Any answer other than Yes, including closing the dialog, cancels the read.
            if (mainWindowVm.ShowMessageDialog(Resources.MsgRecvSetting, MessageTypes.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            mainWindowVm.ShowSplash(Resources.MsgReadingSetting);
            // The controller is captured before Task.Run, so the background read and the later
            // error message use the device selected at click time.
            var controller = HgController;
            var task = Task.Run(() => controller.ReadSettings());
            // Continues only after both the read and WaitSplash complete, so task.Result below
            // does not block.
            await Task.WhenAll(task, mainWindowVm.WaitSplash());

            if (!task.Result)
            {
                // The error is shown while the splash is still up, and the splash closes
                // afterwards in both outcomes.
                mainWindowVm.ShowMessageDialog(controller.GetComErrorMessage(), MessageTypes.Error);
            }
            mainWindowVm.CloseSplash(true);

            // 読み込みでDisplaySettingsが作り直されるので、画面を更新する。
            RaiseAllPropertyChanged();

            // ペースト出来ないように事前に設定しておく。
            mainWindowVm.CancelCopyCommand.Execute(null);
        }

        /// <summary>
        /// 「送信」ボタン: 画面の設定を本体に書き込む。
        /// </summary>
        async void ExecuteSendDeviceCommandAsync()
        {
            var mainWindowVm = MainWindowVm;
            // The lock is checked before the confirmation, so a locked application never asks the
            // question.
            if (IsWriteLocked())
            {
                return;
            }
            if (mainWindowVm.ShowMessageDialog(Resources.MsgConnectSendSetting, MessageTypes.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            mainWindowVm.ShowSplash(Resources.MsgWritingSetting);
            var controller = HgController;
            var task = Task.Run(() => controller.WriteSettings());
            await Task.WhenAll(task, mainWindowVm.WaitSplash());

            // Unlike Receive, this shows a fixed resource message instead of the controller's
            // error text. It also neither refreshes bindings nor cancels the copy state.
            if (!task.Result)
            {
                mainWindowVm.ShowMessageDialog(Resources.MsgComErrorWriteSetting, MessageTypes.Error);
            }
            mainWindowVm.CloseSplash(true);
        }

        /// <summary>
        /// ティーチングダイアログを表示し、確定したしきい値を画面の設定に反映する。
        /// </summary>
        void ExecuteTeachingCommand()
        {
            // IsWriteLocked shows its own error dialog, so the command only needs to return.
            if (IsWriteLocked())
            {
                return;
            }

            var vm = new TeachingDialogVm();
            MainWindowVm.ShowDialogWindow(vm);
            // IsTeaching is read as soon as ShowDialogWindow returns. When it is false, the
            // thresholds are discarded and the page is left as it was.
            if (!vm.IsTeaching)
            {
                return;
            }

            // 教示モード・検知点はダイアログがDisplaySettingsに直接書いている。
            DisplaySettings.HighValue = vm.HighValue;
            // Both thresholds are copied into the same DisplaySettings object the page is bound
            // to.
            DisplaySettings.LowValue = vm.LowValue;
            // Raising DisplaySettings makes the bindings under it re-read the new High and Low
            // values.
            OnPropertyChanged(() => DisplaySettings);
        }

        /// <summary>
        /// キャリブレーションモードにしてから、キャリブレーションダイアログを表示する。
        /// 終了時のモード戻しはダイアログが行う。
        /// </summary>
        async void ExecuteCalibrationCommandAsync()
        {
            if (IsWriteLocked())
            {
                return;
            }

            var mainWindowVm = MainWindowVm;
            var controller = HgController;
            mainWindowVm.ShowSplash(Resources.MsgCalibrationDoing);
            // The out argument of WriteCalibrationMode is discarded. Only the boolean success
            // result is used.
            var task = Task.Run(() => controller.WriteCalibrationMode(true, out _));
            await Task.WhenAll(task, mainWindowVm.WaitSplash());
            // Here the splash closes before the result is checked, so any error appears after it
            // has gone.
            mainWindowVm.CloseSplash(true);

            // On failure the calibration dialog is not opened and the page is not refreshed.
            if (!task.Result)
            {
                mainWindowVm.ShowMessageDialog(controller.GetComErrorMessage(), MessageTypes.Error);
                return;
            }

            // RaiseAllPropertyChanged runs after ShowDialogWindow returns, so the page shows
            // values the dialog changed.
            mainWindowVm.ShowDialogWindow(new CalibrationDialogVm());
            // キャリブレーション値はダイアログの中で設定に反映される。
            RaiseAllPropertyChanged();
        }

        /// <summary>
        /// 光軸調整モードにしてから、光軸調整ダイアログを表示する。
        /// 終了時のモード戻しはダイアログが行う。
        /// </summary>
        async void ExecuteAxisAdjustmentCommandAsync()
        {
            if (IsWriteLocked())
            {
                return;
            }

            var mainWindowVm = MainWindowVm;
            var controller = HgController;
            mainWindowVm.ShowSplash(Resources.MsgOpticalAxisAdjustmentDoing);
            // Same sequence as calibration, but it switches the controller into axis adjustment
            // mode.
            var task = Task.Run(() => controller.WriteAxisAdjustmentMode(true, out _));
            await Task.WhenAll(task, mainWindowVm.WaitSplash());
            mainWindowVm.CloseSplash(true);

            if (!task.Result)
            {
                // Failure shows a fixed resource message rather than
                // controller.GetComErrorMessage().
                mainWindowVm.ShowMessageDialog(Resources.MsgOpticalAxisAdjustmentStartFailure, MessageTypes.Error);
                return;
            }

            // No refresh follows this dialog, unlike the calibration and bank dialogs.
            mainWindowVm.ShowDialogWindow(new AxisAdjustmentDialogVm());
        }

        /// <summary>
        /// バンク操作ダイアログを表示する。
        /// </summary>
        void ExecuteBankOperationDialogCommand()
        {
            if (IsWriteLocked())
            {
                return;
            }

            // The bank dialog is opened without a prior mode switch or splash.
            MainWindowVm.ShowDialogWindow(new BankDialogVm());
            // バンクの読み込みで設定が変わるので、画面を更新する。
            RaiseAllPropertyChanged();
        }

        #endregion

        #region private

        /// <summary>
        /// メイン画面のVM
        /// </summary>
        MainWindowVm MainWindowVm => (MainWindowVm)Application.Current.MainWindow.DataContext;

        /// <summary>
        /// 書き込み禁止ならメッセージを表示する。
        /// </summary>
        /// <returns>書き込み禁止ならtrue</returns>
        bool IsWriteLocked()
        {
            // The setting is read on every call, so a change to the lock takes effect on the next
            // click.
            if (AppSettings.Instance.IsWriteLock)
            {
                MainWindowVm.ShowMessageDialog(Resources.MsgWriteLock, MessageTypes.Error);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lists each command by hand. A command not added here keeps a stale enabled state after a
        /// device change.
        /// </summary>
        void RaiseCommandsCanExecuteChanged()
        {
            ReceiveDeviceCommand.RaiseCanExecuteChanged();
            SendDeviceCommand.RaiseCanExecuteChanged();
            TeachingCommand.RaiseCanExecuteChanged();
            CalibrationCommand.RaiseCanExecuteChanged();
            AxisAdjustmentCommand.RaiseCanExecuteChanged();
            BankOperationDialogCommand.RaiseCanExecuteChanged();
        }

        #endregion
    }
}
