/*
 * Drives the main window. It owns the main page view model, the file, device and copy/paste
 * commands, and the host side of every dialog and splash. Commands that depend on the device are
 * built through DeviceCommand, so one RaiseCanExecuteChanged pass refreshes them after each
 * selection or copy change. Selection goes through SelectDevice, which lets the current page
 * refuse to leave and then notifies open dialogs and re-enters the page. Dialogs open modally
 * through ShowDialogWindow, and device reads and writes run off the UI thread inside
 * RunWithSplash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using CommonUI.UserControls.DeviceTree;
using Microsoft.Win32;
using Solriro.Models;
using Solriro.Models.Managers;
using SolveRex;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.View;
using BelriNor.ViewModel.Dialogs;
using BelriNor.ViewModel.Pages;

namespace BelriNor.ViewModel
{
    /// <summary>
    /// メイン画面のViewModel。
    /// デバイスツリー、メインページ、メニュー、ダイアログとスプラッシュの表示をまとめます。
    /// ページとダイアログは Application.Current.MainWindow.DataContext からこのクラスを使います。
    /// </summary>
    public class MainWindowVm : ViewModelBase
    {
        #region フィールド

        /// <summary>
        /// スプラッシュの最低表示時間(ms)
        /// </summary>
        private const int SplashMinimumMilliseconds = 500;

        /// <summary>
        /// メインページのViewModel
        /// </summary>
        private readonly MainPageVm mainPageVm = new MainPageVm();

        /// <summary>
        /// 表示中のダイアログ(選択デバイスの変更を通知する)
        /// </summary>
        private readonly List<IDialogVm> openDialogs = new List<IDialogVm>();

        /// <summary>
        /// 選択デバイスで実行可否が変わるコマンド
        /// </summary>
        private readonly List<DelegateCommand> deviceCommands = new List<DelegateCommand>();

        /// <summary>
        /// 表示中のスプラッシュ
        /// </summary>
        private SplashWindow splashWindow;

        /// <summary>
        /// コピー元のデバイス
        /// </summary>
        private ConetDevice copyDevice;

        /// <summary>
        /// Backing fields of the two mask flags below; assign them through the properties so
        /// bindings are notified.
        /// </summary>
        private bool overlayVisiblity;

        private bool isVisibleLoggingMask;

        #endregion

        /// <summary>
        /// Commands that do not depend on the selection are plain DelegateCommands. Commands whose
        /// enabled state depends on SelectedDevice or the copy source are built through
        /// DeviceCommand, so they are re-queried together.
        /// </summary>
        public MainWindowVm()
        {
            NewFileCommand = new DelegateCommand(ExecuteNewFileCommand);
            OpenFileCommand = new DelegateCommand(ExecuteOpenFileCommand);
            // A file opened read-only is never overwritten in place: the empty path sends SaveFile
            // to the save dialog instead. For example, with LastFilePath set but
            // IsFileReadOnlyOpen true, Save behaves like Save As.
            SaveFileCommand = new DelegateCommand(() => SaveFile(AppSettings.Instance.IsFileReadOnlyOpen ? string.Empty : AppSettings.Instance.LastFilePath));
            SaveFileAsCommand = new DelegateCommand(() => SaveFile(string.Empty));
            // Closing the main window runs its Closing handler, which calls Exit and may cancel
            // the close.
            ExitCommand = new DelegateCommand(() => Application.Current.MainWindow.Close());
            AddUnitCommand = new DelegateCommand(ExecuteAddUnitCommand);
            AddMonitoringObjectCommand = new DelegateCommand(ExecuteAddMonitoringObjectCommand);
            IODDRegistCommand = new DelegateCommand(ExecuteIODDRegistCommand);
            // Each of these creates a new dialog view model on every execution, and
            // ShowDialogWindow returns only after the dialog has closed.
            CompareCommand = new DelegateCommand(() => ShowDialogWindow(new DeviceSelectDialogVm()));
            DiagnosticInfomationCommand = new DelegateCommand(() => ShowDialogWindow(new DiagnosticInfomationDialogVm()));
            OptionCommand = new DelegateCommand(() => ShowDialogWindow(new OptionDialogVm()));
            EthernetIpChangeCommand = new DelegateCommand(() => ShowDialogWindow(new EthernetIpChangeDialogVm()));
            VersionInformationCommand = new DelegateCommand(() => ShowDialogWindow(new VersionInformationDialogVm()));
            LanguageCommand = new DelegateCommand(ExecuteLanguageCommand);
            CancelCopyCommand = new DelegateCommand(ExecuteCancelCopyCommand);

            // Removal needs a selected device that AppManager still contains. With no selection,
            // an empty id is checked instead of null.
            RemoveDeviceCommand = DeviceCommand(ExecuteRemoveDeviceCommand, () => AppManager.Instance.IsDeviceContains(SelectedDevice?.Id ?? string.Empty));
            // Configuration editing is limited to HG units that are offline.
            ConfigurationCommand = DeviceCommand(ExecuteConfigurationCommand, () => SelectedDevice is HGUnit && !SelectedDevice.IsOnline);
            // Only offline tree items of the three listed device types can go online; any other
            // selection leaves the command disabled.
            GoOnlineCommand = DeviceCommand(ExecuteGoOnlineCommand, () => SelectedDevice is IDeviceTreeItem && !SelectedDevice.IsOnline
                && (SelectedDevice is HGUnit || SelectedDevice is PXController || SelectedDevice is HLGController));
            // Copying needs an ISetting device that does not report CanCopy as Impossible.
            CopyCommand = DeviceCommand(ExecuteCopyCommand, () => SelectedDevice is ISetting setting && setting.CanCopy() != CopyStatus.Impossible);
            // Paste and select-and-paste share one enabling rule, CanExecutePasteCommand.
            PasteCommand = DeviceCommand(ExecutePasteCommand, CanExecutePasteCommand);
            SelectAndPasteCommand = DeviceCommand(() => ExecuteSelectAndPasteCommand(), CanExecutePasteCommand);
            NotificationCommand = DeviceCommand(() => ShowDialogWindow(new NotificationDialogVm(SelectedDevice)), () => SelectedDevice != null);
            // After the bank initialization dialog closes, the page is left and re-entered so it
            // shows the device as the dialog left it.
            BankInitCommand = DeviceCommand(() => { ShowDialogWindow(new BankInitDialogVm()); RefreshPage(); }, () => SelectedDevice is HLGController && SelectedDevice.IsOnline);
            // SLMP settings are available only for an online HL-G controller.
            SLMPSettingCommand = DeviceCommand(() => ShowDialogWindow(new SLMPSettingDialogVm()), () => SelectedDevice is HLGController && SelectedDevice.IsOnline);

            // メイン画面がある間、全デバイスのツリーの値とエラー、アラームを読む
            PollingManager.Instance.ReadAllTreeValue++;
            // Both counts are lowered again in Exit, so these reads last exactly as long as the
            // main window stays open.
            PollingManager.Instance.ReadAllDeviceErrorAndAlarm++;
        }

        #region プロパティ

        /// <summary>
        /// 表示しているページのViewModel(メインページ)
        /// </summary>
        public IPageVm CurrentPageVm => mainPageVm;

        /// <summary>
        /// デバイスツリーに表示する編集中のデバイス(子を持つデバイスの子はツリーの下位に表示)
        /// </summary>
        public List<IDeviceTreeItem> Devices => AppManager.Instance.EditDevices
            .Where(device => AppManager.Instance.IsDeviceContains(device.Id))
            .OfType<IDeviceTreeItem>()
            .ToList();

        /// <summary>
        /// 選択中のデバイス
        /// </summary>
        public ConetDevice SelectedDevice => AppManager.Instance.SelectedDevice;

        /// <summary>
        /// 画面全体を覆うオーバーレイを表示するか
        /// </summary>
        public bool OverlayVisiblity
        {
            get { return overlayVisiblity; }
            // Raises PropertyChanged on every assignment, even when the value is the same.
            set
            {
                overlayVisiblity = value;
                OnPropertyChanged(() => OverlayVisiblity);
            }
        }

        /// <summary>
        /// ロギング中に画面の操作を止めるマスクを表示するか
        /// </summary>
        public bool IsVisibleLoggingMask
        {
            get { return isVisibleLoggingMask; }
            set
            {
                isVisibleLoggingMask = value;
                OnPropertyChanged(() => IsVisibleLoggingMask);
            }
        }

        #endregion

        #region コマンド

        public DelegateCommand NewFileCommand { get; private set; }
        public DelegateCommand OpenFileCommand { get; private set; }
        public DelegateCommand SaveFileCommand { get; private set; }
        public DelegateCommand SaveFileAsCommand { get; private set; }
        public DelegateCommand ExitCommand { get; private set; }

        /// <summary>
        /// ユニット追加(パラメータ：AddUnitTypes)
        /// </summary>
        public DelegateCommand AddUnitCommand { get; private set; }
        public DelegateCommand AddMonitoringObjectCommand { get; private set; }
        public DelegateCommand RemoveDeviceCommand { get; private set; }

        /// <summary>
        /// オフラインのHGユニットの構成編集
        /// </summary>
        public DelegateCommand ConfigurationCommand { get; private set; }
        public DelegateCommand GoOnlineCommand { get; private set; }
        public DelegateCommand CopyCommand { get; private set; }
        public DelegateCommand PasteCommand { get; private set; }
        public DelegateCommand SelectAndPasteCommand { get; private set; }
        public DelegateCommand CancelCopyCommand { get; private set; }
        public DelegateCommand CompareCommand { get; private set; }
        public DelegateCommand NotificationCommand { get; private set; }
        public DelegateCommand DiagnosticInfomationCommand { get; private set; }
        public DelegateCommand BankInitCommand { get; private set; }
        public DelegateCommand SLMPSettingCommand { get; private set; }
        public DelegateCommand IODDRegistCommand { get; private set; }
        public DelegateCommand OptionCommand { get; private set; }
        public DelegateCommand EthernetIpChangeCommand { get; private set; }

        /// <summary>
        /// 表示言語の変更(パラメータ：LCID)
        /// </summary>
        public DelegateCommand LanguageCommand { get; private set; }
        public DelegateCommand VersionInformationCommand { get; private set; }

        #endregion

        #region メッセージ、スプラッシュ、ダイアログ

        /// <summary>
        /// メッセージを表示します。
        /// </summary>
        public MessageBoxResult ShowMessageDialog(string message, MessageTypes type)
        {
            // Messages are owned by ActiveWindow, so one raised from inside a dialog sits over
            // that dialog rather than over the main window.
            return MessageDialog.ShowDialog(type, message, ActiveWindow);
        }

        /// <summary>
        /// 警告アイコン付きでメッセージを表示します。
        /// </summary>
        public MessageBoxResult ShowWarningDialog(string message, MessageTypes type)
        {
            // Uses the same owner rule as ShowMessageDialog; only the icon differs.
            return MessageDialog.ShowDialog(type, message, ActiveWindow, iconType: MessageBoxIcon.Warning);
        }

        /// <summary>
        /// スプラッシュを表示します。
        /// </summary>
        /// <param name="message">表示するメッセージ</param>
        /// <param name="cancelAction">キャンセルボタンの処理。nullならキャンセルできない。</param>
        public void ShowSplash(string message, Action cancelAction = null)
        {
            // Only one splash is tracked, so one that is still open is closed before the new one
            // replaces it in splashWindow.
            splashWindow?.CloseSplash();
            // Centered over the active window, which means over a dialog when a dialog is in
            // front.
            splashWindow = new SplashWindow(message, cancelAction) { Owner = ActiveWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            splashWindow.Show();
        }

        /// <summary>
        /// スプラッシュを最低限表示しておく時間を待ちます。処理のTaskと一緒に待ってください。
        /// </summary>
        public Task WaitSplash(int milliseconds = SplashMinimumMilliseconds)
        {
            // This is only a delay, and callers await it together with their work. For example, a
            // 200 ms read still keeps the splash up for the full 500 ms, while a 900 ms read is
            // not extended at all.
            return Task.Delay(milliseconds);
        }

        /// <summary>
        /// スプラッシュを閉じます。
        /// </summary>
        /// <param name="isWaited">WaitSplashで最低表示時間を待ったか。待っていなければ待ってから閉じる。</param>
        public async void CloseSplash(bool isWaited = false)
        {
            // The field is cleared before waiting, so a ShowSplash call made during the wait keeps
            // its new splash; this call closes only the splash captured here.
            var closingSplash = splashWindow;
            splashWindow = null;
            if (!isWaited)
            {
                // Without an earlier WaitSplash, the splash stays at least another
                // SplashMinimumMilliseconds from this point.
                await WaitSplash();
            }
            closingSplash?.CloseSplash();
        }

        /// <summary>
        /// ダイアログをモーダル表示します。ダイアログが閉じてから戻ります。
        /// </summary>
        public void ShowDialogWindow(IDialogVm dialogVm)
        {
            // The dialog gets this window's message, splash and dialog functions. Nested dialogs
            // it opens are therefore wired the same way and tracked in openDialogs.
            dialogVm.ShowMessageDialog = ShowMessageDialog;
            dialogVm.ShowWarningDialog = ShowWarningDialog;
            dialogVm.ShowSplash = ShowSplash;
            // Dialogs close the splash without the extra wait, so any minimum display time must
            // come from their own WaitSplash call.
            dialogVm.CloseSplash = () => CloseSplash(true);
            dialogVm.WaitSplash = () => WaitSplash();
            dialogVm.ShowDialogWindow = ShowDialogWindow;

            // Owned by the active window, so a dialog opened from another dialog stays in front of
            // its parent.
            var window = new DialogWindow(dialogVm) { Owner = ActiveWindow };
            // The view model's close action shuts exactly this window.
            dialogVm.CloseDialogWindow = window.Close;
            // EnterDialog runs only once the window has loaded its page, not when the view model
            // is handed over.
            window.Loaded += (sender, e) => dialogVm.EnterDialog();

            // The dialog is listed only while ShowDialog blocks, so SelectDevice notifies only
            // dialogs that are open. ExitDialog runs after the dialog has been removed from the
            // list.
            openDialogs.Add(dialogVm);
            window.ShowDialog();
            openDialogs.Remove(dialogVm);
            dialogVm.ExitDialog();
        }

        /// <summary>
        /// スプラッシュを表示したまま、デバイスとの通信を画面のスレッドの外で行います。
        /// </summary>
        /// <returns>通信の結果</returns>
        private async Task<bool> RunWithSplash(string message, Func<bool> communication)
        {
            // The splash has no cancel action, so device communication run here cannot be
            // cancelled from it.
            ShowSplash(message);
            // Task.Run moves the communication off the UI thread, so the splash keeps rendering
            // meanwhile.
            var communicationTask = Task.Run(communication);
            // Waits for both the work and the minimum splash time, so the splash closes when the
            // later of the two finishes.
            await Task.WhenAll(communicationTask, WaitSplash());
            CloseSplash(true);
            // Result does not block here, because WhenAll has already seen the task complete.
            return communicationTask.Result;
        }

        /// <summary>
        /// 起動メニューを表示し、選択に従って新規作成、ファイルを開く、デバイスの読み込みを行います。
        /// </summary>
        public void ShowStartupDialog()
        {
            var startupDialogVm = new StartupDialogVm();
            ShowDialogWindow(startupDialogVm);
            // Choices other than the two cases below need no further action here.
            switch (startupDialogVm.ResultSelectedType)
            {
                case StartupDialogVm.SelectTypes.OpenFile:
                    ExecuteOpenFileCommand();
                    break;
                case StartupDialogVm.SelectTypes.ReadDevice:
                    // Only items marked enabled are added and read; the device objects come from
                    // the dialog's detected items.
                    AddOnlineDevices(startupDialogVm.SelectedItems.Where(item => item.IsEnabled).Select(item => item.ConetDevice).ToList());
                    break;
            }
        }

        /// <summary>
        /// ダイアログの親にする、現在アクティブなウィンドウ
        /// </summary>
        private static Window ActiveWindow =>
            Application.Current.Windows.OfType<Window>().LastOrDefault(window => window.IsActive) ?? Application.Current.MainWindow;

        #endregion

        #region デバイス選択

        /// <summary>
        /// デバイスツリーで選択されたデバイスを選択デバイスにし、ページとダイアログに通知します。
        /// </summary>
        /// <returns>表示中のページが移動を拒否したらfalse</returns>
        public bool SelectDevice(ConetDevice device)
        {
            // Reselecting the current device, including null when nothing is selected, succeeds
            // without leaving or re-entering the page.
            if (device == SelectedDevice)
            {
                return true;
            }

            // With no tab page shown, nothing can refuse the move. Otherwise ExitPage can veto it,
            // and then the selection stays unchanged.
            if (mainPageVm.CurrentTabPageVm != null && !mainPageVm.ExitPage())
            {
                return false;
            }

            // The selection is stored before the dialogs are notified and the page is entered, so
            // both see the new device.
            AppManager.Instance.SelectedDevice = device;
            openDialogs.ForEach(dialog => dialog.SelectedDeviceChanged());
            mainPageVm.EnterPage();
            // The command states depend on SelectedDevice, so every registered device command is
            // re-queried last.
            deviceCommands.ForEach(command => command.RaiseCanExecuteChanged());
            return true;
        }

        /// <summary>
        /// デバイスの追加、削除の後にツリーを更新し、選択状態のデバイスを選択し直します。
        /// </summary>
        private void UpdateDevices()
        {
            // Raising Devices makes bindings re-read the filtered list from AppManager.
            OnPropertyChanged(() => Devices);
            // The edit device still flagged IsSelected decides the selection; if none is flagged,
            // SelectDevice receives null.
            var selected = AppManager.Instance.EditDevices.OfType<IDeviceTreeItem>().FirstOrDefault(item => item.IsSelected);
            if (!SelectDevice(selected as ConetDevice))
            {
                // 移動を拒否されたら、選択を元に戻す
                ((IDeviceTreeItem)SelectedDevice).IsSelected = true;
            }
        }

        /// <summary>
        /// デバイスの内容が変わった後、表示中のページに入り直して表示を更新します。
        /// </summary>
        private void RefreshPage()
        {
            // Leaving and re-entering reloads the page. If the page refuses to leave, it is not
            // refreshed.
            if (mainPageVm.CurrentTabPageVm == null || mainPageVm.ExitPage())
            {
                mainPageVm.EnterPage();
            }
        }

        private DelegateCommand DeviceCommand(Action execute, Func<bool> canExecute)
        {
            // Registering the command here is what lets SelectDevice, copy and cancel-copy refresh
            // its enabled state.
            var command = new DelegateCommand(execute, canExecute);
            deviceCommands.Add(command);
            return command;
        }

        #endregion

        #region ファイル

        private void ExecuteNewFileCommand()
        {
            // Unsaved edits are discarded only if the user confirms.
            if (!ConfirmDiscard())
            {
                return;
            }

            // Clears the project and releases the lock on the previous file path before forgetting
            // that path. The new empty project counts as saved.
            AppManager.Instance.ClearDevices();
            LockManager.Instance.ReleaseOwnership(AppSettings.Instance.LastFilePath);
            AppSettings.Instance.LastFilePath = string.Empty;
            AppManager.Instance.IsSaved = true;
            // The tree is rebuilt, and the selection follows whichever tree item is still flagged
            // selected.
            UpdateDevices();
        }

        private async void ExecuteOpenFileCommand()
        {
            var dialog = new OpenFileDialog { Filter = Resources.OtherFileDialogFilter };
            // The file is chosen before the discard question, so cancelling the file dialog asks
            // nothing.
            if (dialog.ShowDialog(Application.Current.MainWindow) != true || !ConfirmDiscard())
            {
                return;
            }

            ShowSplash(Resources.MsgFileOpening);
            // Dispatcher.Invoke runs the error dialog on the UI thread and blocks the caller until
            // the answer comes back, whichever thread the loader calls from.
            var isOpened = await AppManager.Instance.ProjectFileOpen(dialog.FileName, error =>
                Application.Current.Dispatcher.Invoke(() => IsContinuedOnDeserializeError(error)));
            // Closed without isWaited, so the splash stays up at least the minimum time after
            // loading ends.
            CloseSplash();
            if (isOpened)
            {
                // The tree is rebuilt only when the open succeeded.
                UpdateDevices();
            }
        }

        /// <summary>
        /// 読み込みエラーを表示し、読み込みを続けるかを返します。
        /// </summary>
        private bool IsContinuedOnDeserializeError(FileHelper.DeserializeErrors error)
        {
            // None continues silently. Minor version mismatches show a warning and continue
            // loading. Major version mismatches, a failed hash check and any other error show an
            // error and stop the load.
            switch (error)
            {
                case FileHelper.DeserializeErrors.None:
                    return true;
                case FileHelper.DeserializeErrors.MinorFileVersionOldMismatch:
                    ShowWarningDialog(Resources.MsgFileMinorOldVersionMissing, MessageTypes.OK);
                    return true;
                case FileHelper.DeserializeErrors.MinorFileVersionNewMismatch:
                    ShowWarningDialog(Resources.MsgFileMinorNewVersionMissing, MessageTypes.OK);
                    return true;
                case FileHelper.DeserializeErrors.MajorFileVersionOldMismatch:
                    ShowMessageDialog(Resources.MsgFileMajorOldVersionMissing, MessageTypes.Error);
                    return false;
                case FileHelper.DeserializeErrors.MajorFileVersionNewMismatch:
                    ShowMessageDialog(Resources.MsgFileNewVersionMissing, MessageTypes.Error);
                    return false;
                case FileHelper.DeserializeErrors.HashVerificationError:
                    ShowMessageDialog(Resources.MsgFileTampering, MessageTypes.Error);
                    return false;
                default:
                    ShowMessageDialog(Resources.MsgFileLoadFailure, MessageTypes.Error);
                    return false;
            }
        }

        /// <summary>
        /// 編集中の設定をファイルに保存します。
        /// </summary>
        /// <param name="filePath">保存先。空ならファイル選択ダイアログで選ぶ。</param>
        private void SaveFile(string filePath)
        {
            // An empty path opens the save dialog, and cancelling that dialog returns without
            // saving.
            if (string.IsNullOrEmpty(filePath))
            {
                // The dialog starts with the default file name from the resources.
                var dialog = new SaveFileDialog { Filter = Resources.OtherFileDialogFilter, FileName = Resources.DefultSaveFileName };
                if (dialog.ShowDialog(Application.Current.MainWindow) != true)
                {
                    return;
                }
                filePath = dialog.FileName;
            }

            // Results not handled below count as success and show nothing.
            switch (AppManager.Instance.ProjectFileSave(filePath))
            {
                case AppManager.ProjectFileSaveResult.NoOwnership:
                    ShowMessageDialog(Resources.FileSaveReadOnly, MessageTypes.Error);
                    break;
                case AppManager.ProjectFileSaveResult.SaveFailed:
                    ShowMessageDialog(Resources.MsgFileSaveFailure, MessageTypes.Error);
                    break;
            }
        }

        /// <summary>
        /// 保存していない編集中の設定を破棄してよいかを確認します。
        /// </summary>
        private bool ConfirmDiscard()
        {
            // The question is asked only when there are unsaved edits and at least one device. Its
            // wording depends on whether the selected device is online.
            return AppManager.Instance.IsSaved
                || !AppManager.Instance.EditDevices.Any()
                || ShowMessageDialog(SelectedDevice?.IsOnline == true ? Resources.MsgExitOnlineEdit : Resources.MsgExitOfflineEdit, MessageTypes.YesNo) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// メイン画面を閉じてよいかを確認します。閉じるならアプリの終了処理を行います。
        /// </summary>
        public bool Exit()
        {
            // A page that refuses to leave, or a declined discard, keeps the window open, and
            // nothing below runs.
            if ((mainPageVm.CurrentTabPageVm != null && !mainPageVm.ExitPage()) || !ConfirmDiscard())
            {
                return false;
            }

            // These undo the counts raised in the constructor.
            PollingManager.Instance.ReadAllTreeValue--;
            PollingManager.Instance.ReadAllDeviceErrorAndAlarm--;
            AppManager.Instance.AppManagerEnd();
            return true;
        }

        private void ExecuteLanguageCommand(object parameter)
        {
            // Nothing changes unless the user agrees to the restart.
            if (ShowMessageDialog(Resources.MsgLanguageChangeReboot, MessageTypes.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            // Convert.ToInt32 accepts the LCID as either a number or a numeric string from the
            // command parameter.
            AppSettings.Instance.DisplayLanguage = Convert.ToInt32(parameter);
            // The restart flag is set before closing. Window_Closing clears it again if the close
            // is refused.
            App.RestartAfterExit = true;
            Application.Current.MainWindow.Close();
        }

        #endregion

        #region デバイスの追加、削除、オンライン

        private void ExecuteAddUnitCommand(object parameter)
        {
            var unitSelectDialogVm = new UnitSelectDialogVm((AddUnitTypes)parameter);
            ShowDialogWindow(unitSelectDialogVm);
            // Any result other than OK adds nothing.
            if (unitSelectDialogVm.Result != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // An offline selection takes precedence; the online devices are added only when there
            // is none.
            if (unitSelectDialogVm.SelectedOfflineConetDevice != null)
            {
                AddOfflineDevice(unitSelectDialogVm.SelectedOfflineConetDevice.Product);
            }
            else
            {
                AddOnlineDevices(unitSelectDialogVm.SelectedOnlineConetDevcies);
            }
        }

        /// <summary>
        /// 製品情報からオフラインのデバイスを作って追加します。
        /// </summary>
        private void AddOfflineDevice(Product product)
        {
            ConetDevice device;
            // The product key picks the device class. The two HG keys both give an HGUnit, and any
            // key not listed becomes an HLGController.
            switch (product.Key)
            {
                case AppManager.HgtUsbProductId:
                case AppManager.HgtRs485ProductId:
                    device = new HGUnit(product);
                    break;
                case AppManager.Px300UsbProductId:
                    device = new PXController(product);
                    break;
                case AppManager.ScLg2CefProductId:
                    device = new IOLinkMasterLG2(product);
                    break;
                case AppManager.MonitoringObjectProductId:
                    device = new MonitoringObject(product);
                    break;
                default:
                    device = new HLGController(product);
                    break;
            }

            // A new offline device marks the project unsaved.
            AppManager.Instance.AddDevice(device);
            AppManager.Instance.IsSaved = false;
            UpdateDevices();
        }

        /// <summary>
        /// 検出したデバイスを追加し、デバイスから情報と設定を読み込みます。
        /// </summary>
        private async void AddOnlineDevices(List<ConetDevice> devices)
        {
            // The devices appear in the tree before their settings are read, so they are shown
            // while the splash runs.
            devices.ForEach(AppManager.Instance.AddDevice);
            UpdateDevices();

            // ToList reads every device before All checks the results, so one failure does not
            // skip the rest. For example, with three devices where the second fails, all three are
            // read, the result is false, and one warning is shown.
            if (!await RunWithSplash(Resources.MsgReadingSetting, () => devices.Select(AppManager.Instance.UpdateDeviceOf).ToList().All(isRead => isRead)))
            {
                ShowMessageDialog(Resources.MsgComErrorSensor, MessageTypes.Warning);
            }
            // The page is refreshed whether or not every read succeeded.
            RefreshPage();
        }

        private void ExecuteAddMonitoringObjectCommand()
        {
            // The product information is looked up by the monitoring object's key.
            AddOfflineDevice(ConetManager.Instance.ProductInfo[AppManager.MonitoringObjectProductId]);
        }

        private void ExecuteIODDRegistCommand()
        {
            var ioddReadSampleDialogVm = new IODDReadSampleDialogVm();
            ShowDialogWindow(ioddReadSampleDialogVm);
            // マスタ作成が押されたら、オフラインのIO-Linkマスタを追加する
            if (ioddReadSampleDialogVm.Result)
            {
                AddOfflineDevice(ConetManager.Instance.ProductInfo[AppManager.ScLg2CefProductId]);
            }
        }

        private void ExecuteRemoveDeviceCommand()
        {
            // The device is captured first, because removal and UpdateDevices change
            // SelectedDevice.
            var device = SelectedDevice;
            // HG units and other devices get different confirmation texts.
            var message = device is HGUnit ? Resources.MsgDeleteComUnit : Resources.MsgControllerDelete;
            if (ShowMessageDialog(message, MessageTypes.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            // A device that is the copy source stops being the source before it is removed, so
            // later paste checks do not refer to it.
            if (device == copyDevice)
            {
                ExecuteCancelCopyCommand();
            }
            // After removal, only HLGController instances are disposed.
            AppManager.Instance.RemoveDevice(device);
            (device as HLGController)?.Dispose();
            AppManager.Instance.IsSaved = false;
            UpdateDevices();
        }

        private void ExecuteConfigurationCommand()
        {
            // The command is enabled only for an HGUnit, so the cast matches the selection.
            var unit = (HGUnit)SelectedDevice;
            var configurationDialogVm = new ConfigurationDialogVm(unit);
            ShowDialogWindow(configurationDialogVm);
            if (!configurationDialogVm.Result)
            {
                return;
            }

            // 構成画面の並び(上が最後)でコントローラーを作り直す。既存のコントローラーは設定を残す。
            var controllers = configurationDialogVm.Configurations.Reverse().Select((item, index) =>
            {
                // Controllers are matched by Id, so existing ones keep their settings, and
                // unmatched items get a new HGController.
                var controller = unit.Children_.FirstOrDefault(child => child.Id == item.Id) ?? new HGController(item.Product);
                // The list is reversed before numbering. With items A, B and C shown top to
                // bottom, C gets 0, B gets 1 and A gets 2.
                controller.ControllerNo = (byte)index;
                controller.WriteLabel(item.Label);
                return controller;
            }).ToList();
            // ToList has already run every lookup, so clearing the children does not affect the
            // controllers collected above.
            unit.ClearController();
            controllers.ForEach(unit.AddController);
            AppManager.Instance.IsSaved = false;
            UpdateDevices();
        }

        private async void ExecuteGoOnlineCommand()
        {
            // The offline device is captured before it is swapped out of AppManager.
            var offlineDevice = SelectedDevice;
            var goOnlineDialogVm = new GoOnlineDialogVm(offlineDevice, ((IDeviceTreeItem)offlineDevice).ConnectionType);
            ShowDialogWindow(goOnlineDialogVm);
            if (goOnlineDialogVm.Result != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // The detected online device replaces the offline one in the device list.
            var onlineDevice = goOnlineDialogVm.SelectedItem.ConetDevice;
            AppManager.Instance.RemoveDevice(offlineDevice);
            AppManager.Instance.AddDevice(onlineDevice);
            UpdateDevices();

            // A failed read only shows a warning. The offer to send settings comes only after a
            // successful read and only when pasting is possible.
            if (!await RunWithSplash(Resources.MsgReadingSetting, () => AppManager.Instance.UpdateDeviceOf(onlineDevice)))
            {
                ShowMessageDialog(Resources.MsgComErrorSensor, MessageTypes.Warning);
            }
            // オフラインで編集した設定を、接続したデバイスに送るか確認する
            else if (offlineDevice is ISetting offlineSetting && offlineSetting.CanPaste(onlineDevice) != PasteStatus.Impossible
                && ShowMessageDialog(Resources.MsgConnectSendSetting, MessageTypes.YesNo) == MessageBoxResult.Yes)
            {
                // Paste fills the online device object, then WriteSettings sends it off the UI
                // thread. A write failure shows the device's own communication message.
                offlineSetting.Paste(onlineDevice);
                if (!await RunWithSplash(Resources.MsgWritingSetting, ((ISetting)onlineDevice).WriteSettings))
                {
                    ShowMessageDialog(onlineDevice.GetComErrorMessage(), MessageTypes.Warning);
                }
            }
            // The page is refreshed on every path that gets past the dialog.
            RefreshPage();
        }

        #endregion

        #region コピー、貼り付け

        private void ExecuteCopyCommand()
        {
            // Cancelling first clears the clipping mark of an earlier source, so only one device
            // is marked at a time.
            ExecuteCancelCopyCommand();
            copyDevice = SelectedDevice;
            ((IDeviceTreeItem)copyDevice).IsClipping = true;
            // Paste enabling depends on copyDevice, so all device commands are re-queried.
            deviceCommands.ForEach(command => command.RaiseCanExecuteChanged());
        }

        private bool CanExecutePasteCommand()
        {
            // Pasting needs a copy source, a different selected ISetting device, and a CanPaste
            // result other than Impossible.
            return copyDevice != null && SelectedDevice != copyDevice && SelectedDevice is ISetting
                && ((ISetting)copyDevice).CanPaste(SelectedDevice) != PasteStatus.Impossible;
        }

        private void ExecutePasteCommand()
        {
            var pasteDevice = SelectedDevice;
            // A failed paste returns without a message and leaves the saved flag unchanged.
            if (!((ISetting)copyDevice).Paste(pasteDevice))
            {
                return;
            }

            (pasteDevice as HLGController)?.CopyCompleted();
            // For a source that is not an HLG controller the count is null, null > 0 is false, and
            // the plain pasted message is shown.
            var isOutOfRange = (copyDevice as HLGController)?.PasteOutRangeParams.Count > 0;
            ShowMessageDialog(isOutOfRange ? Resources.MsgHLGPastedValueOutRange : Resources.MsgPasted, MessageTypes.OK);
            AppManager.Instance.IsSaved = false;
            RefreshPage();
        }

        private void ExecuteSelectAndPasteCommand()
        {
            var selectAndPasteDialogVm = new SelectAndPasteDialogVm(copyDevice, SelectedDevice);
            ShowDialogWindow(selectAndPasteDialogVm);
            // Without a paste there is nothing to mark or refresh.
            if (!selectAndPasteDialogVm.PasteDone)
            {
                return;
            }

            // Each pasted HL-G controller gets CopyCompleted; other pasted device types need no
            // follow-up.
            selectAndPasteDialogVm.PastedDevices.OfType<HLGController>().ToList().ForEach(controller => controller.CopyCompleted());
            AppManager.Instance.IsSaved = false;
            RefreshPage();
        }

        /// <summary>
        /// コピーを取り消します(貼り付けできなくする)。
        /// </summary>
        private void ExecuteCancelCopyCommand()
        {
            // With nothing copied, this does nothing and raises nothing.
            if (copyDevice == null)
            {
                return;
            }

            ((IDeviceTreeItem)copyDevice).IsClipping = false;
            copyDevice = null;
            // Paste becomes unavailable, so the device commands are re-queried.
            deviceCommands.ForEach(command => command.RaiseCanExecuteChanged());
        }

        #endregion
    }
}
