/*
 * Drives the startup dialog: it lists the devices and unknown COM ports found by the application
 * managers, keeps their selection and enabled state current, and records which start option was
 * confirmed with OK. EnterDialog fills the list, opens communication and starts a one-second
 * timer, and ExitDialog stops both. Each tick refreshes devices on a pool thread and then rebuilds
 * Items on the UI thread through ItemsUpdate. The warning and COM port commands stop polling while
 * their own dialogs are open and then refresh. synchronizationObject serializes timer refreshes
 * with the warning command so that they never overlap.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Solriro.Models.Managers;
using SolveRex;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.Utilities.Helpers;
using BelriNor.ViewModel.Items;
using BelriNor.Drivers.HLG.Command;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// 画面描画後に通信を行います。
    /// </summary>
    public class StartupDialogVm : ViewModelBase, IDialogVm
    {
        #region フィールド

        /// <summary>
        /// Polling timer: its Elapsed event runs on a pool thread, which is why the handler
        /// marshals list changes to the dispatcher.
        /// </summary>
        private readonly System.Timers.Timer searchTimer;
        /// <summary>
        /// Held by each timer refresh and by the warning command, so device updates and the IP
        /// change dialog never run at the same time.
        /// </summary>
        private readonly object synchronizationObject = new object();
        private SelectTypes selectType = SelectTypes.CreateNew;
        /// <summary>
        /// Tri-state value for the select-all box: true means all device items are selected, false
        /// none, and null a mix.
        /// </summary>
        private bool? isAllChecked = false;
        private string ipSetting="192.168.1.5:49152";

        #endregion

        #region プロパティ
        public Collection<HLG2ProductTypes> ProductTypes { get; } = new Collection<HLG2ProductTypes>() { HLG2ProductTypes.Hlg203, HLG2ProductTypes.Hlg205, HLG2ProductTypes.Hlg208, HLG2ProductTypes.Hlg212, HLG2ProductTypes.Hlg225 };

        public string BootMenuRadioButtonOnlineSelect { get; } =  Resources.BootMenuRadioButtonOnlineSelect;

        public string OnlineDeviceSelectTitle { get; } = Resources.OnlineDeviceSelectTitle;

        public string OnlineNotFoundText { get; } = Resources.OnlineNotFoundText;

        public ObservableCollection<DeviceSelectorItem> Items { get; set; } = new ObservableCollection<DeviceSelectorItem>();

        public List<DeviceSelectorItem> SelectedItems { get; set; } = new List<DeviceSelectorItem>();

        /// <summary>
        /// The OK command's availability depends on SelectedType and SelectedItems, and it is
        /// refreshed wherever those change.
        /// </summary>
        public StartupDialogVm()
        {
            this.OkCommand = new DelegateCommand(this.ExecuteOkCommand, this.CanExecuteOkCommand);
            this.ComPortCommand = new DelegateCommand(this.ExecuteComPortCommand);

            this.searchTimer = new System.Timers.Timer(1000);
            this.searchTimer.Elapsed += this.DeviceSearchPolling;
            this.SelectedItemChangedCommand = new DelegateCommand(this.ExecuteSelectedItemChangedCommand, false);
        }

        public HLG2ProductTypes SpecifiedProductType { get; set; }

        public bool IsHLGDemo => false;

        public DelegateCommand OkCommand { get; set; }

        public DelegateCommand ComPortCommand { get; private set; }

        public DelegateCommand ConnectionCommand { get; }

        public DelegateCommand SelectedItemChangedCommand { get; private set; }

        /// <summary>
        /// ボタン選択を取得します。
        /// </summary>
        public SelectTypes SelectedType
        {
            get
            {
                return this.selectType;
            }

            set
            {
                // OK is reevaluated because ReadDevice needs at least one selected item.
                this.selectType = value;
                this.OnPropertyChanged(() => this.SelectedType);
                this.OkCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// OKボタン押下後の選択ボタンを取得します。
        /// </summary>
        public SelectTypes ResultSelectedType { get; private set; }

        /// <summary>
        /// 全部にチェック可能な場合処理する
        /// </summary>
        public bool? IsAllChecked
        {
            get
            {
                return this.isAllChecked;
            }
            set
            {
                this.isAllChecked = value;

                // true or false is pushed to every item, COM port items included, while null only
                // records the mixed state and leaves the items as they are.
                if (this.isAllChecked == true)
                {
                    foreach (DeviceSelectorItem item in this.Items)
                    {
                        item.IsSelected = true;
                    }
                }
                else if (this.isAllChecked == false)
                {
                    foreach (DeviceSelectorItem item in this.Items)
                    {
                        item.IsSelected = false;
                    }
                }

                this.OnPropertyChanged(() => this.IsAllChecked);
            }
        }

        public bool IsAllCheckedEnabled
        {
            get
            {
                // Only device items count, so the select-all box is usable as long as at least one
                // device has not already been added to the application.
                foreach (DeviceSelectorItem item in this.Items)
                {
                    if (item.Type == StyleType.Device)
                    {
                        if (item.IsEnabled == true)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// ViewModelの画面を閉じるDelegateを取得または設定します。
        /// </summary>
        public Action CloseDialogWindow { get; set; }

        /// <summary>
        /// ViewModelのメッセージダイアログを表示するFuncを取得または設定します。
        /// </summary>
        public Func<string, MessageDialog.MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        /// <summary>
        /// ViewModelの警告ダイアログを表示するFuncを取得または設定します。
        /// </summary>
        public Func<string, MessageDialog.MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }

        /// <summary>
        /// ViewModelのスプラッシュスクリーンを表示するActionを取得および設定します。
        /// </summary>
        public Action<string, Action> ShowSplash { get; set; }

        /// <summary>
        /// ViewModelのダイアログ画面を表示するActionを取得および設定します。
        /// </summary>
        public Action<IDialogVm> ShowDialogWindow { get; set; }

        /// <summary>
        /// スプラッシュスクリーンを閉じるActionを取得および設定します
        /// </summary>
        public Action CloseSplash { get; set; }

        /// <summary>
        /// スプラッシュスクリーンを待つタスクを取得および設定します
        /// </summary>
        public Func<Task> WaitSplash { get; set; }

        public string IPSetting
        {
            get
            {
                return this.ipSetting;
            }
            set
            {
                // The pattern needs four dotted numbers from 0 to 255 at the start but has no end
                // anchor, so a trailing port such as ":49152" is accepted; null or non-matching
                // input is ignored without any notice and without a change notification.
                if (value == null || !System.Text.RegularExpressions.Regex.IsMatch(value, @"^((\d|[1-9]\d|1\d\d|2[0-4]\d|25[0-5])\.){3}(\d|[1-9]\d|1\d\d|2[0-4]\d|25[0-5])"))
                {
                    return;
                }
                this.ipSetting = value;
            }
        }
        #endregion


        public void EnterDialog()
        {
            // Items is filled before communication opens, so the dialog already shows the known
            // devices before the first tick one second later.
            Application.Current.Dispatcher.Invoke(() => { this.ItemsUpdate(); });
            ConetManager.Instance.OpenConetComm();
            this.searchTimer.Start();
        }

        public void ExitDialog()
        {
            // Communication is stopped before the timer, but a tick that is already running can
            // still finish its refresh.
            ConetManager.Instance.StopConetComm();
            this.searchTimer.Stop();
        }

        public void SelectedDeviceChanged()
        {
            // Only logs an error, because the selected device is not expected to change while this
            // dialog is shown.
            AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.Error, AldaTia.Logs.LogTypes.ApplicationError, "本ダイアログ表示中に選択デバイスは変更されない。");
        }

        public void SearchMasterSelectorPreviewKeyDown(object sender)
        {
            // A key press on the search selector runs the same COM port search as clicking it.
            this.ExecuteComPortCommand(sender);
        }

        private void DeviceSearchPolling(object sender, EventArgs e)
        {
            Task pollingTask = Task.Run(() =>
            {
                lock (this.synchronizationObject)
                {
                    // A tick that fires after Stop, or that waited on the lock while polling was
                    // paused, returns without refreshing.
                    if (!this.searchTimer.Enabled)
                    {
                        return;
                    }

                    AppManager.Instance.UpdateDevices(ConetManager.UpdateTypes.ConetAll);
                    // Invoke blocks this pool thread until the UI update finishes, so the lock
                    // stays held over the whole refresh.
                    Application.Current.Dispatcher.Invoke(() => { this.ItemsUpdate(); });
                }
            });
        }

        private void ItemsUpdate()
        {
            // Each newly found device is added selected, with its warning command attached;
            // devices already in the list are kept as they are.
            foreach (var device in AppManager.Instance.FoundDevices)
            {
                // すでにあるデータ
                if (this.Items.Any(x => x.ConetDevice == device))
                {
                    continue;
                }

                var item = new DeviceSelectorItem(device, StyleType.Device);
                item.WarningCommand = new DelegateCommand(this.ExecuteWarningCommand);
                item.IsSelected = true;
                this.Items.Add(item);

                // COMポートサーチの位置を最後に
                var checkItems = new List<DeviceSelectorItem>(this.Items.Where(x => x.Type == StyleType.ComPort));
                foreach (var checkItem in checkItems)
                {
                    this.Items.Move(this.Items.IndexOf(checkItem), this.Items.Count - 1);
                }
            }

            foreach (string comPort in AppManager.Instance.UnknownComPorts)
            {
                if (this.Items.Any(x => x.Protocol == comPort))
                {
                    continue;
                }

                var item = new DeviceSelectorItem(comPort, StyleType.ComPort);
                this.Items.Add(item);
            }

            List<DeviceSelectorItem> removeItem = new List<DeviceSelectorItem>();
            foreach (DeviceSelectorItem item in this.Items)
            {
                if (item.Type == StyleType.Device)
                {
                    // A device the application already holds, judged by its Id, is shown but
                    // disabled.
                    item.IsEnabled = !AppManager.Instance.IsDeviceContains(item.ConetDevice.Id);

                    if (!AppManager.Instance.FoundDevices.Contains(item.ConetDevice))
                    {
                        removeItem.Add(item);
                    }
                }
                else if (item.Type == StyleType.ComPort)
                {
                    // COM port entries are always enabled and never selected, which also undoes a
                    // select-all that reached them.
                    item.IsEnabled = true;
                    item.IsSelected = false;
                    if (!AppManager.Instance.UnknownComPorts.Any(x => x == item.Protocol))
                    {
                        removeItem.Add(item);
                    }
                }
            }

            // Removal happens after the loop, because removing from Items while enumerating it
            // would throw.
            foreach (var remove in removeItem)
            {
                this.Items.Remove(remove);
            }

            // The select-all state and the OK button are recomputed after every rebuild.
            this.ExecuteSelectedItemChangedCommand();

            // Only interfaces that are up, excluding loopback and tunnel adapters, feed the IP
            // warning check.
            var nis = NetworkInterface.GetAllNetworkInterfaces().Where(w => w.OperationalStatus == OperationalStatus.Up && w.NetworkInterfaceType != NetworkInterfaceType.Loopback && w.NetworkInterfaceType != NetworkInterfaceType.Tunnel).ToList();
            var networkInformations = new List<UnicastIPAddressInformation>();

            // IPの設定に必要
            foreach (NetworkInterface ni in nis)
            {
                var prop = ni.GetIPProperties();
                // One entry is added per interface: its first IPv4 unicast address, or null when
                // it has none.
                var info = prop.UnicastAddresses.Where(w => w.Address.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();
                networkInformations.Add(info);
            }

            foreach (var item in this.Items)
            {
                // Every item is checked against the full item list and the local addresses so that
                // its IP warning and text stay current.
                item.UpdateNeedIPWarning(this.Items, networkInformations);
                item.UpdateIPText();
            }
        }

        private void ExecuteOkCommand()
        {
            // The choice is copied before the window closes so that callers can read
            // ResultSelectedType afterwards.
            this.ResultSelectedType = this.SelectedType;

            this.CloseDialogWindow();
        }

        private void ExecuteWarningCommand(object parameter)
        {
            // Runs off the UI thread so that it can wait on synchronizationObject without blocking
            // the dispatcher while a refresh is running.
            Task.Run(() =>
            {
                lock (this.synchronizationObject)
                {
                    this.searchTimer.Stop();
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The IP change dialog is opened on the UI thread for the clicked item,
                        // and Invoke waits until that call returns.
                        this.ShowDialogWindow(new DeviceIpChangeDialogVm((DeviceSelectorItem)parameter));
                    });

                    // The task started here waits on the lock, which is still held until Start has
                    // run below, so it sees the timer enabled and refreshes right away rather than
                    // waiting for the next tick.
                    this.DeviceSearchPolling(null, null);  // 入力によるポーリング
                    this.searchTimer.Start();
                }
            });
        }

        private void ExecuteSelectedItemChangedCommand()
        {
            // With no enabled device the tri-state value is left alone and only the bindings are
            // refreshed.
            if (this.IsAllCheckedEnabled == false)
            {
                this.OnPropertyChanged(() => this.IsAllCheckedEnabled);
                this.OkCommand.RaiseCanExecuteChanged();

                return;
            }

            bool isAllSelected = true;
            bool isNotSelected = true;

            // COM port items are skipped. For example, two devices with one selected leave both
            // flags false, which gives null.
            foreach (DeviceSelectorItem item in this.Items)
            {
                if (item.Type != StyleType.ComPort)
                {
                    if(item.IsSelected)
                    {
                        isNotSelected = false;
                    }
                    else
                    {
                        isAllSelected = false;
                    }
                }
            }

            if (isAllSelected)
            {
                // Setting true or false goes through the IsAllChecked setter, which writes the
                // same value back onto every item.
                this.IsAllChecked = true;

                this.OnPropertyChanged(() => this.IsAllCheckedEnabled);
                this.OkCommand.RaiseCanExecuteChanged();
            }
            else if (isNotSelected)
            {
                this.IsAllChecked = false;

                this.OnPropertyChanged(() => this.IsAllCheckedEnabled);
                this.OkCommand.RaiseCanExecuteChanged();
            }
            else
            {
                this.IsAllChecked = null;

                this.OnPropertyChanged(() => this.IsAllCheckedEnabled);
                this.OkCommand.RaiseCanExecuteChanged();
            }
        }

        private bool CanExecuteOkCommand()
        {
            // Only ReadDevice needs a selection; every other start option can always be confirmed.
            if (this.SelectedType == SelectTypes.ReadDevice)
            {
                if (this.SelectedItems.Count == 0)
                {
                    return false;
                }
            }

            return true;
        }

        private void ExecuteComPortCommand(object parameter)
        {
            // Runs on the caller's thread, and polling is paused so that the manual search on that
            // port does not overlap a refresh.
            if (parameter is DeviceSelectorItem item)
            {
                if (item.Type == StyleType.ComPort)
                {
                    //Bluetoothを考慮して、手動で視線を行います。
                    this.searchTimer.Stop();
                    // The unit search dialog is opened for that port's protocol string, and the
                    // list is rebuilt once the call returns, before polling resumes.
                    var vm = new UnitSearchDialogVm(item.Protocol);
                    this.ShowDialogWindow(vm);
                    this.ItemsUpdate();
                    this.searchTimer.Start();
                }
                else
                {
                    // A device item reaching the COM port command is only logged, and nothing is
                    // searched.
                    AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.Error, AldaTia.Logs.LogTypes.ApplicationError, "COMポートでないのに、COMポートクリックコマンドが来るのはありえない");
                }
            }
            else
            {
                AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.Error, AldaTia.Logs.LogTypes.ApplicationError, "設計上必ずキャストできるはず。");
            }
        }

        /// <summary>
        /// Select file to open.
        /// </summary>
        public enum SelectTypes
        {
            /// <summary>
            /// Not selected.
            /// </summary>
            Non,

            /// <summary>
            /// Open new file.
            /// </summary>
            CreateNew,

            /// <summary>
            /// Load file.
            /// </summary>
            OpenFile,

            /// <summary>
            /// Read the device with access port enabled.
            /// </summary>
            ReadDevice,
        }
    }
}
