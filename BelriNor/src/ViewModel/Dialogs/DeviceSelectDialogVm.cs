/*
 * Lets the user pick exactly two of the devices being edited and hands them to
 * SettingVerificationDialogVm for comparison. EnterDialog fills Items from
 * AppManager.Instance.EditDevices and preselects the currently selected device. SelectedItems is
 * only read here, so whatever fills it must keep it in step with the items' selection. Each
 * selection change reruns the enable rules and refreshes OkCommand, which can execute only when
 * exactly two items are selected. On OK, if any chosen device is online and the user agrees,
 * settings are read from the online HLG devices behind the splash before the comparison dialog
 * opens.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AldaTia.Logs;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.ViewModel.Items;
using BelriNor.Properties;
using Solriro.Drivers.Solriro;
using Solriro.Models;
using Solriro.Models.Managers;
using System.Windows;

namespace BelriNor.ViewModel.Dialogs
{
    public class DeviceSelectDialogVm : ViewModelBase, IDialogVm
    {
        /// <summary>
        /// アイテム。
        /// </summary>
        public ObservableCollection<DeviceSelectorItem> Items { get; set; } = new ObservableCollection<DeviceSelectorItem>();


        /// <summary>
        /// 選択済みアイテム。
        /// </summary>
        public List<DeviceSelectorItem> SelectedItems { get; set; } = new List<DeviceSelectorItem>();


        public DeviceSelectDialogVm()
        {
            // SelectedItemChangedCommand must be executed on every selection change; otherwise the
            // enable rules and the OK button state fall behind the selection.
            SelectedItemChangedCommand = new DelegateCommand(ExecuteSelectedItemChangedCommand, false);
            // OkCommand's availability comes from CanExecuteOkCommandAsync and is refreshed when
            // ExecuteSelectedItemChangedCommand calls RaiseCanExecuteChanged.
            OkCommand = new DelegateCommand(ExecuteOkCommandAsync, CanExecuteOkCommandAsync);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
        }


        /// <summary>
        /// アイテムの選択が変更された時に実行されるコマンド。
        /// </summary>
        public DelegateCommand SelectedItemChangedCommand { get; private set; }

        /// <summary>
        /// OKボタンを押下して実行されるコマンド。
        /// </summary>
        public DelegateCommand OkCommand { get; set; }

        /// <summary>
        /// キャンセルボタンを押下して実行されるコマンド。
        /// </summary>
        public DelegateCommand CancelCommand { get; set; }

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
        /// okボタンが実行可能か。
        /// </summary>
        private bool IsExecutable { get { return SelectedItems.Count == 2; } }

        /// <summary>
        /// ダイアログに入ってきた時にコールされる。
        /// </summary>
        public void EnterDialog()
        {
            // 編集対象のデバイスを表示する。
            foreach (ConetDevice dev in AppManager.Instance.EditDevices)
            {
                // Items is appended to and not cleared, so each EnterDialog call adds one item per
                // edit device.
                DeviceSelectorItem item = new DeviceSelectorItem(dev, StyleType.Device);
                item.IsEnabled = true;

                // 選択中のデバイスなら選択状態にする。
                if (AppManager.Instance.SelectedDevice != null && AppManager.Instance.SelectedDevice.Equals(dev))
                {
                    // Equals is called only after the null check, so when no device is selected,
                    // no item starts selected.
                    item.IsSelected = true;
                }

                Items.Add(item);
            }
        }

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



        #region Delegate Commands.

        /// <summary>
        /// 選択変更通知を受けた時の処理を実行する。
        /// </summary>
        private void ExecuteSelectedItemChangedCommand()
        {
            // 選択可能項目を整える。
            foreach (DeviceSelectorItem item in Items)
            {
                // Example: with two of four items selected, the two others are disabled, and
                // dropping back to one selected re-enables all four. Selected items are never
                // disabled here, so a selection can always be undone.
                if (IsExecutable)
                {
                    // 選択済みでなければ選択不可にする。
                    if (!item.IsSelected)
                    {
                        item.IsEnabled = false;
                    }
                }
                else
                {
                    item.IsEnabled = true;
                }
            }


            // ダイアログのOKボタンの状態を通知。
            OkCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// キャンセルボタンを押下した時の処理を実行する。
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // ダイアログを抜ける。
            CloseDialogWindow();
        }

        /// <summary>
        /// OKボタンを押下した時の処理を実行する。
        /// </summary>
        private async void ExecuteOkCommandAsync()
        {
            // The order follows SelectedItems and decides which device becomes the first and which
            // the second argument of SettingVerificationDialogVm.
            List<ConetDevice> selectedDevices = SelectedItems.Select(item => item.ConetDevice).ToList();

            // When the count is not two, this only logs and returns, without any message to the
            // user.
            if (selectedDevices.Count != 2)
            {
                ConetLog.Print(LogLevels.Info, LogTypes.Fatal, "選択済みアイテム数が不正、設計上ありえない挙動。");
                return;
            }


            // Offline devices go on to the comparison without their settings being read.
            List<ConetDevice> onlineDevices = selectedDevices.Where(item => item.IsOnline).ToList();


            // オンラインのデバイスがあれば、設定を受信するか確認する。
            if (0 < onlineDevices.Count)
            {
                MessageBoxResult result = ShowMessageDialog(Resources.MsgRecvSettingSelectSensor, MessageTypes.TwoButtonWithMessage);

                // Any answer other than Yes skips reading and goes straight to the comparison
                // dialog.
                if (result == MessageBoxResult.Yes)
                {
                    // スプラッシュ起動。
                    ShowSplash(Resources.MsgReadingSetting, null);


                    // オンラインの選択デバイスから、設定を収集する。
                    var task = Task.Run(() =>
                    {
                        // Devices are read in order, and the loop stops at the first ReadSettings
                        // failure, so later devices are not read. Online devices that are not
                        // HLGController are skipped.
                        foreach (ConetDevice foundDevice in onlineDevices)
                        {
                            if (foundDevice is HLGController)
                            {
                                HLGController hlg = foundDevice as HLGController;

                                bool retVal = hlg.ReadSettings();

                                // 編集中のデバイスなら、設定更新を通知する。
                                if (AppManager.Instance.SelectedDevice != null && AppManager.Instance.SelectedDevice.Equals(foundDevice))
                                {
                                    // For the selected device, the update event is raised right
                                    // after its read and before the failure check, so it fires
                                    // even when ReadSettings returned false.
                                    hlg.EvenSettingUpdate();
                                }

                                // 設定収集失敗時は抜ける。
                                if (!retVal)
                                {
                                    return false;
                                }
                            }
                        }

                        return true;
                    });

                    // Waits until both the reads and the splash wait have finished before
                    // task.Result is read.
                    await Task.WhenAll(task, WaitSplash());


                    if (!task.Result)
                    {
                        // The error text always comes from the first online device, whichever read
                        // failed. The message is shown before the splash closes, and the
                        // comparison dialog is not opened.
                        ShowMessageDialog(onlineDevices[0].GetComErrorMessage(), MessageTypes.Information);
                        CloseSplash();
                        return;
                    }


                    // スプラッシュ終了。
                    CloseSplash();
                }
            }


            // 選択した2デバイスを、設定比較ダイアログ(SettingVerificationDialogVm)に渡す。
            var vm = new SettingVerificationDialogVm(selectedDevices[0], selectedDevices[1]);
            // The comparison dialog opens on top of this one; CloseDialogWindow is not called in
            // this method.
            ShowDialogWindow(vm);
        }


        /// <summary>
        /// OKボタンが実行可能かを返す。
        /// </summary>
        /// <returns>条件を満たしていればTrue。</returns>
        private bool CanExecuteOkCommandAsync()
        {
            // Uses the same rule as IsExecutable: exactly two selected items.
            return IsExecutable;
        }

        #endregion // Delegate Commands.

    }
}
