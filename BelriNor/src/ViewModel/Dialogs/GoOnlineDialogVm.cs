/*
 * Lets the user pick a detected device to bring online in place of an offline one. EnterDialog
 * resets detection state, opens communication, drops found devices of other connection types,
 * queues a scan and starts a 1 s search timer. Each scan refreshes devices on a background task
 * under a lock, then rebuilds Items on the UI thread. Items holds devices of the same runtime type
 * and connection type as the offline device, plus unknown COM ports that open a unit search
 * dialog; local IPv4 addresses feed each item's IP warning. OK needs an enabled HGUnit,
 * PXController or HLGController entry, and Result records whether OK or Cancel closed the dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Timers;
using System.Windows;
using ConetDevice = BelriNor.Model.ConetDevice;
using Solriro.Models.Managers;
using static Solriro.Types.ConetEnums;
using AldaTia.Logs;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.ViewModel.Items;
using System.Threading.Tasks;




namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// オンラインするデバイスを選択するValidateのViewModelを定義するクラスです。
    /// </summary>
    public class GoOnlineDialogVm : ViewModelBase, IDialogVm
    {
        
        /// <summary>
        /// 各種定義
        /// </summary>
        public enum Tabs
        {
            /// <summary>
            /// This is the only tab; ExecuteTabClickCommand re-assigns it just to raise the change
            /// notification.
            /// </summary>
            ConnectedSensor = 0,
        }

        #region Private 変数

        /// <summary>
        /// オフラインしていたデバイス
        /// </summary>
        private readonly ConetDevice offlineDevice;

        /// <summary>
        /// 接続するデバイスの検索、接続種別を設定します。
        /// </summary>
        private readonly ConnectionTypes connectionTypes;

        /// <summary>
        /// デバイスの自動検索用タイマー。
        /// </summary>
        private readonly Timer searchTimer;

        /// <summary>
        /// 選択したタブの値
        /// </summary>
        private Tabs selectedTab;

        #endregion

        /// <summary>
        /// オンライン対象デバイスの選択画面のタイトル文字
        /// </summary>
        public string OnlineDeviceSelectTitle { get; } = Properties.Resources.OnlineDeviceSelectTitle;

        /// <summary>
        /// 見つからない接続センサの説明文
        /// </summary>
        public string OnlineNotFoundText { get; } = Properties.Resources.OnlineNotFoundText;

        /// <summary>
        /// 検出されたデバイスのリスト
        /// </summary>
        public ObservableCollection<DeviceSelectorItem> Items { get; set; } = new ObservableCollection<DeviceSelectorItem>();


        /// <summary>
        /// マルチスレッド時にロックをする変数
        /// </summary>
        private readonly object synchronizationObject = new object();

        /// <summary>
        /// GoOnlineDialogVm クラスです。
        /// </summary>
        /// <param name="offlineUnit">オフライン対象デバイス。</param>
        /// <param name="connectionTypes">オフライン時の接続元を表すプロパティ。</param>
        public GoOnlineDialogVm(ConetDevice offlineUnit, ConnectionTypes connectionTypes)
        {
            // OK is gated by CanExecuteOkCommand, which ItemsUpdate re-queries after every rebuild
            // through ExecuteSelectedItemChangedCommand.
            OkCommand = new DelegateCommand(ExecuteOkCommand, CanExecuteOkCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
            ComPortCommand = new DelegateCommand(ExecuteComPortCommand);
            SelectedItemChangedCommand = new DelegateCommand(ExecuteSelectedItemChangedCommand);
            TabClickCommand = new DelegateCommand(ExecuteTabClickCommand);

            // The 1 s timer is created stopped; EnterDialog starts it, and while it is stopped,
            // scans return without doing any work.
            searchTimer = new Timer(1000);
            searchTimer.Elapsed += DeviceSearchPolling;
            offlineDevice = offlineUnit;
            this.connectionTypes = connectionTypes;
        }

        /// <summary>
        /// Okを選択したときのCommand。
        /// </summary>
        public DelegateCommand OkCommand{get;set;}

        /// <summary>
        /// Cancelを選択したときのCommand。
        /// </summary>
        public DelegateCommand CancelCommand{get;set;}

        /// <summary>
        /// COMポートをクリックしたときのCommand。
        /// </summary>
        public DelegateCommand ComPortCommand { get; private set; }

        /// <summary>
        /// 選択されたIitemが変更されたときのCommand。
        /// </summary>
        public DelegateCommand SelectedItemChangedCommand { get; private set; }

        /// <summary>
        /// タブクリック時のコマンドハンドラ。
        /// </summary>
        public DelegateCommand TabClickCommand { get; private set; }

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
        /// ダイアログを表示するデリゲート
        /// </summary>
        public Action<IDialogVm> ShowDialogWindow { get; set; }

        /// <summary>
        /// スプラッシュを閉じるデリゲート
        /// (MainWindowから代入)
        /// </summary>
        public Action CloseSplash { get; set; }

        /// <summary>
        /// スプラッシュが閉じる処理が終了するまで待つデリゲート
        /// (MainWindowから代入)
        /// </summary>
        public Func<Task> WaitSplash { get; set; }
        #endregion

        /// <summary>
        /// 検索対象アイテム。
        /// </summary>
        public DeviceSelectorItem SelectedItem{get;set;}

        /// <summary>
        /// OKボタンか、キャンセルボタンか選択されたかのフラグ。
        /// </summary>
        public System.Windows.Forms.DialogResult Result { get; private set; }
        
        /// <summary>
        /// The setter calls OnPropertyChanged on every assignment, with no equality check, which
        /// the tab click handler depends on.
        /// </summary>
        public Tabs SelectedTab
        {
            get { return selectedTab; }
            set
            {
                selectedTab = value;
                OnPropertyChanged(()=>SelectedTab);
            }
        }

        /// <summary>
        /// ダイアログ呼び出し時に実行するメソッド。
        /// オフライン対象デバイス以外で接続できていないデバイスを保持する。
        /// その後対象デバイスを取得して、タイマーを開始します。
        /// </summary>
        public void EnterDialog()
        {
            // 現在接続されているデバイス以外の接続デバイス情報を全削除する。
            ConetManager.Instance.DeleteDetectedDevsForNotRS485();
            // 未検出回数も削除する
            ConetManager.Instance.ClearNotFoundCnt();

            // Opening communication is paired with StopConetComm in ExitDialog.
            ConetManager.Instance.OpenConetComm();

            // 対象の接続種別以外の検出デバイスを削除する。
            List<ConetDevice> removeDevices = AppManager.Instance.FoundDevices
                .Where(foundDevice => !foundDevice.DeviceInfo.ConnectionInfo.Type.Equals(ConnectionTypes.TypeCutoffUsb))
                .ToList();
            // Found devices of any other connection type are dropped, so only RS-485 devices
            // (TypeCutoffUsb is Rs485) carry over into the first scan.
            foreach (var removeDevice in removeDevices)
            {
                // Each removed device is cleared from the found list. If no device in EditDevices
                // shares its Id and it is an HLGController, it is disposed to release its
                // asynchronous polling connection; devices still being edited are left undisposed.
                AppManager.Instance.ClearFoundDevice(removeDevice);
                List<ConetDevice> editDevices = AppManager.Instance.EditDevices
                    .FindAll(editDevice => editDevice.Id.Equals(removeDevice.Id));
                if (editDevices.Count == 0)
                {
                    // 並列コントローラに対しての処理。非同期通信ポーリング用コネクションも開放してやる
                    HLGController hlgCont = removeDevice as HLGController;
                    if (hlgCont != null)
                    {
                        hlgCont.Dispose();
                    }
                }
            }

            // This queues a scan on a background task; the task returns without scanning if it
            // finds the timer stopped.
            DeviceSearchPolling(null, null);
            searchTimer.Start();
        }

        /// <summary>
        /// ダイアログ終了時に実行するメソッド。
        /// ポーリングを停止します。
        /// </summary>
        public void ExitDialog()
        {
            // ExitDialog stops communication and the timer, so scans queued afterwards see Enabled
            // false and do nothing.
            ConetManager.Instance.StopConetComm();
            searchTimer.Stop();
        }

        /// <summary>
        /// This only logs, because the selected device does not change while this dialog is shown.
        /// </summary>
        public void SelectedDeviceChanged()
        {
            ConetLog.Print(LogLevels.Error, LogTypes.View, "本ダイアログ表示中に選択デバイスは変更されない。");
        }


        /// <summary>
        /// InputConetSearchMasterSelectorが録出された際に実行するメソッド。
        /// </summary>
        /// <param name="sender">COMポートのアイテム。</param>
        public void SearchMasterSelectorPreviewKeyDown(object sender)
        {
            // The keyboard path reuses the COM port click handler with the same item parameter.
            ExecuteComPortCommand(sender);
        }

        /// <summary>
        /// タイマー周期で実行するデバイス検索メソッド。
        /// 検出済みデバイス、COMポートの再検索を行います。
        /// </summary>
        /// <param name="sender">シーンダー。</param>
        /// <param name="e">システムイベント引数。</param>
        private void DeviceSearchPolling(object sender, EventArgs e)
        {
            Task task = Task.Run(() =>
            {
                // The lock serializes scans with one another and with the stop/show/restart
                // sequence in ExecuteWarningCommand. Ticks that queue scans while the timer is
                // stopped do nothing once they get the lock.
                lock (synchronizationObject)
                {
                    if (searchTimer.Enabled == false)
                    {
                        return;
                    }
                    // The default update covers ConetEconet and IOLink and is narrowed by the
                    // offline device's type. For example, an offline PXController scans only
                    // ConetEconet, and an HLGController scans ConetEconet plus ConetRs485.
                    ConetManager.UpdateTypes updateTypes = ConetManager.UpdateTypes.ConetEconet | ConetManager.UpdateTypes.IOLink;

                    //ユニットコントローラーを選択した場合はHGUnitのみ切る。
                    if (offlineDevice is HGUnit)
                    {
                        updateTypes = ConetManager.UpdateTypes.ConetEconet;
                    }
                    else if (offlineDevice is PXController)
                    {
                        updateTypes = ConetManager.UpdateTypes.ConetEconet;
                    }
                    else if (offlineDevice is IOLinkMasterLG2) //IOLinkMaster_LG2なら通常検出のみ
                    {
                        updateTypes = ConetManager.UpdateTypes.IOLink;
                    }
                    else if (offlineDevice is HLGController)
                    {
                        updateTypes = ConetManager.UpdateTypes.ConetEconet | ConetManager.UpdateTypes.ConetRs485;
                    }

                    AppManager.Instance.UpdateDevices(updateTypes);

                    // ItemsUpdate changes a collection bound to the UI, so it runs on the
                    // dispatcher; Invoke blocks while the lock is still held, so the next scan
                    // cannot start mid-update.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ItemsUpdate();
                    });
                }
            });

        }

        /// <summary>
        /// Itemsの中からデバイス、COMポート、不明なポートのPropertyを更新。
        /// 並びにNeedIpWaningの有無を更新します。
        /// </summary>
        private void ItemsUpdate()
        {
            foreach (var device in AppManager.Instance.FoundDevices)
            {
                //接続数がオフラインしたデバイスと同じ機種
                //第6.1改訂での変更に伴い、接続方法タイプが対象のものかどうかの判定を追加。
                if (device.GetType() == offlineDevice.GetType() 
                    && device.DeviceInfo.ConnectionInfo.Type.HasFlag(connectionTypes)
                    && !Items.Any(x => x.ConetDevice == device))
                {
                    DeviceSelectorItem deviceSelectorItem = new DeviceSelectorItem(device, StyleType.Device);
                    deviceSelectorItem.WarningCommand = new DelegateCommand(ExecuteWarningCommand);
                    // Newly added device entries start selected.
                    deviceSelectorItem.IsSelected = true;
                    Items.Add(deviceSelectorItem);

                    // COMポートを最後尾に移動させる。
                    List<DeviceSelectorItem> comPorts = new List<DeviceSelectorItem>(Items.Where(x => x.Type == StyleType.ComPort));
                    // After each added device, COM port entries are moved to the end so devices
                    // stay above ports. For example, [Dev1, COM3] plus Dev2 becomes [Dev1, COM3,
                    // Dev2], and moving COM3 gives [Dev1, Dev2, COM3].
                    foreach (DeviceSelectorItem item in comPorts)
                    {
                        Items.Move(Items.IndexOf(item), Items.Count - 1);
                    }
                }
            }

            // 不明のポートを追加する。
            // 接続方法が「RS-485」以外の時の、誤検出を防ぐため除外。
            if (connectionTypes == ConnectionTypes.TypeCutoffUsb)
            {
                foreach (var comPort in AppManager.Instance.UnknownComPorts)
                {
                    // Each unknown COM port is added once; existing items are matched by Protocol.
                    if (!Items.Any(x => x.Protocol == comPort))
                    {
                        DeviceSelectorItem deviceSelectorItem = new DeviceSelectorItem(comPort, StyleType.ComPort);
                        Items.Add(deviceSelectorItem);
                    }
                }
            }

            #region リストの有効/無効状態の更新処理

            // 削除対象のアイテムを保持する。
            List<DeviceSelectorItem> removeItems = new List<DeviceSelectorItem>();
            foreach (var item in Items)
            {
                if (item.Type == StyleType.Device)
                {
                    // A device entry is disabled when AppManager.IsDeviceContains reports its Id,
                    // and is enabled again when it no longer does.
                    item.IsEnabled = !AppManager.Instance.IsDeviceContains(item.ConetDevice.Id);

                    // 検出されていなかったら、リストから削除する
                    if (!AppManager.Instance.FoundDevices.Contains(item.ConetDevice))
                    {
                        // Removals are gathered and applied after the loop, because removing from
                        // Items while enumerating it would throw.
                        removeItems.Add(item);
                    }
                }
                else if (item.Type == StyleType.ComPort)
                {
                    // COM port entries are always enabled and are deselected on every rebuild.
                    item.IsEnabled = true;
                    item.IsSelected = false;

                    // 現在解析中のCOMポートでなければ、リストから削除する
                    if (!AppManager.Instance.UnknownComPorts.Any(x => x == item.Protocol))
                    {
                        removeItems.Add(item);
                    }
                }
            }

            // リストから不要な検出デバイスとCOMポートを削除
            foreach (DeviceSelectorItem item in removeItems)
            {
                Items.Remove(item);
            }

            // OK is re-queried because the selected entry may just have been removed or disabled.
            ExecuteSelectedItemChangedCommand();

            #endregion

            #region 警告アイコンの状態を更新する処理

            // 対象となるネットワークインターフェースのみを取得する。
            List<NetworkInterface> targetInterface =
                NetworkInterface.GetAllNetworkInterfaces().Where(w =>
                    w.OperationalStatus == OperationalStatus.Up &&
                    !w.NetworkInterfaceType.Equals(NetworkInterfaceType.Loopback) &&
                    !w.NetworkInterfaceType.Equals(NetworkInterfaceType.Tunnel)).ToList();
            List<UnicastIPAddressInformation> networkList = new List<UnicastIPAddressInformation>();
            foreach (var network in targetInterface)
            {
                IPInterfaceProperties properties = network.GetIPProperties();
                // This takes the first IPv4 unicast address of each interface that is up and is
                // neither loopback nor tunnel. FirstOrDefault yields null for an interface without
                // IPv4, and that null is still added to the list.
                UnicastIPAddressInformation networks = properties.UnicastAddresses.Where(w => w.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).FirstOrDefault();

                networkList.Add(networks);
            }

            // 警告アイコンの表示状態を更新する
            foreach (var item in Items)
            {
                // Each item gets the whole item list and the address list to decide its IP
                // warning, then refreshes its IP text.
                item.UpdateNeedIPWarning(Items, networkList);
                item.UpdateIPText();
            }
            #endregion
        }


        /// <summary>
        /// OKボタンをクリックしたときに実行するメソッド。
        /// </summary>
        private void ExecuteOkCommand()
        {
            // Result is set before the window closes so the caller can read it once the dialog is
            // gone.
            Result = System.Windows.Forms.DialogResult.OK;
            CloseDialogWindow.Invoke();
        }

        /// <summary>
        /// OKボタンのCommandを有効/無効を通知するメソッド。
        /// </summary>
        /// <returns>OKボタンが有効な場合はtrue、無効な場合はfalse。</returns>
        private bool CanExecuteOkCommand()
        {
            if (SelectedItem == null)
            {
                return false;
            }
            else
            {
                // A selected entry enables OK only when it wraps one of the three controller types
                // and is enabled.
                return (SelectedItem.ConetDevice is HGUnit || SelectedItem.ConetDevice is PXController ||
                    SelectedItem.ConetDevice is HLGController) && SelectedItem.IsEnabled;
            }
        }

        /// <summary>
        /// Cancelボタンをクリックしたときに実行するメソッド。
        /// </summary>
        private void ExecuteCancelCommand()
        {
            Result = System.Windows.Forms.DialogResult.Cancel;
            CloseDialogWindow.Invoke();
        }

        /// <summary>
        /// COMポートボタンをクリックしたときに実行するメソッド。
        /// COMポートに対して、デバイスの検索を行うダイアログを開きます。
        /// </summary>
        private void ExecuteComPortCommand(object parameter)
        {
            if (parameter is DeviceSelectorItem)
            {
                DeviceSelectorItem comPort = parameter as DeviceSelectorItem;
                if (comPort.Type == StyleType.ComPort)
                {
                    // The timer is stopped while the unit search dialog is shown. Items is rebuilt
                    // once directly after ShowDialogWindow returns, and then the timer restarts.
                    searchTimer.Stop();

                    // The unit search is limited to the clicked port's Protocol.
                    UnitSearchDialogVm vm = new UnitSearchDialogVm(comPort.Protocol);
                    ShowDialogWindow.Invoke(vm);
                    ItemsUpdate();

                    searchTimer.Start();
                }
                else
                {
                    // Only COM port entries are expected to send this command, so other entries
                    // are just logged.
                    ConetLog.Print(LogLevels.Error, LogTypes.View, "COMポートでないのに、COMポートクリック処理が来るのはありえない");
                }
            }
            else
            {
                ConetLog.Print(LogLevels.Error, LogTypes.View, "設計上必ずキャストできるはず。");
            }
        }

        /// <summary>
        /// SelectedItemChangedが呼ばれたときに実行されるメソッド。
        /// </summary>
        private void ExecuteSelectedItemChangedCommand()
        {
            // This makes WPF call CanExecuteOkCommand again against the current SelectedItem.
            OkCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// IP変更ダイアログを表示するメソッド。
        /// </summary>
        private void ExecuteWarningCommand(object parameter)
        {
            // This runs on a background task so it can hold the scan lock without blocking the UI.
            // The IP change dialog is shown through the dispatcher while the lock is held, so
            // queued scans wait until it returns.
            Task task = Task.Run(() =>
            {
                lock (synchronizationObject)
                {
                    searchTimer.Stop();

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // IP変更ダイアログを表示するために、画面表示コマンドを送る
                        ShowDialogWindow.Invoke(new DeviceIpChangeDialogVm((DeviceSelectorItem)parameter));
                    });

                    // This scan runs on its own task and waits for the lock. The timer restarts
                    // before the lock is released, so the scan finds Enabled true and runs.
                    DeviceSearchPolling(null, null);
                    searchTimer.Start();
                }
            });

        }

        /// <summary>
        /// 選択したタブを変更するメソッド
        /// </summary>
        /// <param name="parameter">クリックされたタブ。</param>
        private void ExecuteTabClickCommand(object parameter)
        {
            // Re-assigning the current value only fires the setter's notification; the clicked tab
            // parameter is not used.
            Tabs value = SelectedTab;
            SelectedTab = value;
        }
    }

}
