/*
 * Backs a dialog where the user picks devices to add: either one offline product type from a list
 * built in the constructor, or any number of online devices found by communication polling.
 * EnterDialog opens communication, drops found devices that are not RS485 and runs one poll. It
 * then starts a one-second timer whose ticks update devices on a pool thread under a lock and
 * rebuild Items on the UI dispatcher. ExitDialog stops communication and the timer. OK copies the
 * choice into SelectedOfflineConetDevice or SelectedOnlineConetDevcies, depending on SelectType,
 * then closes through CloseDialogWindow, which the host must assign.
 */
using Solriro.Models;
using Solriro.Models.Managers;
using AldaTia;
using AldaTia.Logs;
using SolveRex;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.ViewModel.Items;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.Linq;
using BelriNor.Model.Managers;
using BelriNor.ViewModel.Items;
using BelriNor.Properties;
using System.Timers;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using AldaTia;
using AldaTia.Logs;
using Solriro.Models;
using Solriro.Models.Managers;
using System.Net.Sockets;
using System.Windows.Forms;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// ダイアログ追加デバイスを選択するのViewModel
    /// </summary>
    public class UnitSelectDialogVm : ViewModelBase, IDialogVm
    {
        /// <summary>
        /// ダイアログ追加デバイスのタイプ
        /// </summary>
        public enum SelectTypes
        {
            /// <summary>
            /// オフライン
            /// </summary>
            Offline,

            /// <summary>
            /// オンライン
            /// </summary>
            Online,
        }

        /// <summary>
        /// ダイアログタイトル
        /// </summary>
        public string UnitSelectDialogTitle { get; } = Properties.Resources.OfflineDeviceSelectDialogTitle;

        /// <summary>
        /// オフラインダイアログタイトル
        /// </summary>
        public string UnitSelectTitle { get; } = Properties.Resources.OfflineDeviceSelectTitle;

        /// <summary>
        /// オンラインダイアログタイトル
        /// </summary>
        public string OnlineDeviceSelectTitle { get; } = Properties.Resources.OnlineDeviceSelectTitle;

        /// <summary>
        /// オンラインデバイスが見つからない時の表示
        /// </summary>
        public string OnlineNotFoundText { get; } = Properties.Resources.OnlineNotFoundText;

        /// <summary>
        /// 接続により検出デバイスの変化を監視するタイマー
        /// </summary>
        private System.Timers.Timer searchTimer;

        /// <summary>
        /// オフラインコネットデバイスタイプのコレクション
        /// </summary>
        public List<ConetDeviceProductItem> ConetDeviceProducts { get; private set; } = new List<ConetDeviceProductItem>();

        /// <summary>
        /// オンラインで選択されたコネットデバイスのコレクション
        /// </summary>
        public List<ConetDevice> SelectedOnlineConetDevcies { get; private set; } = new List<ConetDevice>();

        /// <summary>
        /// OkCommand
        /// </summary>
        public DelegateCommand OkCommand { get; set; }

        /// <summary>
        /// CancelCommand
        /// </summary>
        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// COMポートコマンド
        /// </summary>
        public DelegateCommand ComPortCommand { get; private set; }

        /// <summary>
        /// アイテムが変更されるコマンド
        /// </summary>
        public DelegateCommand SelectedItemChangedCommand { get; private set; }

        /// <summary>
        /// タブクリック時のコマンド
        /// </summary>
        public DelegateCommand TabClickCommand { get; private set; }

        /// <summary>
        /// 選択しているデバイスタイプ
        /// </summary>
        private SelectTypes selectType;


        /// <summary>
        /// Only the OK and Cancel commands set this, so until one of them runs it keeps the enum's
        /// default value, DialogResult.None.
        /// </summary>
        public DialogResult Result { get; private set; }

        /// <summary>
        /// 選択しているデバイスのタイプ
        /// </summary>
        public SelectTypes SelectType
        {
            get { return this.selectType; }
            set
            {
                this.selectType = value;
                OnPropertyChanged(() => this.SelectType);
                // OkCommand must already exist when this setter runs; the constructor creates it
                // before the switch assigns SelectType.
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// ウィンドウを閉じるデリゲート
        /// </summary>
        public Action CloseDialogWindow { get; set; }

        /// <summary>
        /// メッセージボックス。メッセージダイアログアクション
        /// </summary>
        public Func<string, SolveRex.MessageDialog.MessageTypes, System.Windows.MessageBoxResult> ShowMessageDialog { get; set; }

        /// <summary>
        /// メッセージボックス。ワーニングダイアログアクション
        /// </summary>
        public Func<string, SolveRex.MessageDialog.MessageTypes, System.Windows.MessageBoxResult> ShowWarningDialog { get; set; }

        /// <summary>
        /// スプラッシュ/// ローディング開始アクション
        /// </summary>
        public Action<string, Action> ShowSplash { get; set; }

        /// <summary>
        /// ダイアログを開けるためのデリゲート
        /// </summary>
        public Action<IDialogVm> ShowDialogWindow { get; set; }

        /// <summary>
        /// スプラッシュ/// ローディングを閉じるアクション
        /// </summary>
        public Action CloseSplash { get; set; }

        /// <summary>
        /// スプラッシュ/// ローディング終了を待つアクション
        /// </summary>
        public Func<Task> WaitSplash { get; set; }

        /// <summary>
        /// オンライングリッド可視性
        /// </summary>
        private bool isOnlineMasterVisibility = false;
        public bool IsOnlineMasterVisibility
        {
            get { return this.isOnlineMasterVisibility; }
            private set
            {
                // Returning early on an unchanged value avoids raising PropertyChanged when
                // nothing changed.
                if (this.isOnlineMasterVisibility == value) return;
                this.isOnlineMasterVisibility = value;
                this.OnPropertyChanged(() => this.IsOnlineMasterVisibility);
            }
        }

        /// <summary>
        /// オフライングリッド可視性
        /// </summary>
        private bool isOfflineMasterVisibility = false;
        public bool IsOfflineMasterVisibility
        {
            get { return this.isOfflineMasterVisibility; }
            private set
            {
                if (this.isOfflineMasterVisibility == value) return;
                this.isOfflineMasterVisibility = value;
                this.OnPropertyChanged(() => this.IsOfflineMasterVisibility);
            }
        }

        /// <summary>
        /// オフライン時選択されたデバイス
        /// </summary>
        private ConetDeviceProductItem selectedOfflineConetDevice;
        public ConetDeviceProductItem SelectedOfflineConetDevice
        {
            get { return this.selectedOfflineConetDevice; }
            set
            {
                this.selectedOfflineConetDevice = value;
                OnPropertyChanged(() => this.SelectedOfflineConetDevice);
                // Changing the offline choice re-evaluates OK, because in Offline mode OK is
                // allowed only while a product is selected.
                OkCommand.RaiseCanExecuteChanged();
            }
        }


        /// <summary>
        /// 選択状態を示すプロパティ（　"True":全選択　"null":中途半端な選択　"False":未選択　）
        /// </summary>
        private bool? isAllChecked = false;

        public bool? IsAllChecked
        {
            get { return this.isAllChecked; }
            set
            {
                this.isAllChecked = value;

                // Only true and false are pushed down, and to every entry in Items, including COM
                // port and disabled items; null (partial selection) leaves each item's IsSelected
                // as it is.
                if (this.isAllChecked == true)
                {
                    foreach (var item in this.Items)
                    {
                        item.IsSelected = true;
                    }
                }
                else if (this.isAllChecked == false)
                {
                    foreach (var item in this.Items)
                    {
                        item.IsSelected = false;
                    }
                }
                OnPropertyChanged(() => this.IsAllChecked);
            }
        }

        /// <summary>
        /// IsAllChecked制御用　
        /// 有効なデバイスのアイテムが一つでもあればtrue
        /// </summary>
        public bool IsAllCheckedEnabled
        {
            get
            {
                // This is computed on each read and has no backing field, so
                // ExecuteSelectedItemChangedCommand raises its change notification by hand.
                foreach (var item in this.Items)
                {
                    if (item.Type == StyleType.Device)
                    {
                        if (item.IsEnabled)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// サーチダイアログのアイテム一覧
        /// </summary>
        public ObservableCollection<DeviceSelectorItem> Items { get; set; } = new ObservableCollection<DeviceSelectorItem>();

        /// <summary>
        /// サーチダイアログの選択された一覧
        /// </summary>
        public List<DeviceSelectorItem> SelectedItems { get; set; } = new List<DeviceSelectorItem>();

        /// <summary>
        /// 排他制御用オブジェクト
        /// </summary>
        private readonly object synchronizationObject = new object();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="showType">追加対象の機器のタイプ</param>
        public UnitSelectDialogVm(AddUnitTypes showType)
        {
            // The commands are created first because the SelectType setter in the switch below
            // calls OkCommand.RaiseCanExecuteChanged.
            this.OkCommand = new DelegateCommand(ExecuteOkCommand, CanExecuteOkCommand);
            this.CancelCommand = new DelegateCommand(ExecuteCancelCommand);
            this.ComPortCommand = new DelegateCommand(ExecuteComPortCommand);
            this.TabClickCommand = new DelegateCommand(ExecuteTabClickCommand, false);
            // The interval is 1000 ms, and the handler is attached here, but polling does not
            // begin until EnterDialog starts the timer.
            searchTimer = new System.Timers.Timer(1000);
            searchTimer.Elapsed += DeviceSearchPolling;

            // showType decides which panes are visible and which tab starts active; a value
            // outside these three cases leaves both panes hidden and SelectType at its default,
            // Offline.
            switch (showType)
            {
                case AddUnitTypes.OnlineOffline:
                    this.IsOnlineMasterVisibility = true;
                    this.IsOfflineMasterVisibility = true;
                    this.SelectType = SelectTypes.Offline;
                    break;

                case AddUnitTypes.Offline:
                    this.IsOnlineMasterVisibility = false;
                    this.IsOfflineMasterVisibility = true;
                    this.SelectType = SelectTypes.Offline;
                    break;

                case AddUnitTypes.Online:
                    this.IsOnlineMasterVisibility = true;
                    this.IsOfflineMasterVisibility = false;
                    this.SelectType = SelectTypes.Online;
                    break;
            }
            this.SelectedItemChangedCommand = new DelegateCommand(ExecuteSelectedItemChangedCommand, false);

            // Each mapping key that has product info becomes an offline item paired with its
            // mapped connection type; keys with no product info are logged and skipped, so the
            // list can be shorter than the mapping.
            foreach (var key in AppManager.ConnectionTypeMapping.Keys)
            {
                if (ConetManager.Instance.ProductInfo.TryGetValue(key, out Solriro.Models.Product conetProduct))
                {
                    ConetDeviceProducts.Add(new ConetDeviceProductItem(conetProduct, AppManager.ConnectionTypeMapping[key]));
                }
                else
                {
                    ConetLog.Print(LogLevels.Error, LogTypes.GUI, "対応していない機器です。", 2);
                }
            }
        }

        /// <summary>
        /// サーチダイアログのメソッド
        /// </summary>
        /// <param name="sender"></param>
        public void SearchMasterSelectorPreviewKeyDown(object sender)
        {
            // The sender must be a COM port DeviceSelectorItem; anything else only writes an error
            // log inside ExecuteComPortCommand.
            ExecuteComPortCommand(sender);
        }

        /// <summary>
        /// サーチダイアログを閉じる
        /// </summary>
        public void ExitDialog()
        {
            ConetManager.Instance.StopConetComm();
            // Poll tasks check searchTimer.Enabled after taking the lock, so tasks that acquire it
            // after this Stop return without updating devices.
            searchTimer.Stop();
        }

        /// <summary>
        /// サーチダイアログを開く
        /// </summary>
        public void EnterDialog()
        {
            ConetManager.Instance.DeleteDetectedDevsForNotRS485(); // 未検出のRS485を検出デバイスコレクションから除去
            ConetManager.Instance.ClearNotFoundCnt(); // 検出未検出カウントを０クリア 
            ConetManager.Instance.OpenConetComm(); // 通信イベント群　開始

            // OK is re-evaluated at once, before any poll has refilled Items.
            OkCommand.RaiseCanExecuteChanged();

            var removeDevices = AppManager.Instance.FoundDevices.Where(foundDevice => (foundDevice.DeviceInfo.ConnectionInfo.Type != Solriro.Types.ConetEnums.ConnectionTypes.Rs485)); // RS485機種以外=RS485アダプタだけになる
            foreach (var removeDevice in removeDevices)
            {
                AppManager.Instance.ClearFoundDevice(removeDevice);
                var existDevices = AppManager.Instance.EditDevices.FindAll(editDevice => editDevice.Id.Equals(removeDevice.Id));
                // Only devices that have no matching Id in EditDevices are disposed; devices still
                // listed there keep their controller.
                if (existDevices.Count == 0)
                {
                    if (removeDevice is HLGController hlController)
                    {
                        hlController.Dispose(); // 既存検出デバイスコレクションに無くて　HL制御部なら　制御部を安全のため切り離し
                        //  検出デバイスコレクションから削除するだけで　→　制御部の変数オブジェクトはこのままです
                    }
                }
            }

            // 検出コネットデバイスの更新タイミングはここ
            DeviceSearchPolling(null, null);
            // Start sets Enabled, which each poll task checks under the lock before it does any
            // work.
            searchTimer.Start();	//開始: 周期起動
        }

        /// <summary>
        /// 通信Pollingが有る中で　選択デバイスを（重複しない）指定するので、どちらかで選ぶことで統一した。
        /// </summary>
        public void SelectedDeviceChanged()
        {
            //クリック可能で無い・・・なので呼び出されても入らない
            ConetLog.Print(LogLevels.Error, LogTypes.GUI, "本ダイアログ表示中に選択デバイスは変更されない。", 2);
        }

        /// <summary>
        ///  検出コネットデバイスの更新後アイテムを更新 (1000mS周期呼び出し)　＋　未知なる機器デバイスをリストアップ＋　別モデルを切替可能　
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceSearchPolling(object sender, EventArgs e)
        {
            // 通信で待ち時間を取られるので　演算完了を待たずしてループから抜けるのを防ぐ
            var result = Task.Run(() =>
            {
                // The lock serializes polls with each other and with ExecuteWarningCommand, so a
                // slow UpdateDevices makes later ticks wait instead of overlapping.
                lock (this.synchronizationObject)
                {
                    // After ExitDialog or a command stops the timer, queued tasks leave here
                    // without touching devices or Items.
                    if (!searchTimer.Enabled)
                    {
                        return;
                    }
                    AppManager.Instance.UpdateDevices(ConetManager.UpdateTypes.All); //受信が起こる メッチャCPU負荷 -->注意
                    // Conetの基板由来はここに来る
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Items is modified only on the UI thread; Invoke blocks this pool thread,
                        // so the lock stays held until the UI update finishes.
                        ItemsUpdate();
                    });
                }
            });

        }

        /// <summary>
        /// 選択リストコンテナ(ListBoxItem)用にデータを前処理
        /// </summary>
        private void ItemsUpdate()
        {
            // Runs in three phases: add newly found devices and unknown COM ports, then refresh
            // enabled state and drop stale entries, then recompute the check box, OK state and IP
            // warnings.
            List<DeviceSelectorItem> removeList;
            //見つかったデバイスの処理
            foreach (var device in AppManager.Instance.FoundDevices)
            {
                // Devices are matched by reference, so existing entries keep the user's check
                // state across polls.
                if (!this.Items.Any(x => x.ConetDevice == device))
                {
                    DeviceSelectorItem deviceSelectorItem = new DeviceSelectorItem(device, StyleType.Device);
                    deviceSelectorItem.WarningCommand = new DelegateCommand(ExecuteWarningCommand);
                    // A newly found device starts checked.
                    deviceSelectorItem.IsSelected = true;
                    this.Items.Add(deviceSelectorItem);

                    //コネクタタイプを一番下に持っていく
                    List<DeviceSelectorItem> comPortDeviceSelectorItems = new List<DeviceSelectorItem>(this.Items.Where(x => x.Type == StyleType.ComPort));
                    // A copy is iterated because Items changes during the moves, and each COM
                    // entry is moved to the end in turn, keeping their order: [D1, C1, C2, D2]
                    // becomes [D1, C2, D2, C1] and then [D1, D2, C1, C2].
                    foreach (var comPortDeviceSelectorItem in comPortDeviceSelectorItems)
                    {
                        this.Items.Move(this.Items.IndexOf(comPortDeviceSelectorItem), this.Items.Count - 1);
                    }
                }
            }
            //見つからないCOMﾎﾟｰﾄの処理
            foreach (var comPort in AppManager.Instance.UnknownComPorts)
            {
                // Unknown COM ports are matched by Protocol equality and appended; a device found
                // later moves them back to the end.
                if (!this.Items.Any(x => x.Protocol == comPort))
                {
                    DeviceSelectorItem deviceSelectorItem = new DeviceSelectorItem(comPort, StyleType.ComPort);
                    this.Items.Add(deviceSelectorItem);
                }
            }

            // Stale entries are gathered first and removed after the loop, because removing from
            // Items while enumerating it would throw.
            removeList = new List<DeviceSelectorItem>();
            //探しているデバイスに変わった物があれば描いていた物を消す

            foreach (var item in this.Items)
            {
                if (item.Type == StyleType.Device)
                {
                    item.IsEnabled = !AppManager.Instance.IsDeviceContains(item.ConetDevice.Id); //使用済みかどうかで使用可否を決める

                    // A device that has dropped out of FoundDevices loses its entry.
                    if (!AppManager.Instance.FoundDevices.Contains(item.ConetDevice))
                    {
                        removeList.Add(item);
                    }
                }
                else if (item.Type == StyleType.ComPort)
                {
                    item.IsEnabled = true; //COMポートは常時有効にしておく
                    // COM port entries are kept unchecked on every pass, so they never count
                    // toward the selection.
                    item.IsSelected = false;
                    if (!AppManager.Instance.UnknownComPorts.Any(x => x == item.Protocol))
                    {
                        removeList.Add(item);
                    }
                }
            }
            foreach (var item in removeList)
            {
                this.Items.Remove(item);
            }

            //ボタンの制御
            ExecuteSelectedItemChangedCommand();


            // Only interfaces that are up count here; loopback and tunnel interfaces are excluded.
            List<NetworkInterface> upNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
            .Where(w => w.OperationalStatus == OperationalStatus.Up && w.NetworkInterfaceType != NetworkInterfaceType.Loopback && w.NetworkInterfaceType != NetworkInterfaceType.Tunnel).ToList();

            List<UnicastIPAddressInformation> unicastIPInformation = new List<UnicastIPAddressInformation>();
            foreach (NetworkInterface networkInterface in upNetworkInterfaces)
            {
                IPInterfaceProperties iPInterfaceProperties = networkInterface.GetIPProperties();

                // This takes the first IPv4 unicast address of the interface, or null if it has
                // none.
                UnicastIPAddressInformation unicastIPInfo = iPInterfaceProperties.UnicastAddresses.Where(w => w.Address.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();

                // The null entry is still added, so the list holds exactly one entry per up
                // interface.
                unicastIPInformation.Add(unicastIPInfo);
            }

            foreach (var item in this.Items)
            {
                // Each item is checked against the whole item list and the local IPv4 addresses to
                // decide its IP warning, then its IP text is refreshed.
                item.UpdateNeedIPWarning(this.Items, unicastIPInformation);
                item.UpdateIPText();
            }
        }

        #region コマンド

        /// <summary>
        /// OKコマンド実行
        /// </summary>
        private void ExecuteOkCommand()
        {
            // Offline keeps SelectedOfflineConetDevice as the result and empties the online list;
            // Online clears the offline choice.
            switch (this.SelectType)
            {
                case SelectTypes.Offline:
                    this.SelectedOnlineConetDevcies.Clear();
                    if (this.SelectedOnlineConetDevcies == null)
                    {
                        return;
                    }
                    break;
                case SelectTypes.Online:
                    this.SelectedOfflineConetDevice = null;
                    // Only IsEnabled is tested here, so every enabled entry of SelectedItems is
                    // appended to SelectedOnlineConetDevcies.
                    foreach (var item in SelectedItems.Where(x => x.IsEnabled))
                    {
                        this.SelectedOnlineConetDevcies.Add(item.ConetDevice);
                    }
                    break;
                default:
                    ConetLog.Print(LogLevels.Error, LogTypes.GUI, "ここには来ない", 2);
                    break;

            }

            // Result is set before CloseDialogWindow runs.
            this.Result = System.Windows.Forms.DialogResult.OK;
            this.CloseDialogWindow();
        }

        /// <summary>
        /// Offline requires a chosen product; Online requires at least one entry in SelectedItems
        /// that is both enabled and selected; any other SelectType allows OK.
        /// </summary>
        private bool CanExecuteOkCommand()
        {
            switch (this.SelectType)
            {
                case SelectTypes.Offline:
                    if (this.SelectedOfflineConetDevice == null)
                    {
                        return false;
                    }
                    break;

                case SelectTypes.Online:
                    if (SelectedItems.Count > 0)
                    {
                        if (SelectedItems.Any(x => x.IsEnabled && x.IsSelected))
                        {
                            return true;
                        }
                    }
                    return false;
            }
            return true;
        }

        /// <summary>
        /// キャンセルコマンド実行
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // Cancel sets both outputs to null, so after a cancel SelectedOnlineConetDevcies is
            // null rather than an empty list.
            this.Result = System.Windows.Forms.DialogResult.Cancel;
            // Going through the setter also re-evaluates OkCommand.
            this.SelectedOfflineConetDevice = null;
            this.SelectedOnlineConetDevcies = null;
            this.CloseDialogWindow();
        }


        /// <summary>
        /// 見つからないポートがクリックされた時
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteComPortCommand(object parameter)
        {
            // A null parameter or one of another type only produces an error log.
            DeviceSelectorItem deviceUnknowSelector = parameter as DeviceSelectorItem;
            if (deviceUnknowSelector != null)
            {
                if (deviceUnknowSelector.Type == StyleType.ComPort)
                {
                    // The timer is paused so no poll rebuilds Items while the port search dialog
                    // is shown; after the direct ItemsUpdate it is restarted.
                    searchTimer.Stop();
                    UnitSearchDialogVm unitSearchDialogVm = new UnitSearchDialogVm(deviceUnknowSelector.Protocol);
                    this.ShowDialogWindow(unitSearchDialogVm);
                    //UnitSearchDialogが閉じたとき、見たい場所に見たい機器があった可能性あり。
                    //なので、ポーリングを一発無理やり叩く
                    this.ItemsUpdate();
                    searchTimer.Start();
                    return;
                }
                ConetLog.Print(LogLevels.Error, LogTypes.GUI, "COMポートでないのに、COMポートコマンドが来ることはありえない", 2);
                return;
            }
            ConetLog.Print(LogLevels.Error, LogTypes.GUI, "設計上必ずキャストできるはず。", 2);
        }


        /// <summary>
        /// チェックボックスの全選択、全解除を更新 決定ボタンの制御
        /// </summary>
        private void ExecuteSelectedItemChangedCommand()
        {
            // With no enabled device entry, IsAllChecked is left unchanged and only the dependent
            // notifications are raised.
            if (!this.IsAllCheckedEnabled)
            {
                this.OnPropertyChanged(() => this.IsAllCheckedEnabled);
                this.OkCommand.RaiseCanExecuteChanged();
                return;
            }

            // selectFlag survives only if no enabled non-COM entry is unchecked, and unSelectFlag
            // only if none is checked; for checks [true, true] the box becomes true, for [false,
            // false] false, and for [true, false] both flags clear and it becomes null.
            bool selectFlag = true;
            bool unSelectFlag = true;

            foreach (var item in this.Items)
            {
                if (item.Type != StyleType.ComPort)
                {
                    if (item.IsEnabled)
                    {
                        if (item.IsSelected)
                        {
                            unSelectFlag = false;
                        }
                        else
                        {
                            selectFlag = false;
                        }
                    }
                }
            }
            if (selectFlag)
            {
                // Assigning true through the setter sets IsSelected on every entry in Items, not
                // only on enabled ones.
                this.IsAllChecked = true;

                this.OnPropertyChanged(() => this.IsAllCheckedEnabled);
                this.OkCommand.RaiseCanExecuteChanged();
                return;
            }
            if (unSelectFlag)
            {
                // Assigning false clears IsSelected on every entry.
                this.IsAllChecked = false;

                this.OnPropertyChanged(() => this.IsAllCheckedEnabled);
                this.OkCommand.RaiseCanExecuteChanged();
                return;
            }
            // Null leaves each entry's check state untouched.
            this.IsAllChecked = null;

            this.OnPropertyChanged(() => this.IsAllCheckedEnabled);
            this.OkCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// IP変更ダイアログのvmを呼ぶ
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteWarningCommand(object parameter)
        {
            // This runs on a pool thread under the polling lock, so no poll runs while the IP
            // change dialog is up; Dispatcher.Invoke blocks until ShowDialogWindow returns.
            var result = Task.Run(() =>
            {
                lock (this.synchronizationObject)
                {
                    searchTimer.Stop();

                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        ShowDialogWindow(new DeviceIpChangeDialogVm((DeviceSelectorItem)parameter));
                    });
                    // The poll started here waits for this lock, which is released only after
                    // Start below, so it sees Enabled as true and refreshes Items.
                    DeviceSearchPolling(null, null);
                    searchTimer.Start();
                }
            });
        }

        /// <summary>
        /// タブクリック時の処理
        /// </summary>
        private void ExecuteTabClickCommand()
        {
            SelectTypes beforeSelectTypes = SelectType;
            // Assigning the current value again runs the setter, which raises PropertyChanged and
            // re-evaluates OK without changing the tab.
            SelectType = beforeSelectTypes;

        }
        #endregion コマンド
    }
}
