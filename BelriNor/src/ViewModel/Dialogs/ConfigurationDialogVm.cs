/*
 * Edits the list of controllers connected in one HG unit. Products from a catalog are dropped or
 * double-clicked into Configurations, and the user can delete entries from that list. The
 * constructor builds the catalog from those keys of HGController.ControllerTypeMapping that have
 * product info, then copies the unit's existing children into Configurations. Configurations keeps
 * the newest item at index 0, so its last item is the parent, and JudgeDropItem and
 * UpdateIsEnabledCatalogItem both depend on this order. Adds are refused for a second parent, a
 * child before any parent, a sixteenth item, or a child whose output type differs from the
 * parent's unless it is Unknown. The catalog's IsEnabled flags are updated when a parent is added
 * or removed. Result tells the caller whether OK or Cancel closed the window.
 */
namespace BelriNor.ViewModel.Dialogs
{
    using AldaTia.Logs;
    using SolveRex;
    using static SolveRex.MessageDialog;
    using SolveRex.ViewModel;
    using BelriNor.Model;
    using BelriNor.Properties;
    using BelriNor.ViewModel.Items;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using Solriro.Models;
    using Solriro.Models.Managers;

    public class ConfigurationDialogVm : SolveRex.ViewModel.ViewModelBase, IDialogVm
    {
        /// <summary>
        /// Gets カタログ一覧
        /// </summary>
        public List<HGControllerProductItem> HgControllerCatalogs { get; } = new List<HGControllerProductItem>();

        public ObservableCollection<HGControllerProductItem> Configurations { get; } = new ObservableCollection<HGControllerProductItem>();

        /// <summary>
        /// JudgeDropItem refuses a drop once the count equals this value, so drops can never take
        /// Configurations past 15 items.
        /// </summary>
        private const int MaxConnectCount = 15;

        public ConfigurationDialogVm(HGUnit offlineUnit)
        {
            this.DropItemCommand = new SolveRex.ViewModel.DelegateCommand(this.ExecuteDropItemCommand);
            this.DeleteItemCommand = new SolveRex.ViewModel.DelegateCommand(this.ExecuteDeleteItemCommand);
            this.DoubleClickItemCommand = new SolveRex.ViewModel.DelegateCommand(this.ExecuteDoubleClickItemCommand);
            this.OkCommand = new SolveRex.ViewModel.DelegateCommand(this.ExecuteOkCommand, this.CanExecuteOkCommand);
            this.CancelCommand = new SolveRex.ViewModel.DelegateCommand(this.ExecuteCancelCommand);

            this.HgUnit = offlineUnit;

            // Keys that have no entry in ConetManager's product info are logged and left out of
            // the catalog.
            foreach (int key in HGController.ControllerTypeMapping.Keys)
            {
                if (!ConetManager.Instance.ProductInfo.TryGetValue(key, out Product product))
                {
                    ConetLog.Print(LogLevels.Warning, LogTypes.ViewModel, "対応していない機器です。");
                    continue;
                }

                var item = new HGControllerProductItem(product, HGController.ControllerTypeMapping[key]);
                // Item2 of the mapping value sets the starting IsEnabled flag, and
                // UpdateIsEnabledCatalogItem may override it below when a parent already exists.
                var isEnabled = HGController.ControllerTypeMapping[key].Item2;
                if (isEnabled)
                {
                    item.IsEnabled = true;
                }
                else
                {
                    item.IsEnabled = false;
                }

                this.HgControllerCatalogs.Add(item);
            }

            // With no existing children, the catalog keeps the flags from the mapping and no
            // parent-based filtering is applied.
            if (this.HgUnit.Children_.Count == 0)
            {
                return;
            }

            // Each child is inserted at index 0, so Configurations holds Children_ in reverse
            // order: children [P, C1, C2] become [C2, C1, P], which leaves the first child last.
            // Each child's SequenceNo and Id are copied unchanged.
            this.HgUnit.Children_.ForEach((controller) =>
            {
                var item = new HGControllerProductItem(controller.ProductInfo, HGController.ControllerTypeMapping[controller.ProductInfo.Key], controller.Label)
                {
                    SequenceNo = controller.SequenceNo,
                    Id = controller.Id,
                };
                this.Configurations.Insert(0, item);
            });

            // The last item is the unit's first child, and only when it is a parent is the catalog
            // narrowed to that parent's output type.
            var lastItem = this.Configurations.LastOrDefault();
            ConetLog.Assert(lastItem != null, LogTypes.ViewModel, "nullはあり得ない。");
            if (lastItem.IsParent)
            {
                this.UpdateIsEnabledCatalogItem(lastItem);
            }
        }

        public Action CloseDialogWindow { get; set; }

        public Func<string, MessageDialog.MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        public Func<string, MessageDialog.MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }

        public Action<string, Action> ShowSplash { get; set; }

        public Action<IDialogVm> ShowDialogWindow { get; set; }

        public Action CloseSplash { get; set; }

        public Func<Task> WaitSplash { get; set; }

        /// <summary>
        /// Gets ダブルクリックコマンド
        /// </summary>
        public SolveRex.ViewModel.DelegateCommand DoubleClickItemCommand { get; private set; }
        /// <summary>
        /// Gets 追加コマンド
        /// </summary>
        public SolveRex.ViewModel.DelegateCommand DropItemCommand { get; private set; }

        /// <summary>
        /// Gets 削除コマンド
        /// </summary>
        public SolveRex.ViewModel.DelegateCommand DeleteItemCommand { get; private set; }

        /// <summary>
        /// Gets OKコマンド
        /// </summary>
        public SolveRex.ViewModel.DelegateCommand OkCommand { get; private set; }

        /// <summary>
        /// Gets Cancelコマンド
        /// </summary>
        public SolveRex.ViewModel.DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// Gets HG-G2ユニットの参照
        /// </summary>
        public HGUnit HgUnit { get; private set; }

        /// <summary>
        /// Bound to the view's selection, and a double-click adds this item as if it had been
        /// dropped.
        /// </summary>
        public HGControllerProductItem SelectedItem { get; set; }
        /// <summary>
        /// False by default, set to true by OK and back to false by Cancel.
        /// </summary>
        public bool Result { get; private set; }

        public void EnterDialog()
        {
        }

        public void ExitDialog()
        {
        }

        public void SelectedDeviceChanged()
        {
            ConetLog.Print(LogLevels.Warning, LogTypes.ViewModel, "本ダイアログ表示中に選択デバイスは変更されない。");
        }

        private void ExecuteOkCommand()
        {
            this.Result = true;
            this.CloseDialogWindow();
        }

        private bool CanExecuteOkCommand()
        {
            // OK is available only while at least one controller is configured. The drop and
            // delete commands call RaiseCanExecuteChanged so that the view checks this again.
            return this.Configurations.Count > 0;
        }

        private void ExecuteCancelCommand()
        {
            this.Result = false;
            this.CloseDialogWindow();
        }

        private void ExecuteDoubleClickItemCommand()
        {
            this.ExecuteDropItemCommand(this.SelectedItem);
        }

        /// <summary>
        /// Accepts either drag data that carries an HGControllerProductItem or the item itself, and
        /// ignores any other parameter.
        /// </summary>
        private void ExecuteDropItemCommand(object parameter)
        {
            if (!(parameter is DragEventArgs) && !(parameter is HGControllerProductItem))
            {
                return;
            }

            HGControllerProductItem gridItem = null;
            switch (parameter)
            {
                case DragEventArgs e:
                    gridItem = e.Data.GetData(typeof(HGControllerProductItem)) as HGControllerProductItem;
                    break;
                case HGControllerProductItem productItem:
                    gridItem = productItem;
                    break;
            }

            ConetLog.Assert(gridItem != null, LogTypes.ViewModel, "gridItem != null");

            if (!this.JudgeDropItem(gridItem))
            {
                return;
            }

            // A new item is built instead of reusing the catalog entry. SequenceNo is Count + 1
            // before the insert, so with only the parent present (count 1) the first child gets 2.
            var item = new HGControllerProductItem(gridItem.Product, HGController.ControllerTypeMapping[gridItem.Product.Key], gridItem.Label)
            {
                SequenceNo = this.Configurations.Count + 1
            };

            // Inserting at index 0 keeps the parent at the end of the list.
            this.Configurations.Insert(0, item);

            this.OkCommand.RaiseCanExecuteChanged();

            // Receives the catalog item that was dropped: for a child it returns at once, and for
            // a parent it disables all parents and filters the children by the parent's output
            // type.
            this.UpdateIsEnabledCatalogItem(gridItem);
        }

        private bool JudgeDropItem(HGControllerProductItem dropItem)
        {
            // 接続台数が最大値を超えた場合
            if (this.Configurations.Count == MaxConnectCount)
            {
                this.ShowMessageDialog(string.Format(Resources.MsgMaxConnectCount, MaxConnectCount), MessageDialog.MessageTypes.Warning);
                return false;
            }

            // Because new items are inserted at index 0, the last item is the parent, or null when
            // the list is empty.
            var lastItem = this.Configurations.LastOrDefault();

            // 親機をもう一度接続しようとした場合
            if (dropItem.IsParent && lastItem != null)
            {
                // These refusals only go through ConetLog.Assert and show the user no message,
                // unlike the count limit.
                ConetLog.Assert(false, LogTypes.ViewModel, "親機はすでに追加されています。");
                return false;
            }

            // 子機から接続しようとした場合
            if (!dropItem.IsParent && lastItem == null)
            {
                ConetLog.Assert(false, LogTypes.ViewModel, "親機が追加されていません。");
                return false;
            }

            // 出力タイプが一致しない場合
            if (lastItem != null && dropItem.OutputType != lastItem.OutputType && dropItem.OutputType != OutTypes.Unknown)
            {
                ConetLog.Assert(false, LogTypes.ViewModel, "出力タイプが一致しません。");
                return false;
            }

            return true;
        }

        private void ExecuteDeleteItemCommand(object parameter)
        {
            // The first confirmation is shown for any parameter, before its type is checked, and
            // any other parameter leaves the list unchanged.
            if (this.ShowMessageDialog(Resources.MsgControllerDelete, MessageDialog.MessageTypes.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            if (parameter is HGControllerProductItem data)
            {
                if (data.IsParent)
                {
                    // Deleting the parent clears every item, so a second confirmation is asked
                    // only when children would be removed with it.
                    if (this.Configurations.Count >= 2 && this.ShowMessageDialog(Resources.MsgControllerDeleteParent, MessageDialog.MessageTypes.YesNo) != MessageBoxResult.Yes)
                    {
                        return;
                    }

                    this.Configurations.Clear();
                    // With the list empty, only the parent catalog items are enabled, so the next
                    // add has to be a parent.
                    this.HgControllerCatalogs.ForEach((item) =>
                    {
                        if (item.IsParent)
                        {
                            item.IsEnabled = true;
                            return;
                        }

                        item.IsEnabled = false;
                    });
                }
                else
                {
                    this.Configurations.Remove(data);

                    // Renumbers from the bottom, so index i gets Count - i and the parent stays at
                    // 1. For example, [C3, C2, P] minus C2 becomes [C3, P], and C3 is renumbered
                    // to 2.
                    for (var i = 0; i < this.Configurations.Count; i++)
                    {
                        this.Configurations[i].SequenceNo = this.Configurations.Count - i;
                    }
                }
            }

            this.OkCommand.RaiseCanExecuteChanged();
        }

        private void UpdateIsEnabledCatalogItem(HGControllerProductItem productItem)
        {
            if (!productItem.IsParent)
            {
                return;
            }

            // Output types other than NPN and PNP leave every catalog flag unchanged.
            switch (productItem.OutputType)
            {
                case OutTypes.NPN: // NPNタイプ
                    this.HgControllerCatalogs.ForEach((item) =>
                    {
                        if (item.IsParent)
                        {
                            item.IsEnabled = false;
                            return;
                        }

                        if (item.OutputType == OutTypes.NPN || item.OutputType == OutTypes.Unknown)
                        {
                            item.IsEnabled = true;
                            return;
                        }

                        item.IsEnabled = false;
                    });

                    break;
                case OutTypes.PNP: // PNPタイプ
                    this.HgControllerCatalogs.ForEach((item) =>
                    {
                        if (item.IsParent)
                        {
                            item.IsEnabled = false;
                            return;
                        }

                        if (item.OutputType == OutTypes.PNP || item.OutputType == OutTypes.Unknown)
                        {
                            item.IsEnabled = true;
                            return;
                        }

                        item.IsEnabled = false;
                    });

                    break;
            }
        }
    }
}
