/*
 * Lets the user pick an active network adapter, edit its IPv4 address, subnet mask and default
 * gateway, and apply them. The values are applied by relaunching the executing assembly elevated
 * with an "ipChange" argument list. Selecting an adapter refills the three text properties from
 * that adapter's current settings. On OK the user must confirm, and a splash stays up while a
 * background task waits for the elevated process to exit. Exit code 0 means success and closes the
 * dialog; any other result shows a failure message and keeps the dialog open.
 */
using System;
using System.Collections.Generic;
using BelriNor.Properties;
using System.IO;
using AldaTia.Logs;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Linq;
using System.Windows;
using BelriNor.Model;
using System.Net.Sockets;
using BelriNor.Model.Managers;

namespace BelriNor.ViewModel.Dialogs
{
    public class EthernetIpChangeDialogVm : SolveRex.ViewModel.ViewModelBase, IDialogVm
    {
        #region Fields
        private string ipAddress;
        private string subnetMask;
        private string defaultGateway;
        private NetworkInterface selectedItem;
        #endregion

        #region Properties
        /// <summary>
        /// Setting this refills IpAddress, SubnetMask and DefaultGateway from the adapter, which
        /// overwrites anything the user typed for the previous adapter.
        /// </summary>
        public NetworkInterface SelectedItem
        {
            get => this.selectedItem;

            set
            {
                this.selectedItem = value;
                // The refresh runs before the change notification, so bindings see the new adapter
                // and its addresses together.
                SetIpProperties(selectedItem);
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public List<NetworkInterface> Items { get; set; }

        /// <summary>
        /// IP address.
        /// </summary>
        public string IpAddress
        {
            get => this.ipAddress;
            set
            {
                this.ipAddress = value;
                OnPropertyChanged(nameof(this.IpAddress));
            }
        }

        /// <summary>
        /// サブネットマスク
        /// </summary>
        public string SubnetMask
        {
            get => this.subnetMask;
            set
            {
                this.subnetMask = value;
                OnPropertyChanged(nameof(this.SubnetMask));
            }
        }

        /// <summary>
        /// デフォルトゲートウェイ
        /// </summary>
        public string DefaultGateway
        {
            get => this.defaultGateway;
            set
            {
                this.defaultGateway = value;

                // #54940 使用中のネットワークアダプターにデフォルトゲートウエイが複数設定されている時、"..."と表示される
                // #54940 subnetMaskとdefaultGatewayと同様に、"..."の場合はnullに置き換える
                if (value== "...") 
                { 
                    defaultGateway = null; 
                }
                
                OnPropertyChanged(nameof(this.DefaultGateway));
            }
        }

        #endregion

        #region Commands
        public SolveRex.ViewModel.DelegateCommand OkCommand { get; private set; }

        public SolveRex.ViewModel.DelegateCommand CancelCommand { get; private set; }

        #endregion

        #region Constructors
        public EthernetIpChangeDialogVm()
        {
            // The OK handler is async void and returns at its first await, so the command
            // completes before the elevated process exits.
            this.OkCommand = new SolveRex.ViewModel.DelegateCommand(ExecuteOkCommandAsync);
            this.CancelCommand = new SolveRex.ViewModel.DelegateCommand(ExecuteCancelCommand);

            // Only adapters that are up and are neither loopback nor tunnel are offered. With
            // none, SelectedItem stays null and the OK command does nothing.
            this.Items = NetworkInterface.GetAllNetworkInterfaces()
                .Where(w => w.OperationalStatus == OperationalStatus.Up && w.NetworkInterfaceType != NetworkInterfaceType.Loopback && w.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                .ToList();
            if (this.Items.Count > 0)
            {
                // Going through the property rather than the field also loads the first adapter's
                // addresses into the text properties.
                this.SelectedItem = this.Items[0];
            }
        }

        /// <summary>
        /// FFFFFFFFFFFFを:区切りに直す
        /// </summary>
        /// <param name="physicalAddress">区切りなしのMACアドレス </param>
        /// <returns></returns>
        private static string CreateMacAddress(string physicalAddress)
        {
            // Returns null for a null or empty input. Otherwise at least twelve characters are
            // expected, and only the first twelve are used.
            if (string.IsNullOrEmpty(physicalAddress))
            {
                return null;
            }

            var sep = ":";
            // Splits the string into six two-character groups joined by colons; for example,
            // "00155D0A1B2C" becomes "00:15:5D:0A:1B:2C".
            return physicalAddress.Substring(0, 2)
                + sep + physicalAddress.Substring(2, 2)
                + sep + physicalAddress.Substring(4, 2)
                + sep + physicalAddress.Substring(6, 2)
                + sep + physicalAddress.Substring(8, 2)
                + sep + physicalAddress.Substring(10, 2);
        }

        #endregion

        #region Methods

        #region Methods - IDialogVM

        public Action CloseDialogWindow { get; set; }

        public Func<string, SolveRex.MessageDialog.MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        public Func<string, SolveRex.MessageDialog.MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }

        public Action<string, Action> ShowSplash { get; set; }

        public Action CloseSplash { get; set; }

        public Func<System.Threading.Tasks.Task> WaitSplash { get; set; }

        public Action<IDialogVm> ShowDialogWindow { get; set; }

        public void EnterDialog()
        {
            //何もしない
        }

        public void ExitDialog()
        {
            //何もしない
        }

        public void SelectedDeviceChanged()
        {
            // The selected device is not expected to change while this dialog is shown, so a
            // change is only logged as a warning.
            ConetLog.Print(LogLevels.Warning, LogTypes.Application, "本ダイアログ表示中に選択デバイスは変更されない。");
        }
        #endregion

        #region Method
        /// <summary>
        /// DHCPの設定切替などで選択変更したときは、IPアドレス等を再取得する
        /// </summary>
        /// <param name="ni"></param>
        private void SetIpProperties(NetworkInterface ni)
        {
            IPInterfaceProperties ipInterfaceProperties = ni.GetIPProperties();

            // Takes the first IPv4 unicast address. An adapter with none leaves both IpAddress and
            // SubnetMask null.
            var ip = ipInterfaceProperties.UnicastAddresses.Where(w => w.Address.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();
            IpAddress = ip == null ? null : ip.Address.ToString();
            SubnetMask = ip == null ? null : ip.IPv4Mask.ToString();
            // Takes the first gateway in the list, whatever its address family. Passing the value
            // through the DefaultGateway setter also applies its "..." handling.
            DefaultGateway = ipInterfaceProperties.GatewayAddresses.Count == 0 ? null : ipInterfaceProperties.GatewayAddresses.ToList().ElementAt(0).Address.ToString();
        }

        /// <summary>
        /// 引数の値を二重引用符で囲み、引数の区切りを変えうる文字を取り除く
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Null becomes an empty quoted argument. For example, Local "Area"\ becomes "Local
            // Area". A trailing backslash is removed because, under the usual Windows command-line
            // rules, it would escape the closing quote.
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\') + "\"";
        }

        /// <summary>
        ///  自身を管理者権限で"ipChange"引数付きで起動してIPアドレス等を設定する
        /// </summary>
        private async void ExecuteOkCommandAsync()
        {
            // Nothing to apply when the adapter list was empty.
            if (selectedItem == null)
            {
                return;
            }

            // Any answer other than Yes cancels without starting a process.
            if (this.ShowMessageDialog(Resources.MsgPCEthernetSetting, SolveRex.MessageDialog.MessageTypes.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            string path = Assembly.GetExecutingAssembly().Location;
            if (!System.IO.File.Exists(path))
            {
                // The relaunch needs the assembly's file on disk; when the file is missing, this
                // throws from the async void handler.
                throw new FileNotFoundException();
            }

            // The "runas" verb asks Windows to start the process elevated. The arguments are
            // "ipChange", the colon-separated MAC, then the quoted adapter name, IP address,
            // subnet mask and gateway.
            var psi = new ProcessStartInfo()
            {
                FileName = path,
                Verb = "runas",
            };

            // MACアドレス
            psi.Arguments = "ipChange " + CreateMacAddress(selectedItem.GetPhysicalAddress().ToString()) + " " + QuoteArgument(selectedItem.Name) + " " + QuoteArgument(ipAddress) + " " + QuoteArgument(subnetMask) + " " + QuoteArgument(defaultGateway);

            ShowSplash(Resources.MsgPCEthernetSettingChanging, null);
            // Waiting for the process runs on a pool thread, so the UI stays responsive and the
            // splash can stay up meanwhile.
            var exitCode = await System.Threading.Tasks.Task.Run<int>(() =>
            {
                try
                {
                    using (var p = Process.Start(psi))
                    {
                        p.WaitForExit();
                        return p.ExitCode;
                    }
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // Process.Start raises Win32Exception when the process cannot be started, for
                    // example when the elevation prompt is declined. That case becomes exit code 1
                    // and is reported as a failure.
                    return 1;
                }
            });

            // The splash is awaited before it is closed and before the main window is activated
            // and the result shown.
            await WaitSplash();
            CloseSplash();

            // #40945　メインウィンドウを前面に表示する
            Application.Current.MainWindow.Activate();
            // Only exit code 0 from the child process counts as success and closes this dialog.
            if (exitCode == 0)
            {
                ShowMessageDialog(Resources.MsgPCEthernetSettingSuccess, SolveRex.MessageDialog.MessageTypes.Information);
                this.CloseDialogWindow();
            }
            else
            {
                // On failure the dialog stays open with the same values, so the user can edit them
                // and retry.
                ShowMessageDialog(Resources.MsgPCEthernetSettingFailure, SolveRex.MessageDialog.MessageTypes.Information);
            }
        }

        /// <summary>
        ///  Cancelボタンが押下されたときの処理
        /// </summary>
        private void ExecuteCancelCommand()
        {
            this.CloseDialogWindow();
        }

        #endregion

        #endregion
    }
}
