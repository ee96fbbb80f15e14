/*
 * Edits a PX controller's DisplaySettings through bound properties, keeps undo and redo as
 * deep-copied snapshots, and writes settings to or reads them from the device. Each editing setter
 * calls SaveUndo before changing DisplaySettings, then raises IsModified, whose getter compares
 * with the device and may auto-send, toggle the send popup or mark the sequence unsaved. Undo and
 * redo swap whole DisplaySettings objects, and RefreshSettings re-raises every binding. The zone
 * set index and zone type pick the area shown in the table and graph. EnterPage clears the
 * history, and both entry and exit may ask to send changes.
 */
using static Solriro.Types.ConetEnums;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Drivers.PX.Commnad;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.ViewModel.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelriNor.ViewModel.Pages
{
    /// <summary>
    /// PX設定画面タブの機能を持つクラス。
    /// </summary>
    public class PXControllerSettingTabPageVm : ViewModelBase, IPageVm
    {
        #region フィールド
        bool isOpenPopup;
        /// <summary>
        /// The modified state last pushed to IsOpenPopup; the popup is set only when that state
        /// flips, so a popup the user closed stays closed until it does.
        /// </summary>
        bool isOpenPopupLastState;
        /// <summary>
        /// True between DragEnter and DragLeave; while set, MountAngle saves no undo step and does
        /// not raise IsModified on each move.
        /// </summary>
        bool isDragging;
        /// <summary>
        /// Kept within 0 to ZoneSetNum - 1 by the SelectedZoneSetIndex setter.
        /// </summary>
        int selectedZoneSetIndex;
        ZoneTypes selectedZoneType = ZoneTypes.Zone1;
        PXPoint selectedPointItem;
        GridLength gridColWidthLeft;

        /// <summary>
        /// 元に戻す・やり直す用の表示設定の履歴
        /// </summary>
        readonly Stack<PXControllerSetting> undoSettings = new Stack<PXControllerSetting>();
        /// <summary>
        /// The top of each stack is the most recent snapshot; SaveUndo empties this one, so any new
        /// edit after an undo drops the redo history.
        /// </summary>
        readonly Stack<PXControllerSetting> redoSettings = new Stack<PXControllerSetting>();
        #endregion

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public PXControllerSettingTabPageVm()
        {
            this.SendDeviceCommand = new DelegateCommand(ExecuteSendDeviceCommand, false);
            this.ReceiveDeviceCommand = new DelegateCommand(ExecuteReceiveDeviceCommandAsync);
            // These predicates are only re-read on RaiseCanExecuteChanged, which is why SaveUndo,
            // RefreshSettings and a cancelled teaching raise it.
            this.UndoCommand = new DelegateCommand(ExecuteUndoCommand, () => undoSettings.Count > 0);
            this.RedoCommand = new DelegateCommand(ExecuteRedoCommand, () => redoSettings.Count > 0);
            // Online state is re-checked on each EnterPage through RaiseCanExecuteChanged.
            this.TeachingCommand = new DelegateCommand(ExecuteTeachingCommand, () => ConetDevice?.IsOnline == true);
            this.UserZoneDataCommand = new DelegateCommand(ExecuteUserZoneDataCommand);
        }

        #region イベント
        /// <summary>
        /// 選択中のポイントを画面側で選択し直す要求
        /// </summary>
        public event EventHandler SelectedPointUpdated;

        /// <summary>
        /// 元に戻すボタンへのフォーカス要求（編集中のセルを確定させる）
        /// </summary>
        public event EventHandler UndoButtonFocusSetted;

        /// <summary>
        /// やり直すボタンへのフォーカス要求（編集中のセルを確定させる）
        /// </summary>
        public event EventHandler RedoButtonFocusSetted;

        /// <summary>
        /// ゾーンセット選択の選択中アイテムを表示させる要求
        /// </summary>
        public event EventHandler ZoneSetSelectorSelectedItemViewScrolled;
        #endregion

        #region コマンド
        /// <summary>
        /// 設定フィールドの送信ボタンのコマンド。
        /// </summary>
        public DelegateCommand SendDeviceCommand { get; private set; }

        /// <summary>
        /// 設定フィールドの受信ボタンのコマンド。
        /// </summary>
        public DelegateCommand ReceiveDeviceCommand { get; private set; }

        /// <summary>
        /// 元に戻すボタンのコマンド。
        /// </summary>
        public DelegateCommand UndoCommand { get; private set; }

        /// <summary>
        /// やり直すボタンのコマンド。
        /// </summary>
        public DelegateCommand RedoCommand { get; private set; }

        /// <summary>
        /// ティーチングボタンのコマンド。
        /// </summary>
        public DelegateCommand TeachingCommand { get; private set; }

        /// <summary>
        /// ユーザゾーンデータボタンのコマンド。
        /// </summary>
        public DelegateCommand UserZoneDataCommand { get; private set; }
        #endregion

        #region プロパティ
        /// <summary>
        /// 接続確認用ConetDevice用のプロパティ。
        /// </summary>
        public ConetDevice ConetDevice { get; private set; }

        /// <summary>
        /// セレクト処理でここにキャストして保持するショートハンドプロパティ。
        /// </summary>
        public PXController PXController => ConetDevice as PXController;

        /// <summary>
        /// オンライン状態か。
        /// </summary>
        public bool IsOnline => ConetDevice.IsOnline;

        /// <summary>
        /// 設定が変更されているか。
        /// </summary>
        public bool IsModified
        {
            get
            {
                // As on the HL-G2 settings page, reading this may auto-send, toggle the popup and
                // mark the sequence unsaved.
                var isChanged = PXController.IsModified();

                // 非接続状態なら自動送信は無視、書込確認が必要なら送らない
                if (IsAutoCheck && PXController.IsOnline && isChanged && !PXController.IsWriteConfirmation)
                {
                    // Bindings read this getter after each OnPropertyChanged(IsModified), so with
                    // auto-send on every edit is written right away, without the confirmation
                    // dialog.
                    SendDeviceCommand.Execute(null);
                }
                // Transition only: if the last state was false and it is now true, the popup
                // opens; reading it again while still true leaves the popup alone.
                if (!IsAutoCheck
                    && PXController.IsOnline
                    && isOpenPopupLastState != isChanged)
                {
                    IsOpenPopup = isChanged;
                    isOpenPopupLastState = isChanged;
                }

                // 変更されていたら == シーケンスが保存されていない
                if (isChanged)
                {
                    // Only ever sets the sequence to unsaved here; nothing in this getter marks it
                    // saved.
                    AppManager.Instance.IsSaved = false;
                }
                return isChanged;
            }
        }

        /// <summary>
        /// 自動送信が有効か。
        /// </summary>
        public bool IsAutoCheck
        {
            get => AppManager.Instance.IsAutoCheck;
            set
            {
                // Stored in AppManager, so the flag is shared beyond this page.
                AppManager.Instance.IsAutoCheck = value;
                OnPropertyChanged(() => IsAutoCheck);
                if (value)
                {
                    // シーケンスの書き込み制御
                    if (AppSettings.Instance.IsWriteLock)
                    {
                        ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgWriteLock, MessageTypes.Error);
                        // Re-entering the setter with false stores false and raises the change, so
                        // the checkbox unchecks itself.
                        IsAutoCheck = false;
                    }
                    else
                    {
                        // 現在の設定へ変更
                        var _ = IsModified;
                    }
                }
            }
        }

        /// <summary>
        /// 送信ボタンのポップアップを開くか。
        /// </summary>
        public bool IsOpenPopup
        {
            get => isOpenPopup;
            set
            {
                isOpenPopup = value;
                OnPropertyChanged(() => IsOpenPopup);
            }
        }

        /// <summary>
        /// 設定項目の左の列の幅。
        /// </summary>
        public GridLength GridColWidthLeft
        {
            get => gridColWidthLeft;
            set
            {
                gridColWidthLeft = value;
                OnPropertyChanged(() => GridColWidthLeft);
            }
        }

        /// <summary>
        /// 回転周期の配列
        /// </summary>
        public List<MotorCyclesTypes> MotorCyclesItems =>
            Enum.GetValues(typeof(MotorCyclesTypes)).Cast<MotorCyclesTypes>().ToList();

        /// <summary>
        /// 回転周期
        /// </summary>
        public MotorCyclesTypes MotorCyclesType
        {
            // Reads and writes DisplaySettings, the copy being edited; PXController.IsModified
            // does the comparison with the device.
            get => PXController.DisplaySettings.MotorCyclesType;
            set
            {
                // An equal value returns early, so setting the same value adds no undo step.
                if (value != MotorCyclesType)
                {
                    // The snapshot is taken before the change, so it holds the old value.
                    SaveUndo();
                    PXController.DisplaySettings.MotorCyclesType = value;
                    OnPropertyChanged(() => MotorCyclesType);
                    OnPropertyChanged(() => IsModified);
                }
            }
        }

        /// <summary>
        /// ヒステリシスの配列
        /// </summary>
        public List<HysteresisTypes> HysteresisItems =>
            Enum.GetValues(typeof(HysteresisTypes)).Cast<HysteresisTypes>().ToList();

        /// <summary>
        /// ヒステリシス
        /// </summary>
        public HysteresisTypes HysteresisType
        {
            get => PXController.DisplaySettings.HysteresisType;
            set
            {
                if (value != HysteresisType)
                {
                    SaveUndo();
                    PXController.DisplaySettings.HysteresisType = value;
                    OnPropertyChanged(() => HysteresisType);
                    OnPropertyChanged(() => IsModified);
                }
            }
        }

        /// <summary>
        /// ゾーンセット一覧
        /// </summary>
        public PXZoneSetSetting[] ZoneSettings => PXController.DisplaySettings.ZoneSetting;

        /// <summary>
        /// 選択中のゾーンセットのインデックス
        /// </summary>
        public int SelectedZoneSetIndex
        {
            get => selectedZoneSetIndex;
            set
            {
                // Out-of-range values are ignored, such as -1, which a selector reports with no
                // selection, or ZoneSetNum; a change only selects and is not put in the undo
                // history.
                if (value != selectedZoneSetIndex && 0 <= value && value < PXControllerSetting.ZoneSetNum)
                {
                    selectedZoneSetIndex = value;
                    // RefreshArea also raises SelectedZoneSetIndex and redraws the new zone set.
                    RefreshArea();
                    ZoneSetSelectorSelectedItemViewScrolled?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 選択中のゾーンセット
        /// </summary>
        public PXZoneSetSetting SelectedZoneSet => ZoneSettings[selectedZoneSetIndex];

        /// <summary>
        /// 警告区域の配列
        /// </summary>
        public List<ZoneTypes> ZoneTypeItems =>
            Enum.GetValues(typeof(ZoneTypes)).Cast<ZoneTypes>().ToList();

        /// <summary>
        /// 選択中の警告区域
        /// </summary>
        public ZoneTypes SelectedZoneType
        {
            get => selectedZoneType;
            set
            {
                if (value != selectedZoneType)
                {
                    // SelectedArea casts this value to int to index AreaSettings, so the ZoneTypes
                    // values match area positions.
                    selectedZoneType = value;
                    RefreshArea();
                }
            }
        }

        /// <summary>
        /// 選択中の警告区域の設定
        /// </summary>
        public PXAreaSetting SelectedArea => SelectedZoneSet.AreaSettings[(int)selectedZoneType];

        /// <summary>
        /// 選択中の警告区域を使うか
        /// </summary>
        public bool IsAreaEnabled
        {
            get => SelectedArea.IsEnable;
            set
            {
                if (value != IsAreaEnabled)
                {
                    SaveUndo();
                    SelectedArea.IsEnable = value;
                    OnPropertyChanged(() => IsAreaEnabled);
                    OnPropertyChanged(() => IsModified);
                    // Redrawing drops a disabled area from GraphAreas, which returns null for it.
                    UpdateGraph();
                }
            }
        }

        /// <summary>
        /// 多角形で設定するか
        /// </summary>
        public bool IsPolygonMode
        {
            get => SelectedArea.AreaSettingMode == AreaSettingModes.Polygon;
            set
            {
                // Only the checked radio button acts; the one being unchecked reports false.
                if (value)
                {
                    // SetAreaSettingMode ignores a mode that is already set, so no undo step is
                    // added then.
                    SetAreaSettingMode(AreaSettingModes.Polygon);
                }
            }
        }

        /// <summary>
        /// 円弧で設定するか
        /// </summary>
        public bool IsArcMode
        {
            get => SelectedArea.AreaSettingMode == AreaSettingModes.Arc;
            set
            {
                if (value)
                {
                    SetAreaSettingMode(AreaSettingModes.Arc);
                }
            }
        }

        /// <summary>
        /// 表に出す選択中の警告区域のポイント（多角形は頂点、円弧は両端）
        /// </summary>
        public ObservableCollection<PXPoint> SelectedAreaPoints => IsArcMode ? SelectedArea.ArcPoints : SelectedArea.DataPoints;

        /// <summary>
        /// 表で選択中のポイント
        /// </summary>
        public PXPoint SelectedPointItem
        {
            get => selectedPointItem;
            set
            {
                // No equality check; RefreshSettings also sets this to reselect a point after the
                // settings are swapped.
                selectedPointItem = value;
                OnPropertyChanged(() => SelectedPointItem);
            }
        }

        /// <summary>
        /// グラフに描く選択中のゾーンセットの警告区域（使わない区域は描かない）
        /// </summary>
        public ObservableCollection<PXPoint>[] GraphAreas =>
            SelectedZoneSet.AreaSettings.Select(area => area.IsEnable ? area.GraphDataPoints : null).ToArray();

        /// <summary>
        /// AGV寸法を使うか
        /// </summary>
        public bool IsAgvSizeEnabled
        {
            get => PXController.DisplaySettings.IsAgvSizeEnabled;
            set
            {
                if (value != IsAgvSizeEnabled)
                {
                    SaveUndo();
                    PXController.DisplaySettings.IsAgvSizeEnabled = value;
                    OnPropertyChanged(() => IsAgvSizeEnabled);
                    OnPropertyChanged(() => IsModified);
                }
            }
        }

        /// <summary>
        /// 本体取り付け角度
        /// </summary>
        public double MountAngle
        {
            get => PXController.DisplaySettings.MountAngle;
            set
            {
                // ValueEquals is used for the double comparison, so a re-set of the same angle
                // adds no undo step.
                if (!EqualsHelper.ValueEquals(MountAngle, value))
                {
                    // A slider drag saves one undo step when it starts, not one per move.
                    if (!isDragging)
                    {
                        SaveUndo();
                    }
                    PXController.DisplaySettings.MountAngle = value;
                    // Every point is turned with the sensor, so the zones keep their place on it.
                    foreach (var area in ZoneSettings.SelectMany(zoneSet => zoneSet.AreaSettings))
                    {
                        // Covers polygon vertices and arc ends of every area in every zone set,
                        // not just the selected one.
                        foreach (var point in area.DataPoints.Concat(area.ArcPoints))
                        {
                            point.Th0 = value;
                        }
                    }
                    OnPropertyChanged(() => MountAngle);
                    // Only the selected zone set is redrawn here; others are redrawn when chosen
                    // through RefreshArea.
                    UpdateGraph();
                    // During a drag the change is checked once, when the drag ends.
                    if (!isDragging)
                    {
                        OnPropertyChanged(() => IsModified);
                    }
                }
            }
        }

        /// <summary>
        /// 天地逆に取り付けたか
        /// </summary>
        public bool IsUpsideDown
        {
            get => PXController.DisplaySettings.IsUpsideDown;
            set
            {
                if (value != IsUpsideDown)
                {
                    SaveUndo();
                    PXController.DisplaySettings.IsUpsideDown = value;
                    OnPropertyChanged(() => IsUpsideDown);
                    // Start and end swap when the sensor is upside down, so both are re-raised.
                    OnPropertyChanged(() => StartPosition);
                    OnPropertyChanged(() => EndPosition);
                    OnPropertyChanged(() => IsModified);
                }
            }
        }

        /// <summary>
        /// Upright: Start 0 and End 1; upside down: Start 1 and End 0.
        /// </summary>
        public int StartPosition => IsUpsideDown ? 1 : 0;
        public int EndPosition => IsUpsideDown ? 0 : 1;
        #endregion

        #region IPageVmメソッド
        /// <summary>
        /// この画面ページに遷移する時に実行されるメソッド。
        /// </summary>
        public void EnterPage()
        {
            // A null device is logged by the assert; the next lines still run.
            ConetLog.Assert(AppManager.Instance.SelectedDevice != null, LogTypes.Designe, "設計上ここには来ない。");

            ConetDevice = AppManager.Instance.SelectedDevice;
            // For other device types the page returns before touching history or refreshing.
            if (PXController == null)
            {
                return;
            }

            // The history belongs to the settings of one device, so it starts empty on each entry.
            undoSettings.Clear();
            redoSettings.Clear();
            // Runs before the refresh and may show the send confirmation.
            AskSendOrAcceptChanges();

            // The online state may differ from the last visit, so the teaching button is
            // re-evaluated.
            TeachingCommand.RaiseCanExecuteChanged();
            RefreshSettings();
        }

        /// <summary>
        /// この画面ページから離脱する時に実行されるメソッド。
        /// </summary>
        public bool ExitPage()
        {
            // Leaving is never blocked, even if the user declines the send.
            if (PXController != null)
            {
                AskSendOrAcceptChanges();
            }
            return true;
        }
        #endregion

        #region 画面イベント
        /// <summary>
        /// 表のセル編集開始時の処理。
        /// </summary>
        public void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Each cell edit saves a snapshot when it begins, and a cancelled edit leaves that
            // snapshot in the history.
            SaveUndo();
        }

        /// <summary>
        /// 表のセル編集終了時の処理。
        /// </summary>
        public void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // A cancelled edit changes no value, so the graph and IsModified are left as they are.
            if (e.EditAction != DataGridEditAction.Commit)
            {
                return;
            }
            // The edited value reaches the point only after this event, so the graph is redrawn
            // once the binding has written it.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateGraph();
                OnPropertyChanged(() => IsModified);
            }));
        }

        /// <summary>
        /// 表のキー入力時の処理（Ctrl+Zで元に戻す、Ctrl+Yでやり直す）。
        /// </summary>
        public void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Requires exactly Control, so Ctrl+Shift+Z does not undo.
            if (Keyboard.Modifiers != ModifierKeys.Control)
            {
                return;
            }
            // Moving the focus to the button first ends any cell edit in progress.
            if (e.Key == Key.Z)
            {
                // Marked handled so the grid's editor does not also act on the key.
                e.Handled = true;
                UndoButtonFocusSetted?.Invoke(this, EventArgs.Empty);
                // Checked first because Pop on an empty Stack throws InvalidOperationException.
                if (UndoCommand.CanExecute(null))
                {
                    UndoCommand.Execute(null);
                }
            }
            else if (e.Key == Key.Y)
            {
                e.Handled = true;
                RedoButtonFocusSetted?.Invoke(this, EventArgs.Empty);
                if (RedoCommand.CanExecute(null))
                {
                    RedoCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// 取り付け角度のスライダーのドラッグ開始時の処理。
        /// </summary>
        public void DragEnter()
        {
            // One snapshot covers the whole drag; isDragging then stops MountAngle from saving a
            // step on each move.
            SaveUndo();
            isDragging = true;
        }

        /// <summary>
        /// 取り付け角度のスライダーのドラッグ終了時の処理。
        /// </summary>
        public void DragLeave()
        {
            isDragging = false;
            // The drag's net change is checked once, which can also trigger an auto-send.
            OnPropertyChanged(() => IsModified);
        }
        #endregion

        #region コマンドメソッド
        /// <summary>
        /// 「送信」ボタンにバインドされるコマンド。
        /// </summary>
        void ExecuteSendDeviceCommand()
        {
            // Manual sends use the general confirmation text; exit and entry pass one with serial
            // and label.
            ExecuteSendDevice(Resources.MsgSendSettingSelectSensor);
        }

        void ExecuteSendDevice(string writeConfirmationMessage)
        {
            // With auto-send on, no confirmation is asked.
            if (!IsAutoCheck && ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(writeConfirmationMessage, MessageTypes.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            // This async void call returns before the write ends.
            SendDeviceAsync();
        }

        /// <summary>
        /// 「送信」ボタンにバインドされるコマンドを非同期実行するメソッド。
        /// </summary>
        async void SendDeviceAsync()
        {
            // Manual, auto and page-entry or page-exit sends all end here, so the write lock
            // blocks each of them.
            if (AppSettings.Instance.IsWriteLock)
            {
                ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgWriteLock, MessageTypes.Error);
                return;
            }

            var mainWindowsVm = (MainWindowVm)Application.Current.MainWindow.DataContext;
            mainWindowsVm.ShowSplash(Resources.MsgWritingSetting);

            // WriteSettings runs on a pool thread, and the code waits for the write and WaitSplash
            // together.
            var task = Task.Run(() => PXController.WriteSettings());
            await Task.WhenAll(task, mainWindowsVm.WaitSplash());

            // The task has completed after WhenAll, so Result does not block.
            if (task.Result)
            {
                // Re-raising IsModified re-reads the comparison, which can close the popup and
                // stop further auto-sends.
                OnPropertyChanged(() => IsModified);
            }
            else
            {
                mainWindowsVm.ShowMessageDialog(Resources.MsgComErrorWriteSetting, MessageTypes.Error);
            }

            mainWindowsVm.CloseSplash(true);
        }

        /// <summary>
        /// 「受信」ボタンにバインドされるコマンドを非同期実行するメソッド。
        /// </summary>
        async void ExecuteReceiveDeviceCommandAsync()
        {
            var mainWindowsVm = (MainWindowVm)Application.Current.MainWindow.DataContext;
            if (mainWindowsVm.ShowMessageDialog(Resources.MsgRecvSettingSelectSensor, MessageTypes.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            mainWindowsVm.ShowSplash(Resources.MsgReadingSetting);
            // Unlike sending, the read and WaitSplash are awaited one after the other.
            bool ret = await Task.Run(PXController.ReadSettings);
            await mainWindowsVm.WaitSplash();

            // A failed read still clears the history and refreshes the display.
            if (!ret)
            {
                mainWindowsVm.ShowMessageDialog(Resources.MsgComErrorSensor, MessageTypes.Error);
            }

            mainWindowsVm.CloseSplash(true);

            // The read replaces the settings, so the history no longer applies.
            undoSettings.Clear();
            redoSettings.Clear();
            RefreshSettings();

            // ペースト出来ないように事前に設定しておく。
            mainWindowsVm.CancelCopyCommand.Execute(null);
        }

        void ExecuteUndoCommand()
        {
            // Example: edits A→B→C leave undo as [A,B] with C shown; undo pushes a copy of C to
            // redo and shows B. The popped object itself becomes DisplaySettings, with no copy.
            redoSettings.Push(DeepCopyHelper.DeepCopy(PXController.DisplaySettings));
            PXController.DisplaySettings = undoSettings.Pop();
            RefreshSettings();
        }

        void ExecuteRedoCommand()
        {
            // This mirrors undo: a copy of the current settings goes to the undo stack and the
            // redo top is shown.
            undoSettings.Push(DeepCopyHelper.DeepCopy(PXController.DisplaySettings));
            PXController.DisplaySettings = redoSettings.Pop();
            RefreshSettings();
        }

        /// <summary>
        /// 選択中のゾーンセットのティーチングダイアログを表示する
        /// </summary>
        void ExecuteTeachingCommand()
        {
            var mainWindowsVm = (MainWindowVm)Application.Current.MainWindow.DataContext;
            if (mainWindowsVm.ShowMessageDialog(Resources.MsgPXTeachingEnter, MessageTypes.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            // The snapshot is taken before the dialog receives SelectedZoneSet.
            SaveUndo();
            var vm = new PXTeachingDialogVm(SelectedZoneSet);
            mainWindowsVm.ShowDialogWindow(vm);

            // Only an adopted teaching changes the zone set; otherwise the saved step is dropped.
            if (!vm.IsAdopted)
            {
                // Drops that snapshot; redo, cleared by SaveUndo, stays empty.
                undoSettings.Pop();
                UndoCommand.RaiseCanExecuteChanged();
                return;
            }
            // An adopted teaching re-reads every binding and redraws the zone set.
            RefreshSettings();
        }

        /// <summary>
        /// 選択中のゾーンセットをユーザゾーンデータに登録するダイアログを表示する
        /// </summary>
        void ExecuteUserZoneDataCommand()
        {
            ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowDialogWindow(
                new UserZoneDataDialogVm(SelectedZoneSet, IsUpsideDown, MountAngle));
        }
        #endregion

        #region private処理
        /// <summary>
        /// ページの出入りで、変更があれば送信を問い合わせる（オフラインなら表示中の設定を採用する）
        /// </summary>
        void AskSendOrAcceptChanges()
        {
            // Online and offline are handled differently; a disconnected online device is left as
            // is.
            if (PXController.IsOnline)
            {
                // Asks only when connected, auto-send is off, the settings differ and no write
                // confirmation is pending; reading IsModified here may also set the popup.
                if (PXController.ConnectionState == ConnectionStatus.Connected
                    && !IsAutoCheck && IsModified && !PXController.IsWriteConfirmation)
                {
                    // An empty label is shown as the default unit label.
                    string label = string.IsNullOrEmpty(PXController.Label) ? Resources.ComUnitLabelDefault : PXController.Label;
                    ExecuteSendDevice(string.Format(Resources.MsgSettingWriteConfirmationWithLabelAndSerial, PXController.SerialNo, label));
                }
            }
            else if (IsModified)
            {
                // Offline, the edited values become the device's reference settings.
                PXController.Settings = DeepCopyHelper.DeepCopy(PXController.DisplaySettings);
            }
        }

        /// <summary>
        /// 表示設定を変更する前に履歴へ保存する
        /// </summary>
        void SaveUndo()
        {
            // A deep copy, so later in-place edits of DisplaySettings do not change the snapshot.
            undoSettings.Push(DeepCopyHelper.DeepCopy(PXController.DisplaySettings));
            // A new edit starts a new branch, so redo no longer applies.
            redoSettings.Clear();
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// 選択中の警告区域の設定方式を切り替える
        /// </summary>
        void SetAreaSettingMode(AreaSettingModes mode)
        {
            // Same mode returns early, so a radio button re-check adds no undo step.
            if (SelectedArea.AreaSettingMode == mode)
            {
                return;
            }
            SaveUndo();
            SelectedArea.AreaSettingMode = mode;
            // RefreshArea re-raises SelectedAreaPoints, which switches the table between
            // DataPoints and ArcPoints.
            RefreshArea();
            OnPropertyChanged(() => IsModified);
        }

        /// <summary>
        /// 選択中のゾーンセットの警告区域のグラフを描き直す
        /// </summary>
        void UpdateGraph()
        {
            foreach (var area in SelectedZoneSet.AreaSettings)
            {
                // Recomputes every area of the selected zone set, disabled ones too; GraphAreas
                // hides those.
                area.GraphDataPoints = PXController.GetGraphDataPoints(area);
            }
            OnPropertyChanged(() => GraphAreas);
        }

        /// <summary>
        /// 選択中の警告区域が変わったときの表示更新
        /// </summary>
        void RefreshArea()
        {
            OnPropertyChanged(() => SelectedZoneSetIndex);
            OnPropertyChanged(() => SelectedZoneType);
            OnPropertyChanged(() => IsAreaEnabled);
            OnPropertyChanged(() => IsPolygonMode);
            OnPropertyChanged(() => IsArcMode);
            OnPropertyChanged(() => SelectedAreaPoints);
            UpdateGraph();
        }

        /// <summary>
        /// 表示設定が入れ替わったときの表示更新。選択中のポイントは同じ番号のものを選び直す。
        /// </summary>
        void RefreshSettings()
        {
            // -1 means nothing is selected; ElementAtOrDefault returns null for it or for any
            // position past the end.
            int index = SelectedPointItem?.Index ?? -1;
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
            UpdateGraph();
            // Needed because undo, redo and reads replace the whole DisplaySettings object;
            // UpdateGraph runs first so GraphAreas is read with new points.
            RaiseAllPropertyChanged();

            // Example: if the point with Index 3 was selected, the element at position 3 of the
            // new collection is selected, or null if there is none.
            SelectedPointItem = SelectedAreaPoints.ElementAtOrDefault(index);
            // Asks the view to select the point again, since the collection may be a different
            // object.
            SelectedPointUpdated?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
