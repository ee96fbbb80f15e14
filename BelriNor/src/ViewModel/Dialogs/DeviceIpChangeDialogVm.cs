/*
 * Edits the IPv4 address, subnet, gateway and port of one device and writes them to it, with an
 * optional lock code. The constructor copies the first IPv4 entry and the lock bit of
 * LockStatusQueryId into the bindable properties. IsIpLockSavedValue keeps the lock state read
 * from the device, while IsIpLock follows the check box; together they decide whether the lock
 * code box is enabled and which passwords are sent. The OK command validates the input, asks for
 * confirmation, builds an IP setting request and runs SetMainIpv4 on a worker thread behind the
 * splash. On success it restarts communication and, for an HLG device, drops it from the detected
 * devices before closing.
 */
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using Solriro.Drivers.Solriro;
using Solriro.Models;
using Solriro.Models.Managers;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.ViewModel.Items;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace BelriNor.ViewModel.Dialogs
{
    public class DeviceIpChangeDialogVm : ViewModelBase, IDialogVm
    {
        // IPアドレス初期値。
        private string ipAddress;

        // サブネットマスク初期値。
        private string subnetMask;

        // デフォルトゲートウェイ初期値。
        private string defaultGateway;

        // ポート番号初期値。
        private ushort portNo;
        /// <summary>
        /// The current check-box state for the IP lock. It is sent as LockFlag and also decides bit
        /// 0 of LockStatusQueryId.
        /// </summary>
        private bool isIpLock;
        /// <summary>
        /// The lock state as read from the device. Within this class it is assigned only in the
        /// constructor.
        /// </summary>
        private bool isIpLockSavedValue;

        // 操作対象のアイテム
        private DeviceSelectorItem item;

        // ロックコード。
        private string lockcode;

        // ロックコード文字長。
        private readonly int lockCodeCharLength = 4;


        public DeviceIpChangeDialogVm(DeviceSelectorItem item)
        {
            CheckCommand = new DelegateCommand(ExecuteCheckCommand);
            OkCommand = new DelegateCommand(ExecuteOkCommandAsync);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
            this.item = item;

            // All four values come from IPv4[0], so the device must have at least one IPv4 entry.
            IpAddress = item.ConetDevice.DeviceInfo.ConnectionInfo.IPv4[0].IpAddress;
            SubnetMask = item.ConetDevice.DeviceInfo.ConnectionInfo.IPv4[0].Subnet;
            DefaultGateway = item.ConetDevice.DeviceInfo.ConnectionInfo.IPv4[0].Gateway;
            PortNo = item.ConetDevice.DeviceInfo.ConnectionInfo.IPv4[0].Port2.Number;

            // Bit 0 of LockStatusQueryId is the lock flag. For 0x05, 0x05 & 0x0001 is 1, so both
            // properties start true; for 0x04 both start false.
            IsIpLockSavedValue = IsIpLock = ((item.ConetDevice.DeviceInfo.ConnectionInfo.LockStatusQueryId & 0x0001) == 0x0001);

            // IsPassBoxEnable has no backing field or setter, so its change must be raised by
            // hand. Here it reflects the lock values just assigned.
            OnPropertyChanged(() => IsPassBoxEnable);
        }

        #region プロパティ.
        /// <summary>
        /// IPアドレス初期値。
        /// </summary>
        public string IpAddress
        {
            get { return ipAddress; }
            set
            {
                ipAddress = value;
                this.OnPropertyChanged("IpAddress");
            }
        }

        /// <summary>
        /// サブネットマスク初期値。
        /// </summary>
        public string SubnetMask
        {
            get { return subnetMask; }
            set
            {
                subnetMask = value;
                this.OnPropertyChanged("SubnetMask");
            }
        }

        /// <summary>
        /// デフォルトゲートウェイ初期値。
        /// </summary>
        public string DefaultGateway
        {
            get { return defaultGateway; }
            set
            {
                defaultGateway = value;
                this.OnPropertyChanged("DefaultGateway");
            }
        }

        /// <summary>
        /// ポート番号初期値。
        /// </summary>
        public ushort PortNo
        {
            get { return portNo; }
            set
            {
                portNo = value;
                this.OnPropertyChanged("PortNo");
            }
        }

        // 保存値無し かつ チェックなし＝初期状態
        // 保存値あり or チェック中：入力ボックス有効

        /// <summary>
        /// IPアドレスロックチェック状態。
        /// </summary>
        public bool IsIpLock
        {
            get { return isIpLock; }
            set
            {
                isIpLock = value;
                this.OnPropertyChanged("IsIpLock");
            }
        }

        public bool IsIpLockSavedValue
        {
            get { return isIpLockSavedValue; }
            set
            {
                isIpLockSavedValue = value;
                this.OnPropertyChanged("IsIpLockSavedValue");
            }
        }

        /// <summary>
        /// Derived from the two lock properties. The box stays enabled while the device was locked,
        /// even if the check is cleared, and also while the check is set.
        /// </summary>
        public bool IsPassBoxEnable
        {
            get
            {
                if (IsIpLock || IsIpLockSavedValue)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// ロックコード。
        /// </summary>
        public string Lockcode
        {
            get { return lockcode; }
            set
            {
                lockcode = value;
                this.OnPropertyChanged("Lockcode");
            }
        }
        #endregion


        /// <summary>
        /// チェック状態が変更された時に実行されるコマンド。
        /// </summary>
        public DelegateCommand CheckCommand { get; private set; }

        /// <summary>
        /// OKボタンを押下して実行されるコマンド。
        /// </summary>
        public DelegateCommand OkCommand { get; private set; }

        /// <summary>
        /// キャンセルボタンを押下して実行されるコマンド。
        /// </summary>
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// ダイアログを閉じるアクション。
        /// </summary>
        public Action CloseDialogWindow { get; set; }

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
        /// チェック状態が変更された時の処理を実行する。
        /// </summary>
        private void ExecuteCheckCommand()
        {
            // IsIpLock's setter raises only its own name, so the view learns the new
            // IsPassBoxEnable value through this command.
            OnPropertyChanged(() => IsPassBoxEnable);
        }

        /// <summary>
        /// OKボタン押下時の処理を実行する。
        /// </summary>
        private async void ExecuteOkCommandAsync()
        {
            // On this path the write-lock message goes through the main window's view model, not
            // through this dialog's ShowMessageDialog.
            if (AppSettings.Instance.IsWriteLock)
            {
                ((MainWindowVm)System.Windows.Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgWriteLock, MessageTypes.Information);
                return;
            }

            // 入力チェック。
            if (IsIpLockSavedValue || IsIpLock)
            {
                // 空文字チェック。
                if (string.IsNullOrEmpty(Lockcode))
                {
                    ShowMessageDialog(Resources.MsgHLGLockCodeNotInput, MessageTypes.Information);
                    return;
                }

                // 桁数チェック。
                if (Lockcode.Length != lockCodeCharLength)
                {
                    // Example: with the box enabled, "12345" fails here because its length is 5,
                    // not 4. With the box disabled neither check runs, and the code is not sent,
                    // because both passwords are set empty below.
                    ShowMessageDialog(Resources.MsgHLGLockCodeCharLengthDiffer, MessageTypes.Information);
                    return;
                }
            }



            // ダイアログ確認。
            if (ShowMessageDialog(Resources.MsgDeviceIpSetting, MessageTypes.TwoButtonWithMessage) != MessageBoxResult.Yes)
            {
                // Declining leaves the dialog open and keeps the entered values.
                return;
            }

            var devId = item.ConetDevice.DeviceInfo.DeviceId;
            // The four edited fields are set on the value returned by DeepCopyHelper.DeepCopy of
            // the current entry. The device's stored entry gets the same values only in the
            // success branch.
            var ipV4Info = DeepCopyHelper.DeepCopy(item.ConetDevice.DeviceInfo.ConnectionInfo.IPv4[0]);
            ipV4Info.IpAddress = ipAddress;
            ipV4Info.Port2.Number = portNo;
            ipV4Info.Subnet = subnetMask;
            ipV4Info.Gateway = defaultGateway;


            var req = new TWdV2IpSettingRequest();
            req.Label = item.ConetDevice.DeviceInfo.Name;
            // Starts from the device's value; bit 0 is then set or cleared from IsIpLock, and bits
            // 1 to 7 are kept. Example: 0x04 becomes 0x05 when locking, and 0x05 becomes 0x04 when
            // unlocking.
            req.LockStatusQueryId = item.ConetDevice.DeviceInfo.ConnectionInfo.LockStatusQueryId;
            req.LockFlag = isIpLock;

            if (IsIpLock)
            {
                req.LockStatusQueryId |= 0x01;
            }
            else
            {
                req.LockStatusQueryId &= 0xFE;
            }

            // If the device was already locked, the entered code goes as both password and
            // newPassword, also when the check is being cleared. A newly set lock sends an empty
            // password with the code as the new one. No lock sends both empty.
            if (IsIpLockSavedValue)
            {
                req.password = lockcode;
                req.newPassword = lockcode;
            }
            else if (IsIpLock)
            {
                req.password = string.Empty;
                req.newPassword = lockcode;
            }
            else
            {
                // ロックしない場合はロックコードなし。
                req.password = string.Empty;
                req.newPassword = string.Empty;
            }


            // The splash is shown before the worker starts. It is waited for only after
            // SetMainIpv4 has returned.
            ShowSplash(Resources.MsgDeviceIpSettingChanging, null);

            // IPv4設定変更実行。
            ConetManager.ComProcResult result = await Task.Run(() =>
            {
                // Runs off the UI thread. The returned ComProcResult decides which of the three
                // branches below runs.
                return ConetManager.Instance.SetMainIpv4(devId, ipV4Info, string.Empty, string.Empty, req);
            });

            await WaitSplash();

            // Brings the main window to the front before any result message is shown.
            App.Current.MainWindow.Activate();


            if (result == ConetManager.ComProcResult.Comp)
            {
                // 通信を再起動する。
                ConetManager.Instance.RestartConetComm();

                // Communication is restarted before this call, so the splash stays up through the
                // restart.
                CloseSplash();

                // Only an HLGController gets its stored IPv4 entry updated and is removed from
                // ConetManager's detected devices and from AppManager's found devices. Other
                // device types keep their entries unchanged.
                if (item.ConetDevice is HLGController)
                {
                    // デバイス情報を書き込んだ設定値に更新し、
                    // 検出済みデバイスから削除する。
                    HLGController foundDevice = item.ConetDevice as HLGController;

                    foundDevice.DeviceInfo.ConnectionInfo.IPv4[0].IpAddress = ipAddress;
                    foundDevice.DeviceInfo.ConnectionInfo.IPv4[0].Subnet = subnetMask;
                    foundDevice.DeviceInfo.ConnectionInfo.IPv4[0].Gateway = defaultGateway;
                    foundDevice.DeviceInfo.ConnectionInfo.IPv4[0].Port2.Number = portNo;

                    ConetManager.Instance.DeleteDetectedDev(foundDevice.DeviceInfo.DeviceId);


                    AppManager.Instance.ClearFoundDevice(item.ConetDevice);
                }

                ShowMessageDialog(Resources.MsgDeviceIpSettingSuccess, MessageTypes.Information);

                // Only the success path closes the dialog. Both failure branches below leave it
                // open with the entered values kept.
                CloseDialogWindow();
                return;
            }
            else if (result == ConetManager.ComProcResult.UserError)
            {
                // UserError is reported to the user as an invalid lock code.
                CloseSplash();

                ShowMessageDialog(Resources.MsgHLGLockCodeInvalid, MessageTypes.Information);
            }
            else
            {
                CloseSplash();

                ShowMessageDialog(Resources.MsgDeviceIpSettingFailure, MessageTypes.Information);
            }
        }

        /// <summary>
        /// キャンセルボタン押下時の処理を実行する。
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // Closes without sending anything to the device.
            CloseDialogWindow();
        }
    }
}
