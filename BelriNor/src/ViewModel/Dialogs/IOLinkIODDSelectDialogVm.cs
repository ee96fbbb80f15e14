/*
 * Lets the user pick one device variant from all variants of every IODD registered in IODDManager,
 * ordered by most recent use and filterable to favorites. The constructor builds one row per
 * variant and merges the last-use time and favorite flag from a history file, matched on IODD key
 * and product id. It then sorts the rows newest first and selects the top row. Items is the
 * visible subset of DataItems and holds the same row objects, so changes to a visible row, such as
 * the use time stamped on decision, land in DataItems. Both buttons write DataItems back to the
 * history file before closing, but only the decision button returns OK.
 */
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.ViewModel.Items;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using WF = System.Windows.Forms;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// IODD選択ダイアログViewModelクラス
    /// </summary>
    public class IOLinkIODDSelectDialogVm : ViewModelBase, IDialogVm
    {
        // 選択アイテム
        private IOLinkIODDItem selectedItem;
        // お気に入りモードか
        private bool isFavoriteMode = false;

        /// <summary>
        /// 生データ取得用プロパティ
        /// </summary>
        public List<IOLinkIODDItem> DataItems { get; private set; } = new List<IOLinkIODDItem>();

        /// <summary>
        /// 表示項目取得用プロパティ
        /// </summary>
        public ObservableCollection<IOLinkIODDItem> Items { get; private set; } = new ObservableCollection<IOLinkIODDItem>();

        /// <summary>
        /// 戻り値取得用プロパティ
        /// </summary>
        public WF.DialogResult DialogResult { get; private set; } = WF.DialogResult.Cancel;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IOLinkIODDSelectDialogVm()
        {
            // コマンド設定
            DecisioneCommand = new DelegateCommand(ExecuteDecisioneCommand, CanExecuteDecisioneCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand, CanExecuteCancelCommand);


            // 生データの生成
            foreach (IODDInfo iodd in IODDManager.Instance.Iodds)
            {
                // Example: two IODDs with two and three variants give five rows; rows from the
                // same IODD share its IODDInfo and differ only by ProductId.
                foreach (var productIdInfo in iodd.CurrentDescription.DeviceIdentity.DeviceVariantCollection.DeviceVariants)
                {
                    DataItems.Add(new IOLinkIODDItem(iodd, productIdInfo.ProductId));
                }
            }

            // 利用履歴取得
            // ファイルが存在する場合のみ履歴を反映
            if (System.IO.File.Exists(AppPath.Instance.IODDDeviceSelectItemsFilePath))
            {
                // 履歴読み込み
                object loadData = null;
                FileHelper.DeserializeErrors error = FileHelper.Deserialize<List<IOLinkIODDItem>>(AppPath.Instance.IODDDeviceSelectItemsFilePath, out loadData);
                List<IOLinkIODDItem> historyDatas = (List<IOLinkIODDItem>)loadData;

                // マージ
                if (error == FileHelper.DeserializeErrors.NONE)
                {
                    // Every history entry is compared with every row. If a key and product id pair
                    // appears more than once in the history, the last match wins, and rows with no
                    // match keep the values they were constructed with.
                    foreach (IOLinkIODDItem data in DataItems)
                    {
                        foreach (IOLinkIODDItem i in historyDatas)
                        {
                            if (data.IODDKey == i.IODDKey && data.ProductId == i.ProductId)
                            {
                                data.LastUseDateTime = i.LastUseDateTime;
                                data.IsFavorite = i.IsFavorite;
                            }
                        }
                    }
                }
                else
                {
                    // An unreadable history file only asserts; the rows keep their constructed
                    // values, and the dialog still opens.
                    ConetLog.Assert(false, LogTypes.METHODIN, "デシリアライズに失敗しました。");
                }
            }

            // ソート
            DataItems.Sort((a, b) => { return b.LastUseDateTime.CompareTo(a.LastUseDateTime); });

            // 更新
            Items = new ObservableCollection<IOLinkIODDItem>( DataItems );
            // Items is a new collection copied from the sorted DataItems, newest use first because
            // the comparison runs b against a. With no rows nothing is selected, so the decision
            // button stays disabled.
            if (Items.Count != 0)
            {
                SelectedItem = Items.First();
            }
        }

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
        /// お気に入りモード切り替え
        /// </summary>
        public bool IsFavoriteMode
        {
            get
            {
                return this.isFavoriteMode;
            }
            set
            {
                // Rebuilds Items in DataItems order: only favorites when the value is true, and
                // every row when it is false. Clearing first means toggling never duplicates rows.
                Items.Clear();
                foreach (IOLinkIODDItem data in DataItems)
                {
                    if (value == true)
                    {
                        if (data.IsFavorite == true)
                        {
                            Items.Add(data);
                        }
                    }
                    else
                    {
                        Items.Add(data);
                    }
                }
                this.isFavoriteMode = value;

                OnPropertyChanged(() => IsFavoriteMode);
            }
        }

        /// <summary>
        /// 選択アイテム管理プロパティ
        /// </summary>
        public IOLinkIODDItem SelectedItem
        {
            get
            {
                return this.selectedItem;
            }
            set
            {
                this.selectedItem = value;
                OnPropertyChanged(() => SelectedItem);
                // Re-evaluates CanExecuteDecisioneCommand, so the decision button follows whether
                // a row is selected.
                this.DecisioneCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// 決定ボタンコマンド
        /// </summary>
        public DelegateCommand DecisioneCommand { get; private set; }

        /// <summary>
        /// キャンセルボタンコマンド
        /// </summary>
        public DelegateCommand CancelCommand { get; private set; }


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
        /// 選択変更時の処理
        /// </summary>
        public void SelectedDeviceChanged()
        {
        }

        /// <summary>
        /// キャンセルボタン実行可否判定
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteCancelCommand()
        {
            return true;
        }

        /// <summary>
        /// キャンセルボタン実行時の処理
        /// </summary>
        private void ExecuteCancelCommand()
        {
            DialogResult = WF.DialogResult.Cancel;

            // Cancel saves DataItems, so every row keeps its saved date and flag in any mode.
            if (FileHelper.Serialize(DataItems, AppPath.Instance.IODDDeviceSelectItemsFilePath) == false)
            {
                ConetLog.Assert(false, LogTypes.METHODIN, "シリアライズに失敗しました。");
            }

            CloseDialogWindow.Invoke();
        }

        /// <summary>
        /// 決定ボタン実行可否判定
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteDecisioneCommand()
        {
            bool canexe = true;
            // Besides enabling the button, this keeps ExecuteDecisioneCommand from running with a
            // null SelectedItem, which it dereferences.
            if (SelectedItem == null)
            {
                canexe = false;
            }

            return canexe;
        }

        /// <summary>
        /// 決定ボタン実行時の処理
        /// </summary>
        private void ExecuteDecisioneCommand()
        {
            // SelectedItem is one of the DataItems objects, so this stamp is serialized and moves
            // the row to the top the next time the constructor sorts.
            SelectedItem.LastUseDateTime = DateTime.Now;

            // A failed save only asserts; the selection is still returned as OK.
            if (FileHelper.Serialize(DataItems, AppPath.Instance.IODDDeviceSelectItemsFilePath) == false)
            {
                ConetLog.Assert(false, LogTypes.METHODIN, "シリアライズに失敗しました。");
            }

            DialogResult = WF.DialogResult.OK;
            CloseDialogWindow.Invoke();
        }
    }
}
