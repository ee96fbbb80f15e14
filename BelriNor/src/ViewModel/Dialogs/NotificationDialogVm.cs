/*
 * Shows one device's error list in a dialog, along with the device's label, a serial-number line
 * and its device-tree item, and lets the user select an error and close. The device is passed in
 * at construction, and every property reads through to it on each get. ErrorItems picks the
 * controller's own collection by runtime type, and SerialNumberName supports only HLGController.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Properties;
using CommonUI.UserControls.DeviceTree;
using DordeLin;
using AldaTia.Logs;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// センサ通知ダイアログのViewModelクラス
    /// </summary>
    public class NotificationDialogVm : ViewModelBase, IDialogVm
    {
        /// <summary>
        /// The device that every property reads from; it is set once, in the constructor.
        /// </summary>
        private ConetDevice conetDevice;
        /// <summary>
        ///  選択しているエラー.
        /// </summary>
        private DeviceErrorItem selectedItem;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NotificationDialogVm(ConetDevice conetDevice)
        {
            this.conetDevice = conetDevice;

            // コマンド設定
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
        }

        /// <summary>
        /// キャンセルボタンコマンド
        /// </summary>
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// ダイアログClose要求デリゲート
        /// </summary>
        public Action CloseDialogWindow { get; set; }

        /// <summary>
        /// Message Dialog の表示を要求するデリゲート
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        /// <summary>
        /// Warningダイアログの表示を要求するデリゲート
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }

        /// <summary>
        /// スプラッシュ画面の表示を要求するデリゲート
        /// </summary>
        public Action<string, Action> ShowSplash { get; set; }

        /// <summary>
        /// スプラッシュ非表示を要求するデリゲート
        /// </summary>
        public Action CloseSplash { get; set; }

        /// <summary>
        /// スプラッシュ画面が閉じるまで待つ非同期関数
        /// </summary>
        public Func<Task> WaitSplash { get; set; }

        /// <summary>
        /// ダイアログ表示を要求するデリゲート
        /// </summary>
        public Action<IDialogVm> ShowDialogWindow { get; set; }

        /// <summary>
        ///  シリアルNoの名称
        /// </summary>
        public string SerialNumberName
        {
            get
            {
                // Any other device type asserts and returns an empty string, so the serial-number
                // line is blank for it.
                var hlgController = conetDevice as HLGController;
                if(hlgController!=null)
                {
                    return string.Format(Resources.HLGNotificationSerialNo, hlgController.SerialNo);
                }
                else
                {
                    ConetLog.Assert(false, LogTypes.METHODIN, "想定外の機種");
                    return string.Empty;
                }
            }
        }

        /// <summary>
        ///  コネットデバイスのラベル取得
        /// </summary>
        public string Label { get { return conetDevice.Label; } }

        /// <summary>
        ///  コネットデバイスを取得(デバイスツリ用)
        /// </summary>
        public IDeviceTreeItem DeviceTreeItem { get { return (IDeviceTreeItem)conetDevice; } }

        /// <summary>
        ///  エラー一覧取得用プロパティ.
        /// </summary>
        public ObservableCollection<DeviceErrorItem> ErrorItems
        {
            get
            {
                // Type patterns pick the controller class, and each case returns that controller's
                // own collection object rather than a copy. Any other device type gives null.
                switch(conetDevice)
                {
                    case HGController _:
                        var hgController = (HGController)conetDevice;
                        return hgController.ErrorItems;
                    case PXController _:
                        var pxController = (PXController)conetDevice;
                        return pxController.ErrorItems;
                    case HLGController _:
                        var hlgController = (HLGController)conetDevice;
                        return hlgController.ErrorItems;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        ///  選択しているエラー.
        /// </summary>
        public DeviceErrorItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                OnPropertyChanged(() => SelectedItem);
            }
        }
        
        /// <summary>
        /// ダイアログ表示時の処理
        /// </summary>
        public void EnterDialog()
        {
        }

        /// <summary>
        /// ダイアログ終了時の処理
        /// </summary>
        public void ExitDialog()
        {
        }
        
        /// <summary>
        /// 選択変更時の処理.
        /// </summary>
        public void SelectedDeviceChanged()
        {
        }

        /// <summary>
        /// キャンセルボタン実行時の処理
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // Closing only calls the host's close delegate; nothing is saved or returned.
            CloseDialogWindow();
        }
    }
}
