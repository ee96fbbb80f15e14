/*
 * Drives a dialog that copies a chosen set of parameters from one source controller to one or more
 * controllers of the same concrete type. The constructor stores the source and the paste target,
 * builds the commands, and then calls SetViewItems. SetViewItems fills the parameter list
 * according to the source's type and builds the target list from the edited devices. The check
 * commands keep the tri-state "all" flags (true, false, null) in step with the individual
 * checkboxes and re-query OkCommand. OK runs SelectPaste on a worker task while the splash waits,
 * records each pasted device, sets PasteDone and closes, so the host must assign the splash and
 * close delegates before either button can run.
 */
using CommonUI;
using CommonUI.UserControls.DeviceTree;
using Solriro.Models;
using AldaTia;
using AldaTia.Logs;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.ViewModel.Items;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// 選択貼り付け画面の[VM]です。
    /// </summary>
    public class SelectAndPasteDialogVm : ViewModelBase, IDialogVm
    {

        /// <summary>
        /// [M]コピー元デバイスの取得
        /// </summary>
        private readonly ConetDevice copyController;

        /// <summary>
        /// コピー項目全チェックの状態を取得・設定します。
        /// </summary>
        private bool? isAllItemChecked = true;

        /// <summary>
        ///貼り付け後デバイスの取得
        /// </summary>
        public List<ConetDevice> PastedDevices { get; private set; } = new List<ConetDevice>();

        /// <summary>
        /// コピーできる項目全チェック時のコマンドを取得します。
        /// </summary>
        public DelegateCommand CopiableAllCheckCommand { get; private set; }

        /// <summary>
        /// コピーできる項目全アンチェック時のコマンドを取得します。
        /// </summary>
        public DelegateCommand CopiableAllUnCheckCommand { get; private set; }

        /// <summary>
        /// コピーできる項目単体チェック時のコマンドを取得します。
        /// </summary>
        public DelegateCommand CopiableItemCheckCommand { get; private set; }

        /// <summary>
        /// コピーできる項目単体アンチェック時のコマンドを取得します。
        /// </summary>
        public DelegateCommand CopiableItemUnCheckCommand { get; private set; }

        /// <summary>
        /// 全デバイス全チェック時のコマンドを取得します。
        /// </summary>
        public DelegateCommand ControllerAllCheckCommand { get; private set; }

        /// <summary>
        /// 全デバイス全アンチェック時のコマンドを取得します。
        /// </summary>
        public DelegateCommand ControllerAllUnCheckCommand { get; private set; }

        /// <summary>
        /// 全デバイス単体チェック時のコマンドを取得します。
        /// </summary>
        public DelegateCommand ControllerItemCheckCommand { get; private set; }

        /// <summary>
        /// 全デバイス単体アンチェック時のコマンドを取得します。
        /// </summary>
        public DelegateCommand ControllerItemUnCheckCommand { get; private set; }

        /// <summary>
        /// OKボタン押下時のコマンドを取得します。
        /// </summary>
        public DelegateCommand OkCommand { get; private set; }

        /// <summary>
        /// キャンセルボタン押下時のコマンドを取得します。
        /// </summary>
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// コピー元デバイスのラベルを取得・設定します。
        /// </summary>
        public string CopySourceLabel => ((IDeviceTreeItem)copyController).Label;

        /// <summary>
        /// 貼り付け時のメッセージを取得・設定します。
        /// </summary>
        public string CopySource
        {
            // Only an HGController source yields text, built from its SequenceNo and the
            // OtherHGPasteTarget format; any other source type gives an empty string.
            get
            {
                switch (copyController)
                {
                    // The pattern match binds the typed controller so the resource format can use
                    // its SequenceNo.
                    case HGController hgController:
                        return string.Format(Properties.Resources.OtherHGPasteTarget, hgController.SequenceNo);

                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// 貼り付け時のメッセージを取得・設定します。
        /// </summary>
        public string PasteTargetItem =>
            PasteTargetLabel == string.Empty ?
            PasteTarget + Properties.Resources.ComUnitLabelDefault 
            :
            PasteTarget + PasteTargetLabel;

        /// <summary>
        /// 貼り付け先デバイスのラベルを取得・設定します。
        /// </summary>
        public string PasteTargetLabel => ((IDeviceTreeItem)Controller).Label;

        /// <summary>
        /// 貼り付け時のメッセージを取得・設定します。
        /// </summary>
        public string PasteTarget
        {
            get
            {
                // Picks the format by the paste target's concrete type: HG uses SequenceNo, while
                // PX and HLG use SerialNo; any other type gives an empty string, and
                // PasteTargetItem then shows only the label or its default.
                switch (Controller)
                {
                    case HGController hgController:
                        return string.Format(Properties.Resources.OtherHGPasteTarget, hgController.SequenceNo);

                    // PXController and HLGController both use SerialNo, but each has its own
                    // resource format string.
                    case PXController pxController:
                        return string.Format(Properties.Resources.OtherPXPasteTarget, pxController.SerialNo);

                    case HLGController hlgController:
                        return string.Format(Properties.Resources.OtherHLGPasteTarget, hlgController.SerialNo);

                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// コピー項目全チェックの状態を取得・設定します。
        /// </summary>
        public bool? IsAllItemChecked
        {
            get
            {
                return isAllItemChecked;
            }
            set
            {
                // Holds null while only some parameters are checked, true when all are, and false
                // when none are; CanExecuteOkCommand reads this value, so it must be updated
                // before OkCommand is re-queried.
                isAllItemChecked = value;
                OnPropertyChanged(() => IsAllItemChecked);
            }
        }

        /// <summary>
        /// コピーできる項目のリストを取得します。
        /// </summary>
        public List<ConetDeviceParameterItem> CopiableItemList { get; private set; }

        /// <summary>
        /// 複数デバイスチェックボックスのチェック状態を取得・設定します。
        /// </summary>
        private bool isMultipleControllerChecked;
        /// <summary>
        /// Switches between pasting to the single Controller and pasting to every checked entry in
        /// TargetControllers; ExecuteOkCommandAsync branches on this value.
        /// </summary>
        public bool IsMultipleControllerChecked
        {
            get
            {
                return isMultipleControllerChecked;
            }
            set
            {
                isMultipleControllerChecked = value;
                OnPropertyChanged(() => IsMultipleControllerChecked);
                // OK availability depends on this flag, because the target-check rule in
                // CanExecuteOkCommand applies only in multiple mode, so the button state is
                // re-queried on every change.
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// 全デバイス全チェック状態を取得・設定します。
        /// </summary>
        private bool? isAllControllerChecked = false;
        /// <summary>
        /// Starts as false and is recomputed by the end of SetViewItems, so the first value the
        /// view sees reflects the initial target checks.
        /// </summary>
        public bool? IsAllControllerChecked
        {
            get
            {
                return isAllControllerChecked;
            }
            set
            {
                isAllControllerChecked = value;
                OnPropertyChanged(() => IsAllControllerChecked);
            }
        }

        /// <summary>
        /// 対象デバイスのリストを取得します。
        /// </summary>
        public List<ConetDeviceItem> TargetControllers { get; private set; }

        /// <summary>
        /// 複数デバイスの操作可否を取得・設定します。
        /// </summary>
        private bool isMultipleControllerEnabled;
        /// <summary>
        /// Set once in SetViewItems from the number of targets found; it is true only when
        /// TargetControllers has more than one entry.
        /// </summary>
        public bool IsMultipleControllerEnabled
        {
            get
            {
                return isMultipleControllerEnabled;
            }
            set
            {
                isMultipleControllerEnabled = value;
                OnPropertyChanged(() => IsMultipleControllerEnabled);
            }

        }

        /// <summary>
        /// 貼り付け先デバイスを取得・設定します。
        /// </summary>
        public ConetDevice Controller { get; protected set; }

        /// <summary>
        /// 貼り付けを実行したかどうかの状態を返します。
        /// </summary>
        public bool PasteDone { get; private set; }

        /// <summary>
        /// ダイアログを閉じる処理を取得・設定します。
        /// </summary>
        public Action CloseDialogWindow { get; set; }

        /// <summary>
        /// メッセージダイアログ表示処理を取得・設定します。
        /// </summary>
        public Func<string, SolveRex.MessageDialog.MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        /// <summary>
        /// 警告ダイアログ表示処理を取得・設定します。
        /// </summary>
        public Func<string, SolveRex.MessageDialog.MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }

        /// <summary>
        /// スプラッシュ表示処理を取得・設定します。
        /// </summary>
        public Action<string, Action> ShowSplash { get; set; }

        /// <summary>
        /// ダイアログ表示処理を取得・設定します。
        /// </summary>
        public Action<IDialogVm> ShowDialogWindow { get; set; }

        /// <summary>
        /// スプラッシュを閉じる処理を取得・設定します。
        /// </summary>
        public Action CloseSplash { get; set; }

        /// <summary>
        /// スプラッシュ待機処理を取得・設定します。
        /// </summary>
        public Func<Task> WaitSplash { get; set; }


        /// <summary>
        /// <see cref="SelectAndPasteDialogVm"/> class の新しいインスタンスを作成します。
        /// </summary>
        /// <param name="copyController"></param>
        /// <param name="pasteController"></param>
        public SelectAndPasteDialogVm(ConetDevice copyController, ConetDevice pasteController)
        {
            // The source is kept private and is used both to choose the parameter list and as the
            // object whose SelectPaste performs the copy.
            this.copyController = copyController;
            Controller = pasteController;

            // OkCommand is the only command created with a CanExecute predicate, and every check
            // handler calls RaiseCanExecuteChanged on it.
            OkCommand = new DelegateCommand(ExecuteOkCommandAsync, CanExecuteOkCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
            CopiableAllCheckCommand = new DelegateCommand(ExecuteCopiableAllCheckCommand);
            CopiableAllUnCheckCommand = new DelegateCommand(ExecuteCopiableAllUnCheckCommand);
            // The four per-item commands are built with an extra false argument, unlike the "all"
            // commands.
            CopiableItemCheckCommand = new DelegateCommand(ExecuteCopiableItemCheckCommand, false);
            CopiableItemUnCheckCommand = new DelegateCommand(ExecuteCopiableItemUnCheckCommand, false);
            ControllerAllCheckCommand = new DelegateCommand(ExecuteControllerAllCheckCommand);
            ControllerAllUnCheckCommand = new DelegateCommand(ExecuteControllerAllUnCheckCommand);
            ControllerItemCheckCommand = new DelegateCommand(ExecuteControllerItemCheckCommand, false);
            ControllerItemUnCheckCommand = new DelegateCommand(ExecuteControllerItemUnCheckCommand, false);

            // Must run last: SetViewItems ends by executing ControllerItemCheckCommand, whose
            // handler calls OkCommand.RaiseCanExecuteChanged, so both commands must already be
            // assigned.
            SetViewItems();
        }

        /// <summary>
        /// ダイアログ表示時の処理。
        /// </summary>
        public void EnterDialog()
        {
        }

        /// <summary>
        /// ダイアログ終了時の処理。
        /// </summary>
        public void ExitDialog()
        {
        }

        /// <summary>
        /// 選択デバイス変更時の処理。
        /// </summary>
        public void SelectedDeviceChanged()
        {
            // Only logs, because the device selection is not expected to change while this dialog
            // is open; nothing is rebuilt here.
            ConetLog.Print(LogLevels.Info, LogTypes.Others, "本ダイアログ表示中に選択デバイスは変更されない。", 2);
        }

        /// <summary>
        /// コンフィグ貼り付けを実行します。
        /// </summary>
        private async void ExecuteOkCommandAsync()
        {
            // The splash is shown with no callback; it stays up until CloseSplash is called after
            // both awaited tasks finish.
            ShowSplash(Properties.Resources.MsgPasting, null);

            // The paste work runs on the thread pool, and WaitSplash runs beside it; WhenAll waits
            // for both, so the splash stays visible for at least as long as WaitSplash takes, even
            // after a fast paste.
            await Task.WhenAll(
                Task.Run(() =>
            {

                // Parameter types are taken in CopiableItemList order and only from checked rows;
                // with nothing checked the list is empty, which CanExecuteOkCommand normally
                // blocks through IsAllItemChecked being false.
                List<ParameterTypes> pasteItems = CopiableItemList.Where(item => item.IsChecked).Select(item => item.ControllerParameterType).ToList();

                // In multiple mode the Controller property is not used directly; it is pasted only
                // if its entry in TargetControllers is checked. In single mode the target
                // checkboxes are ignored.
                if (IsMultipleControllerChecked)
                {
                    foreach (ConetDeviceItem targetController in TargetControllers)
                    {
                        // Disabled entries, such as the source itself, are unchecked by
                        // SetViewItems and skipped by the "check all" command, so this test
                        // normally leaves them out.
                        if (targetController.IsChecked)
                        {
                            // A fresh List<Enum> is built for each target, boxing each
                            // ParameterTypes value, because SelectPaste takes List<Enum> rather
                            // than the typed list.
                            List<Enum> pasteItemEnumList = new List<Enum>();
                            foreach (var item in pasteItems)
                            {
                                pasteItemEnumList.Add(item);
                            }
                            ((ISetting)this.copyController).SelectPaste(targetController.Controller, pasteItemEnumList);

                            // 貼り付けしたデバイスのリストに追加する。
                            PastedDevices.Add(targetController.Controller);
                        }
                    }
                }
                else
                {
                    // Single-target path: the same List<Enum> conversion, with the dialog's
                    // Controller as the only destination.
                    List<Enum> pasteItemEnumList = new List<Enum>();
                    foreach (var item in pasteItems)
                    {
                        pasteItemEnumList.Add(item);
                    }
                    ((ISetting)this.copyController).SelectPaste(Controller, pasteItemEnumList);

                    // 貼り付けしたデバイスのリストに追加する。
                    PastedDevices.Add(Controller);
                }

            }), WaitSplash());

            // Reached only after both the paste and the splash wait have completed.
            CloseSplash();

            // 貼り付けを実行したことをセットする
            PasteDone = true;

            // dialogを閉じる
            CloseDialogWindow();
        }

        /// <summary>
        /// 貼り付けOKボタンの状態を取得・設定します。
        /// 何か1つでもチェックがあった場合だけOKボタンを押下可能にする。
        /// </summary>
        private bool CanExecuteOkCommand()
        {
            // False means no parameter is checked; null (some checked) and true both pass.
            // Example: 2 of 37 HG items checked gives null, so this test passes.
            if (IsAllItemChecked == false)
            {
                return false;
            }
            // The target test applies only in multiple mode; in single mode the target checkboxes
            // cannot disable OK.
            if(IsMultipleControllerChecked)
            {
                // False here means no enabled target is checked, as computed by
                // ExecuteControllerItemCheckCommand, or that no target is checked at all, as
                // computed by the uncheck handler.
                if(IsAllControllerChecked == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// ダイアログの「キャンセル」ボタン押下時。
        /// </summary>
        private void ExecuteCancelCommand() => CloseDialogWindow();


        /// <summary>
        /// コピーできる項目全チェック時の処理。
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteCopiableAllCheckCommand(object parameter)
        {
            // Sets every row, then re-queries OK. The header flag is not written here; the view
            // binds it.
            CopiableItemList.ForEach(item => item.IsChecked = true);
            OkCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// コピーできる項目全アンチェック時の処理。
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteCopiableAllUnCheckCommand(object parameter)
        {
            // Clears every row, so pasteItems would be empty; the re-query lets
            // CanExecuteOkCommand disable OK once IsAllItemChecked reads false.
            CopiableItemList.ForEach(item => item.IsChecked = false);
            OkCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// コピーできる項目チェック時の処理。
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteCopiableItemCheckCommand(object parameter)
        {
            // 全項目処理
            if (CopiableItemList.FirstOrDefault(item => item.IsChecked == false) == null)
            {
                // Reached when no row is still unchecked. Example: with 6 PX rows, checking the
                // sixth gives true; with only 5 of them checked the else branch gives null.
                IsAllItemChecked = true;                
            }
            else
            {
                // A check can never make the set empty, so this handler chooses only between true
                // and null and never sets false.
                IsAllItemChecked = null;
            }
            OkCommand.RaiseCanExecuteChanged();

        }

        /// <summary>
        /// コピーできる項目アンチェック時の処理。
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteCopiableItemUnCheckCommand(object parameter)
        {
            // Mirror of the check handler: if no row is still checked the header becomes false,
            // otherwise null. It never sets true, because an uncheck always leaves at least one
            // row unchecked.
            if (CopiableItemList.FirstOrDefault(item => item.IsChecked) == null)
            {
                IsAllItemChecked = false;                
            }
            else
            {
                IsAllItemChecked = null;
            }
            OkCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// [対象デバイス]デバイス全チェック時の処理。
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteControllerAllCheckCommand(object parameter)
        {
            //チェック可能なチェックだけチェックする
            TargetControllers.ForEach(item =>
            {
                // Only enabled entries are checked, so the source device and HG controllers with
                // no ProductInfo stay unchecked.
                if (item.IsEnabled)
                {
                    item.IsChecked = true;
                }
            });
            OkCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// [対象デバイス]デバイス全アンチェック時の処理。
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteControllerAllUnCheckCommand(object parameter)
        {
            // Unlike the check-all command, this clears every entry, including disabled ones.
            TargetControllers.ForEach(item => item.IsChecked = false);
            OkCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// [対象デバイス]デバイス単体チェック時の処理。
        /// </summary>
        private void ExecuteControllerItemCheckCommand(object parameter)
        {
            // Starts assuming both "all unchecked" and "all checked"; each enabled entry can clear
            // one of the two flags. Disabled entries are ignored by both.
            bool isAllOuncheck = true;
            bool isAllCheck = true;

            foreach (var item in TargetControllers)
            {
                if (item.IsEnabled)
                {
                    if (item.IsChecked)
                    {
                        isAllOuncheck = false;
                    }
                    else
                    {
                        isAllCheck = false;
                    }
                }
            }


            // "All unchecked" is tested first, so with no enabled entries, where both flags stay
            // true, the result is false. Example: 3 enabled with 1 checked gives null; 0 checked
            // gives false; 3 checked gives true.
            if (isAllOuncheck)
            {
                IsAllControllerChecked = false;
            }
            else if (isAllCheck)
            {
                IsAllControllerChecked = true;
            }
            else
            {
                IsAllControllerChecked = null;
            }
            OkCommand.RaiseCanExecuteChanged();

        }

        /// <summary>
        /// [対象デバイス]デバイス単体アンチェック時の処理。
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteControllerItemUnCheckCommand(object parameter)
        {
            // Looks at every entry, enabled or not, and never yields true. After an uncheck at
            // least one enabled entry is unchecked, so the state is false or null.
            if (TargetControllers.FirstOrDefault(item => item.IsChecked) == null)
            {
                IsAllControllerChecked = false;
            }
            else
            {
                IsAllControllerChecked = null;
            }
            OkCommand.RaiseCanExecuteChanged();
        }


        /// <summary>
        /// 変数をセットする。
        /// </summary>
        private void SetViewItems()
        {
            // コピー対象項目一覧
            CopiableItemList = new List<ConetDeviceParameterItem>();

            // The copiable list depends on the source's concrete type: 37 entries for HG, 6 for PX
            // and 20 for HLG. The order here is both the display order and the order passed to
            // SelectPaste.
            if (copyController is HGController)
            {
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.SenseAdjustment));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.OpMode));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.Direct));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.MeasuredValueReverse));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.UserEdge));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.MeasureCycle));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.Speed));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.PrVal));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.PrObj));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.OperationalMethod));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.TabCancel));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.Hold));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.WorkInsertDirection));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.HiSet));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.LoSet));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.Teach));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.Tol));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.Hyster));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.ExtIn));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.BatchInput));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.ExtOut));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.Output));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.OutDly));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.AoSel));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.AoScale));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.AlarmDeferredTimes));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.Alarm));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.DirtCheck));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.ConnectionCountCheck));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.ReverseInsertionCheck));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.BankSetting));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.PrSave));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.BwSave));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.InterferenceProtect));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.Digit));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.Eco));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.AutoKeyLock));
            }

            // The type tests are separate ifs rather than else-ifs; a source matching none of them
            // leaves the list empty.
            if (copyController is PXController)
            {
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.MotorCycle));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.Hyster));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.DOType));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.DEOType));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.Zone));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.AGV));
            }

            if (copyController is HLGController)
            {
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.MeasuredValueReverse));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.G2MeasureCycle));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.G2Speed));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.Span));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.RevisionValue));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.HoldMode));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.G2HiSet));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.G2LoSet));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.Teach));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.Tol));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.G2Hyster));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.OutJudge));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.AlarmDeferredTimes));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.AlarmDigitalOutputType));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.BankSetting));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.G2Digit));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.G2Eco));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.DisplayReverse));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.KeyLock));
                CopiableItemList.Add(new ConetDeviceParameterItem(ParameterTypes.LanguageSetting));
            }

            // 対象デバイスチェック項目一覧
            TargetControllers = new List<ConetDeviceItem>();
            // Targets come from the edited-device set: HG controllers are reached only through
            // their HGUnit, while PX and HLG controllers are top-level entries.
            foreach (ConetDevice device in AppManager.Instance.EditDevices)
            {
                switch (device)
                {
                    case HGUnit hguController:
                        // The foreach casts each child of the unit to HGController as it iterates.
                        foreach (HGController device2 in hguController.Children)
                        {

                            // Only children with exactly the same runtime type as the source are
                            // listed, so an HG child is added only when the source is an HG
                            // controller.
                            if (copyController.GetType() == device2.GetType())
                            {
                                ConetDeviceItem conetDeviceItem = new ConetDeviceItem(device2);
                                // A controller without ProductInfo is shown disabled and
                                // unchecked; only this HG branch applies the rule, PX and HLG
                                // entries are not tested for it.
                                if (device2.ProductInfo == null)
                                {
                                    conetDeviceItem.IsEnabled = false;
                                    conetDeviceItem.IsChecked = false;
                                }

                                // The paste target starts checked. The source test follows, so if
                                // the target and the source are the same device the entry ends
                                // disabled and unchecked.
                                if (device2 == Controller)
                                {
                                    conetDeviceItem.IsChecked = true;
                                }
                                // The source can never receive its own settings: its entry is
                                // disabled and unchecked after all earlier assignments.
                                if (device2 == copyController)
                                {
                                    conetDeviceItem.IsEnabled = false;
                                    conetDeviceItem.IsChecked = false;
                                }

                                TargetControllers.Add(conetDeviceItem);
                            }
                        }
                        break;

                    case PXController pxController:
                        {
                            // The item is built and its checks set before the type test; it is
                            // added to the list only when the PX controller's type equals the
                            // source's.
                            ConetDeviceItem conetDeviceItem = new ConetDeviceItem(pxController);

                            if (pxController == Controller)
                            {
                                conetDeviceItem.IsChecked = true;
                            }
                            if (pxController == copyController)
                            {
                                conetDeviceItem.IsEnabled = false;
                                conetDeviceItem.IsChecked = false;
                            }

                            if (copyController.GetType() == pxController.GetType())
                            {
                                TargetControllers.Add(conetDeviceItem);
                            }
                            break;
                        }
                    // A bare top-level HGController is skipped on purpose, since HG controllers
                    // are listed through their HGUnit above; this case also keeps them out of the
                    // default assert.
                    case HGController _:
                        break;
                    // Same pattern as PX: mark the target as checked and the source as disabled,
                    // then add the entry only on an exact type match.
                    case HLGController hlgController:
                        {
                            ConetDeviceItem conetDeviceItem = new ConetDeviceItem(hlgController);

                            if (hlgController == Controller)
                            {
                                conetDeviceItem.IsChecked = true;
                            }
                            if (hlgController == copyController)
                            {
                                conetDeviceItem.IsEnabled = false;
                                conetDeviceItem.IsChecked = false;
                            }

                            if (copyController.GetType() == hlgController.GetType())
                            {
                                TargetControllers.Add(conetDeviceItem);
                            }
                            break;
                        }
                    default:
                        // An unknown device type is reported through the assert, and the loop then
                        // moves on to the next device without listing it.
                        ConetLog.Assert(false, LogTypes.Others, "選択肢して貼り付けの時に、未対応のデバイスを検出しました");
                        break;
                }
            }

            //複数デバイスが存在するかどうか。一台のときだけ無効にする。
            if (TargetControllers.Count > 1)
            {
                // The source's own disabled entry counts here. Example: source plus one other HG
                // controller gives 2, so multiple mode is enabled; the source alone gives 1, so it
                // stays disabled.
                IsMultipleControllerEnabled = true;
            }
            else
            {
                IsMultipleControllerEnabled = false;
            }

            //初期チェック状態から全デバイスチェック状態を更新する
            ControllerItemCheckCommand.Execute(null);
        }
    }
}
