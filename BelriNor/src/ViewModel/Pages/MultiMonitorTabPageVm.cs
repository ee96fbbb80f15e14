/*
 * Shows a live monitor grid of HG and HLG controllers: dropping a controller adds a row, and
 * dropping an existing row reorders the grid. EnterPage subscribes ReceivedWaveFunc to the polling
 * manager's fast event and drops rows whose device is no longer in AppManager's edit list;
 * ExitPage unsubscribes. On each poll the handler copies Items under monitorLock, reads wave and
 * IO data for each online controller in parallel, and sends each row's update notification through
 * the dispatcher. Deleted rows are kept in DeletedItems so that re-adding the same device restores
 * its IsRecievedWaveFlip setting.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

using CommonUI.Utilities.Helpers;
using AldaTia.Logs;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.ViewModel.Items;
using System.Linq;
using System.Threading.Tasks;

namespace BelriNor.ViewModel.Pages
{
    public class MultiMonitorTabPageVm : ViewModelBase, IPageVm
    {
        //
        // プロパティ.
        //

        private object monitorLock = new object();
        /// <summary>
        /// モニタの項目
        /// </summary>
        public ObservableCollection<MultiMonitorItem> Items { get; } = new ObservableCollection<MultiMonitorItem>();

        /// <summary>
        /// 削除された項目(削除前の時点のデバイスの情報を表示するために保持する)
        /// </summary>
        public List<MultiMonitorItem> DeletedItems { get; } = new List<MultiMonitorItem>();

        public DelegateCommand ItemDropCommand { get; private set; }

        //
        // コマンド.
        //

        public MultiMonitorTabPageVm()
        {
            ItemDropCommand = new DelegateCommand(ExecuteItemDropCommand, false);
        }

        #region Implementation of IPageVm.
        /// <summary>
        /// ページに入る際に実行される処理.
        /// </summary>
        public void EnterPage()
        {
            ConetLog.Assert(AppManager.Instance.SelectedDevice != null, LogTypes.Person, "設計上ここには来ない。");
            // Removing first means a repeated EnterPage does not attach the handler twice;
            // removing a handler that is not attached has no effect.
            PollingManager.Instance.EventFast -= ReceivedWaveFunc;
            PollingManager.Instance.EventFast += ReceivedWaveFunc;
            // Rows whose device has left AppManager.Instance.EditDevices since the last visit are
            // dropped, both from the grid and from the restore list.
            ExecludeNonExistentDeviceFromItems();
            ExecludeNonExistentDeviceFromDeletedItems();
        }

        /// <summary>
        /// ページを出ていく際に実行される処理.
        /// </summary>
        /// <returns></returns>
        public bool ExitPage()
        {
            PollingManager.Instance.EventFast -= ReceivedWaveFunc;
            return true;
        }
        #endregion

        #region Command

        private void ExecuteItemDropCommand(object parameter)
        {
            var e = parameter as DragEventArgs;
            if (e == null || e.Data == null)
            {
                ConetLog.Print(LogLevels.Warn, LogTypes.Person, "通常は起こりえない。単に処理を抜けて問題ないか調査が必要。");
                return;
            }

            // A dragged MultiMonitorItem means a reorder within the grid; it is checked before
            // controllers, so moving an existing row never reaches the duplicate check.
            var itemData = GetDropItem(e);
            if (itemData != null)
            {
                ChangeOrderItem(e, itemData);
                return;
            }

            var device = GetDropDevice(e);
            if (device == null)
            {
                //通常はここに到達しない。起こりうるのは GetDropDevice() の実装漏れ。
                ConetLog.Print(LogLevels.Warn, LogTypes.Person, "通常は起こりえない。GetDropDevice()の実装漏れの可能性が高い。");
                return;
            }

            // A controller already shown, compared with Equals, is rejected with a message instead
            // of being added twice.
            var isDouble = IsAddedItem(device);
            if (isDouble)
            {
                ShowMessageForDuplicateAdd();
                return;
            }

            var item = AddItem(e, device);
        }

        private void ExecuteDeleteCommand(object parameter)
        {
            var item = parameter as MultiMonitorItem;
            if (item == null)
            {
                //通常はここに到達しない。
                ConetLog.Print(LogLevels.Warn, LogTypes.Person, "通常は起こりえない。単に処理を抜けて問題ないか調査が必要。");
                return;
            }

            // canDelete is true when the user answered No, so No returns early and any other
            // answer deletes the row.
            var canDelete = ShowMessageForDeleteConfirm() == MessageBoxResult.No;
            if (canDelete)
            {
                return;
            }

            DeleteItem(item);
        }

        #endregion

        #region Util

        private ConetDevice GetDropDevice(DragEventArgs param)
        {
            // HGController is tried first, then HLGController; any other payload yields null.
            var hg = param.Data.GetData(typeof(HGController)) as HGController;
            if (hg != null)
            {
                return hg;
            }

            var hlg = param.Data.GetData(typeof(HLGController)) as HLGController;
            if (hlg != null)
            {
                return hlg;
            }

            return null;
        }

        private MultiMonitorItem GetDropItem(DragEventArgs param)
        {
            var hg = param.Data.GetData(typeof(MultiMonitorItem)) as MultiMonitorItem;
            if (hg != null)
            {
                return hg;
            }

            return null;
        }

        private void ExecludeNonExistentDeviceFromItems()
        {
            var removeItems = new List<MultiMonitorItem>();
            foreach (var item in this.Items)
            {
                // A row is dropped when no device in EditDevices has the same Id, so matching here
                // is by Id rather than by Equals.
                bool canDelete = AppManager.Instance.EditDevices.FindAll(x => x.Id.Equals(item.ConetDevice.Id)).Count == 0;
                if (canDelete)
                {
                    removeItems.Add(item);
                }
            }
            // Removal runs after the scan so the collection is not changed while it is being
            // enumerated.
            lock (monitorLock)
            {
                foreach (var item in removeItems)
                {
                    this.Items.Remove(item);
                }

            }
        }

        private void ExecludeNonExistentDeviceFromDeletedItems()
        {
            var removeItems = new List<MultiMonitorItem>();
            foreach (var item in this.DeletedItems)
            {
                bool canDelete = AppManager.Instance.EditDevices.FindAll(x => x.Id.Equals(item.ConetDevice.Id)).Count == 0;
                if (canDelete)
                {
                    removeItems.Add(item);
                }
            }
            // Collected first and removed afterwards, for the same reason as in the Items cleanup.
            foreach (var item in removeItems)
            {
                this.DeletedItems.Remove(item);
            }
        }

        /// <summary>
        /// 削除前の値を復元する
        /// デバイス情報などは最終の値が表示されるべき。IsRecievedWaveFlip が Trueで復元される方がわかりやすい。
        /// </summary>
        /// <param name="item"></param>
        private void RestoreBeforeDelete(MultiMonitorItem item)
        {
            // Matches with ConetDevice.Equals, unlike the Id-based cleanup; only the first match
            // is applied and then removed, so each deletion restores at most once.
            var beforeDelete = DeletedItems.Where(p => p.ConetDevice.Equals(item.ConetDevice)).FirstOrDefault();
            if (beforeDelete != null)
            {
                item.IsRecievedWaveFlip = beforeDelete.IsRecievedWaveFlip;
                this.DeletedItems.Remove(beforeDelete);
            }
        }

        private MultiMonitorItem CreateMultiMonitorItem(ConetDevice device)
        {
            return new MultiMonitorItem(device)
            {
                DeleteCommand = new DelegateCommand(ExecuteDeleteCommand)
            };
        }

        /// <summary>
        /// デバイスが追加済みアイテムとして保持済み確認
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private bool IsAddedItem(ConetDevice device)
        {
            var isAdded = false;
            foreach (var item in Items)
            {
                if (item.ConetDevice.Equals(device))
                {
                    isAdded = true;
                    break;
                }
            }
            return isAdded;
        }

        /// <summary>
        /// 新しいモニタアイテムを取得する
        /// </summary>
        /// <param name="param"></param>
        /// <param name="device"></param>
        private MultiMonitorItem AddItem(DragEventArgs param, ConetDevice device)
        {
            var item = CreateMultiMonitorItem(device);
            // The restore runs before the row is inserted, so it appears with its previous flip
            // setting already applied.
            RestoreBeforeDelete(item);
            lock (monitorLock)
            {
                // DropSortHelper places the row using the drag event; the call runs under the lock
                // because the poll handler copies Items.
                DropSortHelper.SortDropItem(param, item);
            }
            return item;
        }

        /// <summary>
        /// アイテムの表示順序を変更する
        /// </summary>
        /// <param name="param"></param>
        /// <param name="item"></param>
        private void ChangeOrderItem(DragEventArgs param, MultiMonitorItem item)
        {
            lock (monitorLock)
            {
                DropSortHelper.SortDropItem(param, item);
            }
        }

        /// <summary>
        /// アイテムを削除する
        /// </summary>
        /// <param name="item"></param>
        private void DeleteItem(MultiMonitorItem item)
        {
            lock (monitorLock)
            {
                this.Items.Remove(item);
            }
            // Kept so that re-adding the same device later can restore this row's
            // IsRecievedWaveFlip; it stays here until then or until the device leaves the edit
            // list.
            this.DeletedItems.Add(item);
 
        }
        #endregion

        #region ダイアログ表示

        /// <summary>
        /// 同一項目が存在の際のメッセージ表示
        /// </summary>
        private void ShowMessageForDuplicateAdd()
        {
            var mainWindow = Application.Current.MainWindow;
            var mainWindowVm = (MainWindowVm)mainWindow.DataContext;
            mainWindowVm.ShowMessageDialog(Resources.MsgMultiMonitorItemDuplicate, MessageTypes.OK);
        }

        /// <summary>
        /// 項目削除確認メッセージ表示.
        /// </summary>
        private MessageBoxResult ShowMessageForDeleteConfirm()
        {
            var mainWindow = Application.Current.MainWindow;
            var mainWindowVm = (MainWindowVm)mainWindow.DataContext;
            return mainWindowVm.ShowMessageDialog(Resources.MsgMultiMonitorItemDelete, MessageTypes.YesNo);
        }
        #endregion

        /// <summary>
        /// モニタデータ取得.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        private void ReceivedWaveFunc(object sender, PollingEventArgs arg)
        {
            // Polls that report Running as false are ignored.
            if (arg.Running == false) return;
            MultiMonitorItem[] snapshot;
            lock (monitorLock)
            {
                // The copy is taken under the lock so the parallel loop works on a fixed array
                // while Items may still change.
                snapshot = this.Items.ToArray();
            }
            // Rows are processed concurrently; a failed read only logs an error and does not stop
            // the other reads or rows.
            Parallel.ForEach(snapshot, item =>
            {
                // HG.
                //ミラーリング解消による基準波形取得不具合を起因とする改修(IOリンクに統一)
                if (item.HgController != null)
                {
                    // This return ends the lambda for the whole row, so an offline HG controller
                    // also skips the HLG block below.
                    if (item.HgController.IsOnline == false)
                        return;
                    // The reads run one after another and each failure is logged on its own; the
                    // UI notification is sent whatever their results.
                    var resultDataRecievedWave = item.HgController.ReadRecievedWave();
                    if (!resultDataRecievedWave)
                    {
                        ConetLog.Print(LogLevels.Error, LogTypes.Person, "HGTモニタ画面で受光波形の読み込みに失敗しました。");
                    }
                    var resultDataReferenceWave = item.HgController.ReadReferenceWave();
                    if (!resultDataReferenceWave)
                    {
                        ConetLog.Print(LogLevels.Error, LogTypes.Person, "HGTモニタ画面で基準波形の読み込みに失敗しました。");
                    }
                    var resultDataIo = item.HgController.ReadIoIndicator();
                    if (!resultDataIo)
                    {
                        ConetLog.Print(LogLevels.Error, LogTypes.Person, "HGTモニタ画面でIO情報の読み込みに失敗しました。");
                    }

                    // Invoke blocks this worker until the notification has run on the dispatcher
                    // thread, where the bindings update.
                    Application.Current.Dispatcher.Invoke(
                        new System.Action(delegate
                        {
                            item.NotifyUpdateForHg();
                        }));
                }

                // HLG.
                if (item.HlgController != null)
                {
                    // An offline HLG controller skips only the rest of this row.
                    if (item.HlgController.IsOnline == false)
                        return;
                    var resultData = item.HlgController.ReadRecievedWave();
                    if (!resultData)
                    {
                        ConetLog.Print(LogLevels.Error, LogTypes.Person, "HLG2モニタ画面で受光波形の読み込みに失敗しました。");
                    }
                    var resultIo = item.HlgController.ReadIoIndicator();
                    if (!resultIo)
                    {
                        ConetLog.Print(LogLevels.Error, LogTypes.Person, "HLG2モニタ画面でIO情報の読み込みに失敗しました。");
                    }
                    Application.Current.Dispatcher.Invoke(
                        new System.Action(delegate
                        {
                            item.NotifyUpdateForHlg();
                        }));
                }
            });
        }
    }
}
