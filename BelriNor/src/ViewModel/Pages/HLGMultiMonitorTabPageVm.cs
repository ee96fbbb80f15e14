/*
 * Runs one page that shows several HLGController devices side by side, each held as a
 * MultiMonitorItem in the selected MonitoringObject's Items list. The page has two graph modes. In
 * the wave mode, PollingManager's EventFast event calls ReceivedWaveFunc, which reads wave and IO
 * data in parallel and asks the UI thread to redraw. In the measured mode, a System.Timers.Timer
 * reads logged values on a background thread. A small state machine (Stop, Logging, LoggingPause,
 * LoggingMaxPause) is driven by UpdateState and the StateProperties table, and it decides which
 * buttons are enabled and whether the timer runs. EnterPage must run before the item list holds
 * anything, and monitorLock guards additions and removals against the background readers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using CommonUI.Utilities.Helpers;
using Solriro.Models;
using Solriro.Types;
using AldaTia.Logs;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.ViewModel.Items;
using Microsoft.Win32;

namespace BelriNor.ViewModel.Pages
{
    #region HLGMultiMonitorTabPageVm Class

    /// <summary>
    /// ViewModel class for View which inherited IPageVm interface. And implmentation of these
    /// methods of IPage interface.
    /// </summary>
    public class HLGMultiMonitorTabPageVm : ViewModelBase, IPageVm
    {
        #region Public Members

        /// <summary>
        /// 受光波形更新イベント
        /// </summary>
        public event EventHandler RecievedWaveGraphUpdated;

        /// <summary>
        /// 計測値グラフ更新イベント
        /// </summary>
        public event EventHandler MeasuredValueGraphUpdated;

        /// <summary>
        /// 計測値グラフ背景更新イベント
        /// </summary>
        public event EventHandler MeasuredValueGraphBackgroundUpdated;

        /// <summary>
        /// スロットアイテムへのドロップコマンド
        /// </summary>
        public DelegateCommand ItemDropCommand { get; private set; }

        /// <summary>
        /// 削除済みアイテムリスト
        /// </summary>
        public List<MultiMonitorItem> DeletedItems { get; } = new List<MultiMonitorItem>();

        /// <summary>
        /// 監視アイテムリスト (empty until EnterPage sets the device, as the page binds before that)
        /// </summary>
        public List<MultiMonitorItem> Items
        {
            get
            {
                // When no MonitoringObject is set, each call returns a new empty list, so anything
                // added to that list is not kept and Count reads 0.
                return this.MonitoringObject?.Items ?? new List<MultiMonitorItem>();
            }
        }

        /// <summary>
        /// 受光波形グラフ画像出力キャプチャコマンド
        /// </summary>
        public DelegateCommand RecieveWaveImageOutputCommand { get; private set; }

        /// <summary>
        /// 受光波形グラフCSVデータ出力コマンド
        /// </summary>
        public DelegateCommand RecieveWaveCSVOutputCommand { get; private set; }

        /// <summary>
        /// 計測値グラフ画像出力キャプチャコマンド
        /// </summary>
        public DelegateCommand MeasuredValueGraphImageOutputCommand { get; private set; }

        /// <summary>
        /// 計測値グラフCSVデータ出力コマンド
        /// </summary>
        public DelegateCommand MeasuredValueGraphCSVOutputCommand { get; private set; }

        /// <summary>
        /// 計測値グラフ記録開始ボタンコマンド
        /// </summary>
        public DelegateCommand MeasuredValueGraphStartCommand { get; private set; }

        /// <summary>
        /// 計測値グラフ記録再開ボタンコマンド
        /// </summary>
        public DelegateCommand MeasuredValueGraphReStartCommand { get; private set; }

        /// <summary>
        /// 計測値グラフ記録停止ボタンコマンド
        /// </summary>
        public DelegateCommand MeasuredValueGraphStopCommand { get; private set; }

        /// <summary>
        /// 計測値グラフ記録一時停止ボタンコマンド
        /// </summary>
        public DelegateCommand MeasuredValueGraphPauseCommand { get; private set; }

        /// <summary>
        /// 受光波形グラフのスライダーがドラッグされた場合のコマンド
        /// </summary>
        public DelegateCommand StartSliderDragCommand { get; private set; }

        /// <summary>
        /// 受光波形グラフのスライダーのドラッグが完了した際のコマンド
        /// </summary>
        public DelegateCommand CompletedSliderDragCommand { get; private set; }

        /// <summary>
        /// 表示中のHLG接続情報
        /// </summary>
        public HLGController HlgController
        {
            get
            {
                return this.hlgController;
            }
            set
            {
                this.hlgController = value;
                this.OnPropertyChanged(() => this.HlgController);
            }
        }

        /// <summary>
        /// 出力ボタンの有効無効を取得・設定
        /// </summary>
        public bool IsEnabledForImageOutput
        {
            get
            {
                return this.isEnabledForImageOutput;
            }
            set
            {
                this.isEnabledForImageOutput = value;
                this.OnPropertyChanged(() => this.IsEnabledForImageOutput);
            }
        }

        /// <summary>
        /// 計測値グラフのロギングが止まっているか取得する
        /// </summary>
        public bool IsStopLogging
        {
            get
            {
                return this.currentState == StateFlag.Stop;
            }
        }

        /// <summary>
        /// 受光波形グラフのPeakラベルを取得する
        /// </summary>
        public string WavePeekLabel
        {
            get
            {
                return Resources.HLGFormatMultiMonitorWavePeekLabel;
            }
        }

        /// <summary>
        /// 受光波形グラフのPeakセルラベルを取得する
        /// </summary>
        public string WavePeekCellLabel
        {
            get
            {
                return Resources.HLGFormatMultiMonitorWavePeekCellLabel;
            }
        }

        /// <summary>
        /// グラフ切り替え情報を取得・設定
        /// </summary>
        public GraphTypes SelectedGraphType
        {
            get
            {
                return AppManager.Instance.ControllerGraphType;
            }
            set
            {
                // The new type is stored in AppManager first, because the switch below and each
                // item's NotifyUpdateForHlg read it back from there.
                AppManager.Instance.ControllerGraphType = value;

                // The RS485 warning is only flagged here and shown at the end, after the items and
                // bindings have been updated, so the dialog appears over an already switched
                // graph.
                var notSupportedRs485 = false;

                switch (AppManager.Instance.ControllerGraphType)
                {
                    case GraphTypes.Wave:
                        // 受光波形の場合
                        foreach (var item in this.Items)
                        {
                            item.SelectedGraphType = GraphTypes.Wave;
                        }

                        // Enabling polling and moving to Stop stops the logging timer, so measured
                        // logging never keeps running behind the wave graph.
                        PollingManager.Instance.IsEnabled = true;    // 計測値グラフの停止

                        // グラフ背景を受光波形表示中の画面に戻す。
                        this.UpdateState(StateFlag.Stop);
                        break;

                    case GraphTypes.Measured:
                        // 計測値の場合
                        foreach (var item in this.Items)
                        {
                            item.SelectedGraphType = GraphTypes.Measured;
                            // Each item's logged values are cleared on entering measured mode, so
                            // the measured graph starts empty every time the mode is chosen.
                            item.HlgController.ClearLoggingValue();
                            // Only visible items that report no support count, so a hidden
                            // unsupported device raises no warning.
                            if (!item.IsSupported && item.IsGraphVisible)
                            {
                                notSupportedRs485 = true;
                            }
                        }

                        break;

                    default:
                        // Reached only for a GraphTypes value other than Wave or Measured; items
                        // still get notified below, but nothing else changes.
                        ConetLog.Print(LogLevels.Fatal, LogTypes.Application, "設計上ここには来ない。", 2);
                        break;
                }

                // グラフのアップデート
                foreach (var item in this.Items)
                {
                    // Every item is notified whichever branch ran, so each one redraws with its
                    // new graph type.
                    item.NotifyUpdateForHlg();
                }

                this.OnPropertyChanged(() => this.SelectedGraphType);
                // IsSamplingCycleError depends on the graph type as well as the cycle, so it is
                // raised here too.
                this.OnPropertyChanged(() => this.IsSamplingCycleError);

                if (notSupportedRs485)
                {
                    // The main window's DataContext is cast to MainWindowVm to reach the dialogs;
                    // the same cast is used throughout this class.
                    var vm = (MainWindowVm)Application.Current.MainWindow.DataContext;
                    vm.ShowMessageDialog(Resources.MsgHlgMultiMonitorDoesNotSupportRS485, MessageTypes.Warning);
                }
            }
        }

        /// <summary>
        /// サンプリング周期を取得・設定
        /// </summary>
        public int SamplingCycle
        {
            get
            {
                return AppManager.Instance.SamplingCycle;
            }
            set
            {
                // Assigning the current value does nothing, so logged data is not cleared by a
                // binding that writes back an unchanged cycle.
                if (AppManager.Instance.SamplingCycle != value)
                {
                    AppManager.Instance.SamplingCycle = value;
                    this.OnPropertyChanged(() => this.SamplingCycle);

                    foreach (var item in this.Items)
                    {
                        // Logged values are discarded on every cycle change, and the measured
                        // graph is then redrawn empty.
                        item.HlgController.ClearLoggingValue();
                    }

                    this.MeasuredValueGraphUpdate();
                    this.OnPropertyChanged(() => this.IsSamplingCycleError);
                }
            }
        }

        /// <summary>
        /// サンプリング周期スライダー上限値を取得
        /// </summary>
        public int SamplingCycleMaximum
        {
            get
            {
                // Upper bound of the sampling cycle slider; with the minimum of 10 the slider
                // spans 10 to 400.
                return 400;
            }
        }

        /// <summary>
        /// サンプリング周期スライダー下限値を取得
        /// </summary>
        public int SamplingCycleMinimum
        {
            get
            {
                return 10;
            }
        }

        /// <summary>
        /// サンプリング周期が変更可能か取得する。
        /// </summary>
        public bool IsSamplingCycleEnabled
        {
            get
            {
                // Editable only in Stop, because StateProperties enables SamplingCycleEnabled for
                // that state alone.
                return StateProperties.FromState(this.currentState).SamplingCycleEnabled;
            }
        }

        /// <summary>
        /// 計測値グラフのサンプリング周期がエラーかどうかを取得する
        /// </summary>
        public bool IsSamplingCycleError
        {
            get
            {
                if (this.SelectedGraphType != GraphTypes.Measured)
                {
                    return false;
                }

                // Only multiples of 10 are valid: a cycle of 25 gives 25 % 10 = 5 and is an error,
                // while 30 gives 0 and passes; in wave mode it is never an error.
                return (this.SamplingCycle % 10) != 0;
            }
        }

        /// <summary>
        /// ズーム上限の注意書きを表示するかどうかを取得・設定する。
        /// </summary>
        public bool IsVisibleZoomLimit
        {
            get
            {
                return this.isVisibleZoomLimit;
            }

            set
            {
                this.isVisibleZoomLimit = value;
                this.OnPropertyChanged(nameof(this.IsVisibleZoomLimit));
            }
        }

        /// <summary>
        /// 計測値グラフのロギング中表示用オーバーレイ指定を取得する
        /// </summary>
        public bool IsVisibleLoggingMask
        {
            get
            {
                // The value lives on MainWindowVm, not on this page, so the overlay state is
                // shared with the main window.
                return ((MainWindowVm)Application.Current.MainWindow.DataContext).IsVisibleLoggingMask;
            }

            private set
            {
                ((MainWindowVm)Application.Current.MainWindow.DataContext).IsVisibleLoggingMask = value;
                // IsEnableUsageGuide and IsEnableGraphChanger are derived from this flag, so their
                // bindings are refreshed with it.
                this.OnPropertyChanged(() => this.IsVisibleLoggingMask);
                this.OnPropertyChanged(() => this.IsEnableUsageGuide);
                this.OnPropertyChanged(() => this.IsEnableGraphChanger);
            }
        }

        /// <summary>
        /// 計測開始ボタンの表示を取得する
        /// </summary>
        public bool IsStartButtonVisible
        {
            get
            {
                return this.IsStopLogging;
            }
        }

        /// <summary>
        /// 計測再開ボタンの表示を取得する
        /// </summary>
        public bool IsReStartButtonVisible
        {
            // 計測一時停止中、計測(最大値)一時停止中は計測再開ボタンを表示する。
            get
            {
                // Visible in both paused states, though the restart command itself is enabled only
                // in LoggingPause.
                return (this.currentState == StateFlag.LoggingPause) || (this.currentState == StateFlag.LoggingMaxPause);
            }
        }

        /// <summary>
        /// 計測一時停止ボタンの表示を取得する
        /// </summary>
        public bool IsPauseButtonVisible
        {
            // 計測中はデータ記録一時停止ボタンを表示する。
            get
            {
                return this.currentState == StateFlag.Logging;
            }
        }

        /// <summary>
        /// 使用ガイドボタンの有効無効を取得する
        /// </summary>
        public bool IsEnableUsageGuide
        {
            get
            {
                // The mask is set in every state except Stop, so the guide button is disabled
                // while logging or paused.
                return !this.IsVisibleLoggingMask;
            }
        }

        /// <summary>
        /// グラフ切り替えの有効無効を取得する
        /// </summary>
        public bool IsEnableGraphChanger
        {
            get
            {
                // Because of this, the graph type cannot be switched while logging is active or
                // paused.
                return !this.IsVisibleLoggingMask;
            }
        }

        /// <summary>
        /// 監視アイテムが空かどうかを取得する
        /// </summary>
        public bool IsEmptyItems
        {
            get
            {
                return this.Items.Count == 0;
            }
        }

        /// <summary>
        /// 受光波形グラフ画像出力キャプチャボタン用フラグの設定もしくは取得を行う
        /// </summary>
        public bool IsImageOutputting
        {
            get
            {
                return this.isImageOutputting;
            }
            set
            {
                this.isImageOutputting = value;
                this.OnPropertyChanged(() => this.IsImageOutputting);
            }
        }

        #endregion

        #region IPageInterface Members

        /// <summary>
        /// デバイス選択ツリー用デバイス情報を取得または設定
        /// </summary>
        public ConetDevice ConetDevice { get; private set; }

        /// <summary>
        /// モニタリングオブジェクトを取得
        /// </summary>
        public MonitoringObject MonitoringObject
        {
            get
            {
                // Null when the selected device is not a MonitoringObject; Items then falls back
                // to an empty list.
                return this.ConetDevice as MonitoringObject;
            }
        }

        /// <summary>
        /// ページに入場時に行う処理
        /// </summary>
        public void EnterPage()
        {
            ConetLog.Assert(AppManager.Instance.SelectedDevice != null, LogTypes.Application, "設計上ここには来ない。");
            // The selected device is captured once per entry; Items and MonitoringObject are read
            // through it from now on.
            this.ConetDevice = AppManager.Instance.SelectedDevice;

            // Polling完了後イベント における 受光波形グラフの更新処理を登録する
            PollingManager.Instance.EventFast -= this.ReceivedWaveFunc;
            // Removing before adding keeps exactly one subscription when the page is entered again
            // without an exit in between.
            PollingManager.Instance.EventFast += this.ReceivedWaveFunc;

            // The interval is reset to 100 ms on each entry, whatever interval the constructor set
            // from SamplingCycle.
            this.measuredValueLoggingTimer.Interval = 100;

            foreach (var item in this.Items)
            {
                item.HlgController.ClearLoggingValue();
            }

            // Items whose devices have been removed from the device tree are pruned from both the
            // active and the deleted lists.
            this.ExecludeNonExistentDeviceFromItems();
            this.ExecludeNonExistentDeviceFromDeletedItems();

            var type = AppManager.Instance.ControllerGraphType;
            // Assigning the current type back runs the setter, which reapplies the graph type to
            // every item and resets the logging state for the wave mode.
            this.SelectedGraphType = type;

            this.RaiseAllPropertyChanged();
            this.MeasuredValueGraphStartCommand.RaiseCanExecuteChanged();
            this.RecieveWaveCSVOutputCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// ページ退場時に行う処理を行う
        /// </summary>
        /// <returns>実行可否</returns>
        public bool ExitPage()
        {
            // Leaving the page always returns to Stop with polling enabled, so no measured logging
            // timer survives the exit.
            PollingManager.Instance.IsEnabled = true;    // 計測値グラフの停止
            this.UpdateState(StateFlag.Stop);

            // Polling完了後イベント における 受光波形グラフ更新の処理呼び出しを解除する
            PollingManager.Instance.EventFast -= this.ReceivedWaveFunc;

            // Exit is never refused.
            return true;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HLGMultiMonitorTabPageVm()
        {
            // スロットアイテムへドロップ時の処理
            this.ItemDropCommand = new DelegateCommand(this.ExecuteItemDropCommand, false);

            // 受光波形グラフの画像出力キャプチャボタン用コマンド登録
            this.RecieveWaveImageOutputCommand = new DelegateCommand(this.ExecuteImageOutputCommand);

            // 受光波形グラフのCSVデータ出力ボタン用コマンド登録
            this.RecieveWaveCSVOutputCommand = new DelegateCommand(this.ExecuteWaveCSVOutputCommand, this.CanExecuteWaveCSVOutputCommand);

            // 計測値グラフの画像出力キャプチャボタン用コマンド登録
            this.MeasuredValueGraphImageOutputCommand = new DelegateCommand(this.ExecuteImageOutputCommand);

            // 計測値グラフのCSVデータ出力ボタン用コマンド登録
            this.MeasuredValueGraphCSVOutputCommand = new DelegateCommand(this.ExecuteMeasuredCSVOutputCommand, this.CanExecuteMeasuredCSVOutputCommand);

            // 計測値グラフの記録開始ボタン用コマンド登録
            this.MeasuredValueGraphStartCommand = new DelegateCommand(this.ExecuteStartCommand, this.CanExecuteStartCommand);

            // 計測値グラフの記録再開ボタン用コマンド登録
            this.MeasuredValueGraphReStartCommand = new DelegateCommand(this.ExecuteReStartCommand, this.CanExecuteReStartCommand);

            // 計測値グラフの記録停止ボタン用コマンド登録
            this.MeasuredValueGraphStopCommand = new DelegateCommand(this.ExecuteStopCommand, this.CanExecuteStopCommand);

            // 計測値グラフの記録一時停止ボタン用コマンド登録
            this.MeasuredValueGraphPauseCommand = new DelegateCommand(this.ExecutePauseCommand, this.CanExecutePauseCommand);

            // 計測値グラフののスライダーのドラッグが開始された際のコマンド
            this.StartSliderDragCommand = new DelegateCommand(this.ExecuteStartSliderDragCommand);

            // 計測値グラフのスライダーのドラッグが完了した際のコマンド
            this.CompletedSliderDragCommand = new DelegateCommand(this.ExecuteCompletedSliderDragCommand);

            // The first interval comes from SamplingCycle; Elapsed fires on a thread-pool thread,
            // which is why the handler marshals UI work through the Dispatcher.
            this.measuredValueLoggingTimer = new Timer(this.SamplingCycle);
            this.measuredValueLoggingTimer.Elapsed += this.MeasuredValueLoggingTimer_Elapsed;
        }
        #endregion

        #region Command Methods

        /// <summary>
        /// アイテムのドロップに対するコマンド
        /// </summary>
        /// <param name="parameter">パラメータ</param>
        private void ExecuteItemDropCommand(object parameter)
        {
            // The drop must carry DragEventArgs with data; otherwise an assertion is logged and
            // nothing is added.
            var eventArgs = parameter as DragEventArgs;
            if (eventArgs == null || eventArgs.Data == null)
            {
                ConetLog.Assert(false, LogTypes.Application, "通常は起こりえない。単に処理を抜けて問題ないか調査が必要。");
                return;
            }

            // ドラッグデータを抽出する。
            var controller = (HLGController)eventArgs.Data.GetData(typeof(HLGController));

            // オフライン中の場合はアイテムに追加を行わない
            if (!controller.IsOnline)
            {
                // The checks run in this order: offline, already shown, limit of 8 items, then
                // RS485 in measured mode, and the first failing one shows its warning and stops.
                var vm = (MainWindowVm)Application.Current.MainWindow.DataContext;
                vm.ShowMessageDialog(Resources.MsgMultiMonitorItemOffline, MessageTypes.Warning);  // オフライン中の接続機器です
                return;
            }

            // 既に表示中の場合はアイテムに追加を行わない
            if (this.Items.Any(a => a.HlgController == controller))
            {
                var vm = (MainWindowVm)Application.Current.MainWindow.DataContext;
                vm.ShowMessageDialog(Resources.MsgMultiMonitorItemDuplicate, MessageTypes.Warning);  // 既に表示中の接続機器です
                return;
            }

            // アイテム数が max に達している場合はアイテムに追加を行わない
            if (this.Items.Count >= 8)
            {
                // With 8 items shown, a ninth drop is refused, so Items.Count never exceeds 8
                // through this path.
                var vm = (MainWindowVm)Application.Current.MainWindow.DataContext;
                vm.ShowMessageDialog(Resources.MsgMultiMonitorItemMaxOver, MessageTypes.Warning);  // グラフの追加は8つまでです
                return;
            }

            // RS485 devices are refused only in measured mode; in wave mode they are added, and
            // switching to measured later shows the same warning from the SelectedGraphType
            // setter.
            if ((this.SelectedGraphType == GraphTypes.Measured) && controller.DeviceInfo.ConnectionInfo.Type.HasFlag(ConetEnums.ConnectionTypes.Rs485))
            {
                // RS485の端子台がHLG2本体に存在する場合、計測値グラフ表示の機能はサポート対象外なので警告表示
                var vm = (MainWindowVm)Application.Current.MainWindow.DataContext;
                vm.ShowMessageDialog(Resources.MsgHlgMultiMonitorDoesNotSupportRS485, MessageTypes.Warning);
                return;
            }

            // Each new item gets its delete command and visibility callback here, so every item
            // created by a drop is wired back to this page.
            var newItem = new MultiMonitorItem(controller)
            {
                DeleteCommand = new DelegateCommand(this.ExecuteDeleteCommand),
                GraphVisbleChanged = this.ExecuteGraphVisibleChanged
            };

            // If the same device was deleted earlier, its flip setting is carried over to the new
            // item and the old entry leaves DeletedItems, so each device has at most one stored
            // entry.
            var item = this.DeletedItems.Where(p => p.ConetDevice.Equals(newItem.ConetDevice)).FirstOrDefault();
            if (item != null)
            {
                newItem.IsRecievedWaveFlip = item.IsRecievedWaveFlip;
                this.DeletedItems.Remove(item);
            }

            // The new item's controller starts with no logged values.
            newItem.HlgController.ClearLoggingValue();

            // Additions and removals on Items take this lock. Readers on background threads take a
            // snapshot with ToArray under it.
            lock (this.monitorLock)
            {
                // Added under monitorLock, so GetItemsSnapshot on a polling or timer thread never
                // copies the list halfway through a change.
                this.Items.Add(newItem);
            }

            // Sorting comes before coloring, so color indexes follow the device tree order and not
            // the order of the drops.
            this.SortItemsByDeviceTree();
            this.SetItemColors();

            this.OnPropertyChanged(() => this.Items);
            this.OnPropertyChanged(() => this.IsEmptyItems);

            this.MeasuredValueGraphStartCommand.RaiseCanExecuteChanged();

            this.RecieveWaveCSVOutputCommand.RaiseCanExecuteChanged();
        }

        private void ExecuteGraphVisibleChanged()
        {
            // Dispatcher.Invoke is synchronous, so the measured graph has been redrawn before the
            // commands' enabled state is refreshed below.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.MeasuredValueGraphUpdate();
            }));

            // Start and wave CSV output both require at least one visible item, so a visibility
            // change can enable or disable them.
            this.MeasuredValueGraphStartCommand.RaiseCanExecuteChanged();
            this.RecieveWaveCSVOutputCommand.RaiseCanExecuteChanged();
        }

        private void SetItemColors()
        {
            // Colors follow list positions: with three items, they get indexes 0, 1 and 2 in their
            // sorted order.
            for (int i = 0; i < this.Items.Count; i++)
            {
                this.Items[i].GraphColorIndex = i;
            }
        }

        private void SortItemsByDeviceTree()
        {
            var newItems = new List<MultiMonitorItem>();

            // Walks the device tree order and keeps only the HLGController entries that already
            // have an item, so the result has the tree's order.
            foreach (var item in AppManager.Instance.EditDevices)
            {
                if (item is HLGController)
                {
                    var findingItem = this.Items.Find(a => a.HlgController == item);
                    if (findingItem != null)
                    {
                        newItems.Add(findingItem);
                    }
                }
            }

            // Replaces the item list with the sorted one; this needs MonitoringObject to be set,
            // which EnterPage does. Items whose controller is not in EditDevices are dropped.
            this.MonitoringObject.Items = newItems;
        }

        private void ExecludeNonExistentDeviceFromItems()
        {
            List<MultiMonitorItem> deleteReservations = new List<MultiMonitorItem>();
            foreach (var item in this.Items)
            {
                // 選択ツリーを参照し、存在しないデバイスは削除
                bool isDelete = AppManager.Instance.EditDevices.FindAll(x => x.Id.Equals(item.ConetDevice.Id)).Count == 0;
                if (isDelete)
                {
                    deleteReservations.Add(item);
                }
            }

            // リストが大きい場合はスレッドアクセスする可能性があるのでロックを行う
            lock (this.monitorLock)
            {
                // The removals are collected first and applied afterwards, because removing from
                // Items while enumerating it would throw.
                foreach (var item in deleteReservations)
                {
                    this.Items.Remove(item);
                }
            }

            // IsEmptyItems is not raised here; EnterPage raises all properties afterwards.
            this.OnPropertyChanged(() => this.Items);
        }

        private void ExecludeNonExistentDeviceFromDeletedItems()
        {
            List<MultiMonitorItem> deleteReservations = new List<MultiMonitorItem>();
            foreach (var item in this.DeletedItems)
            {
                // 選択ツリーを参照し、存在しないデバイスは削除
                bool isDelete = AppManager.Instance.EditDevices.FindAll(x => x.Id.Equals(item.ConetDevice.Id)).Count == 0;
                if (isDelete)
                {
                    deleteReservations.Add(item);
                }
            }

            // DeletedItems is pruned without the lock; only UI-thread code in this class touches
            // it.
            foreach (var item in deleteReservations)
            {
                this.DeletedItems.Remove(item);
            }
        }

        /// <summary>
        /// 受光波形グラフの更新
        /// </summary>
        private void RecievedWaveGraphUpdate()
        {
            // The event is raised with null args; subscribers redraw from the view model's state.
            this.RecievedWaveGraphUpdated?.Invoke(this, null);
        }

        /// <summary>
        /// 計測値グラフの更新
        /// </summary>
        private void MeasuredValueGraphUpdate()
        {
            this.MeasuredValueGraphUpdated?.Invoke(this, null);
        }

        /// <summary>
        /// 計測値グラフの背景の更新
        /// </summary>
        private void MeasuredValueGraphBackgroundUpdate()
        {
            this.MeasuredValueGraphBackgroundUpdated?.Invoke(this, null);
        }

        /// <summary>
        /// 削除ボタンコマンド
        /// </summary>
        /// <param name="parameter">パラメータ</param>
        private void ExecuteDeleteCommand(object parameter)
        {
            // The command parameter must be the item itself; anything else is logged and ignored.
            var slot = parameter as MultiMonitorItem;
            if (slot == null)
            {
                ConetLog.Print(LogLevels.Fatal, LogTypes.Application, "通常は起こりえない。単に処理を抜けて問題ないか調査が必要。");
                return;
            }

            // ユーザビリティの向上のためメッセージダイアログで警告を行う。
            var result = this.ShowMessageForDeleteConfirm();
            // Only an explicit No cancels; any other dialog result goes on to delete.
            if (result == MessageBoxResult.No)
            {
                return;
            }

            // The item moves to DeletedItems instead of being dropped, so a later drop of the same
            // device can restore its flip setting.
            this.DeleteItem(slot);

            this.SortItemsByDeviceTree();
            this.SetItemColors();

            this.OnPropertyChanged(() => this.Items);
            this.OnPropertyChanged(() => this.IsEmptyItems);

            this.MeasuredValueGraphStartCommand.RaiseCanExecuteChanged();

            this.RecieveWaveCSVOutputCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// スロットの削除
        /// </summary>
        /// <param name="item">削除する対象</param>
        private void DeleteItem(MultiMonitorItem item)
        {
            // リストが大きい場合はスレッドアクセスする可能性があるのでロックを行う
            lock (this.monitorLock)
            {
                // Removed under monitorLock for the same reason the drop adds under it: background
                // snapshots must not see a list in the middle of a change.
                this.Items.Remove(item);
            }
            // DeletedItems grows with each deletion until EnterPage prunes devices that are gone
            // or a drop takes the entry back.
            this.DeletedItems.Add(item);
        }

        /// <summary>
        /// 削除時の確認ダイアログを表示する。
        /// </summary>
        /// <returns>ボタン実行</returns>
        private MessageBoxResult ShowMessageForDeleteConfirm()
        {
            var vm = (MainWindowVm)Application.Current.MainWindow.DataContext;

            // Returns the button the user pressed, which ExecuteDeleteCommand compares against No.
            return vm.ShowMessageDialog(Resources.MsgMultiMonitorItemDelete, MessageTypes.YesNo);   // 接続機器をマルチモニタから削除しますか？
        }

        private void ReceivedWaveFunc(object sender, PollingEventArgs arg)
        {
            // ❶受光波形更新用のページ以外では動作しない
            if (arg.Running == false)
            {
                // Polling events that are not running are skipped, with no reads and no redraw.
                return;
            }

            // 先に全ての読み込みを終わる
            Parallel.ForEach(
                this.GetItemsSnapshot(),
                item =>
                {
                    // Only visible items with a controller are read; hidden items skip the reads
                    // but are still notified to redraw below.
                    if (item.IsGraphVisible && item.HlgController != null)
                    {
                        if (item.IsGraphVisible)
                        {
                            // オフラインの時に読み込みを行うとGC領域の問題でクラッシュが発生したため処理を抜ける。
                            if (!item.HlgController.IsOnline)
                            {
                                // The return exits this item's lambda, so a visible offline item
                                // is neither read nor notified in this round.
                                return;
                            }

                            // 受光波形データを読み取る
                            if (!item.HlgController.ReadRecievedWave())
                            {
                                ConetLog.Print(LogLevels.Warn, LogTypes.Application, "HLG2モニタ画面で受光波形の読み込みに失敗しました。");
                            }

                            // IO-Indicatorを読み取る
                            if (!item.HlgController.ReadIoIndicator())
                            {
                                ConetLog.Print(LogLevels.Warn, LogTypes.Application, "HLG2モニタ画面でIO情報の読み込みに失敗しました。");
                            }
                        }
                    }

                    // UI更新をUIスレッドへ依頼し、描画を行う
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        // Each worker blocks on Dispatcher.Invoke until the UI thread has redrawn
                        // its item, so the UI work happens one item at a time.
                        item.NotifyUpdateForHlg();
                    }));
                });

            // UI更新をUIスレッドへ依頼し、描画を行う
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                // The whole wave graph is redrawn after Parallel.ForEach returns, which is after
                // every item has been read and notified.
                this.RecievedWaveGraphUpdate();
            }));
        }

        /// <summary>
        /// 計測値グラフの記録開始コマンド実行
        /// </summary>
        private async void ExecuteStartCommand()
        {
            // The command is async void, so a second click during the await below could start a
            // second run; this flag makes such a click return early.
            if (this.isButtonClicked == true)
            {
                return;
            }

            this.isButtonClicked = true;

            try
            {
                if (this.IsSamplingCycleError)
                {
                    // サンプリング周期 エラー表示。
                    var vm = (MainWindowVm)Application.Current.MainWindow.DataContext;
                    vm.ShowMessageDialog(Resources.MsgHLGMonitorSamplingCycleError, MessageTypes.Warning);

                    return;
                }

                // メンバ内にColor情報を入力しないと落ちる問題の対策
                foreach (var item in this.Items)
                {
                    if (item.IsGraphVisible)
                    {
                        // The first visible item's controller becomes HlgController, which the
                        // slider drag commands call into.
                        this.HlgController = item.HlgController;
                        break;
                    }
                }

                // 初回時は先に表示を行うため
                if (this.currentState == StateFlag.Stop)
                {
                    // The background is drawn only when starting from Stop; a restart from pause
                    // keeps the existing background.
                    this.MeasuredValueGraphBackgroundUpdate();
                }

                // 受光波形グラフの更新を停止する
                PollingManager.Instance.IsEnabled = false;

                // 計測値グラフの記録を開始する
                Stopwatch timeoutWatcher = new Stopwatch();
                timeoutWatcher.Start();

                // Polling is disabled again on every pass while it is still running, and the loop
                // checks every 50 ms.
                while (PollingManager.Instance.IsRunning)
                {
                    PollingManager.Instance.IsEnabled = false;

                    // After 60000 ms of waiting, a warning is logged and logging starts anyway
                    // with polling still running.
                    if (timeoutWatcher.ElapsedMilliseconds > 60000)
                    {
                        ConetLog.Print(LogLevels.Warn, LogTypes.Application, "(ControllerMonitorTabPageVm.ExecuteStartCommand) Polling停止待ち タイムアウト発生");
                        break;
                    }

                    // The await returns control to the UI thread, so the window stays responsive
                    // while polling finishes.
                    await Task.Delay(50);
                }

                // キレイな状態から始めるためこのタイミングで初期化する。
                if (this.currentState == StateFlag.Stop)
                {
                    // Data is cleared only on a fresh start from Stop; a restart from a pause
                    // keeps and extends the logged values.
                    foreach (var item in this.Items)
                    {
                        item.HlgController.ClearLoggingValue();
                    }
                }

                foreach (var item in this.Items)
                {
                    // Every item gets the same start time, including hidden items.
                    item.HlgController.LoggingDatetime = DateTime.Now;
                }

                // 状態を更新
                this.UpdateState(StateFlag.Logging);
            }
            finally
            {
                // The flag is reset in finally, so an early return or an exception never leaves
                // the button blocked.
                this.isButtonClicked = false;
            }
        }

        /// <summary>
        /// 計測値グラフの記録開始が可能かチェックする
        /// </summary>
        /// <returns>実行可否</returns>
        private bool CanExecuteStartCommand()
        {
            var state = StateProperties.FromState(this.currentState);

            // Needs both the Stop state and at least one visible item.
            return state.StartButtonEnabled && this.Items.FirstOrDefault(item => item.IsGraphVisible) != null;
        }

        private void ExecuteReStartCommand()
        {
            foreach (var item in this.Items)
            {
                item.HlgController.LoggingDatetime = DateTime.Now;
            }

            // Restart runs through the start command, which checks the cycle, waits for polling
            // and switches to Logging; since the state is not Stop, no data is cleared.
            this.MeasuredValueGraphStartCommand.Execute(null);
        }

        private bool CanExecuteReStartCommand()
        {
            var state = StateProperties.FromState(this.currentState);

            // True only in LoggingPause, so after the buffer fills (LoggingMaxPause) logging can
            // only be stopped.
            return state.ReStartButtonEnabled;
        }

        /// <summary>
        /// 計測値グラフの記録停止コマンド実行
        /// </summary>
        private async void ExecuteStopCommand()
        {
            if (this.isButtonClicked == true)
            {
                return;
            }

            this.isButtonClicked = true;

            try
            {
                // 計測値の記録を停止すると、再び開始するまで記録したデータを参照できなくなります。
                // CSV データ出力でデータを残してください。続行しますか？
                var result = ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowWarningDialog(Resources.MsgHLGLoggingStop, MessageTypes.YesNo);

                // Stopping discards the logged values, so declining the warning leaves the state
                // and the data untouched.
                if (result == MessageBoxResult.No)
                {
                    return;
                }

                // The wave graph polling resumes before the state changes.
                PollingManager.Instance.IsEnabled = true;   // 受光波形グラフの更新を再開する

                // 状態を更新
                this.UpdateState(StateFlag.Stop);

                // The 100 ms delay comes after the timer has been stopped by UpdateState and
                // before the values are cleared.
                await Task.Delay(100);

                foreach (var item in this.Items)
                {
                    // After this, CanExecuteMeasuredCSVOutputCommand is false, since the state is
                    // Stop and there is no data left to export.
                    item.HlgController.ClearLoggingValue();
                }

                this.MeasuredValueGraphUpdate();
            }
            finally
            {
                this.isButtonClicked = false;
            }
        }

        /// <summary>
        /// 計測値グラフの記録停止が可能かチェックする
        /// </summary>
        /// <returns>実行可否</returns>
        private bool CanExecuteStopCommand()
        {
            var state = StateProperties.FromState(this.currentState);

            // Stop is enabled only in the two paused states, so a running log must be paused
            // before it can be stopped.
            return state.StopButtonEnabled;
        }

        /// <summary>
        /// 計測値グラフの記録一時停止コマンド実行
        /// </summary>
        private void ExecutePauseCommand()
        {
            // Pausing stops the timer but keeps the mask and the logged data; restart resumes from
            // here.
            this.UpdateState(StateFlag.LoggingPause);
        }

        /// <summary>
        /// 計測値グラフの記録一時停止が可能かチェックする
        /// </summary>
        /// <returns>実行可否</returns>
        private bool CanExecutePauseCommand()
        {
            var state = StateProperties.FromState(this.currentState);

            return state.PauseButtonEnabled;
        }

        /// <summary>
        /// グラフキャプチャを出力
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteImageOutputCommand(object parameter)
        {
            // The parameter is expected to be the Visual to capture; the same method serves both
            // the wave and the measured image commands.
            try
            {
                // 処理中のオーバーレイ表示を行う
                ((MainWindowVm)Application.Current.MainWindow.DataContext).OverlayVisiblity = true;

                // 出力ファイル名
                var name = this.GetOutputFileName();

                // 画像出力
                var saveFileDialog = new SaveFileDialog()
                {
                    Filter = "PNG|*.png",
                    FileName = name
                };

                var dialogResult = saveFileDialog.ShowDialog();
                // ShowDialog returns a nullable bool, so only an explicit false counts as cancel
                // here.
                if (dialogResult == false)
                {
                    return;
                }

                // A returned FileName equal to the generated bare name is treated as a failed save
                // and only shows the warning.
                if (saveFileDialog.FileName == name)
                {
                    ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgFileSaveFailure, MessageTypes.Warning);  // ファイルの保存に失敗しました。
                    return;
                }

                // IsImageOutputting is raised only around the capture, so its bindings react just
                // while the image is being written.
                this.IsImageOutputting = true;

                // The capture is taken and saved synchronously on the UI thread, under the
                // overlay.
                VisualCaptureHelper.SaveCapture(VisualCaptureHelper.GetCapture(parameter as Visual), saveFileDialog.FileName);

                this.IsImageOutputting = false;
            }
            catch (Exception e)
            {
                // Any exception is logged by message and reported with the same save failure
                // dialog.
                ConetLog.Print(LogLevels.Error, LogTypes.Application, e.Message);
                ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgFileSaveFailure, MessageTypes.Warning);  // ファイルの保存に失敗しました。
            }
            finally
            {
                // 処理中のオーバーレイ表示を解除する
                ((MainWindowVm)Application.Current.MainWindow.DataContext).OverlayVisiblity = false;
            }
        }

        #region CSV Output

        /// <summary>
        /// 受光波形グラフの画像からCSVデータを出力
        /// </summary>
        private void ExecuteWaveCSVOutputCommand()
        {
            try
            {
                // 処理中のオーバーレイ表示を行う
                ((MainWindowVm)Application.Current.MainWindow.DataContext).OverlayVisiblity = true;

                // 出力ファイル名
                var name = this.GetOutputFileName();

                // フィルター
                var filter = this.GetFilter(false);

                // CSV出力
                var saveFileDialog = new SaveFileDialog()
                {
                    Filter = filter,
                    FileName = name
                };

                var dialogResult = saveFileDialog.ShowDialog();
                if (dialogResult == false)
                {
                    return;
                }

                if (saveFileDialog.FileName == name)
                {
                    ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgFileSaveFailure, MessageTypes.Warning);  // ファイルの保存に失敗しました。
                    return;
                }

                // 結果と拡張子に応じて通知
                bool result = false;
                var graphs = new List<KeyValuePair<bool, HLGController>>();
                foreach (MultiMonitorItem a in this.Items)
                {
                    graphs.Add(new KeyValuePair<bool, HLGController>(a.IsGraphVisible, a.HlgController));
                }

                // The chosen extension picks the writer: exactly ".xlsx" goes to Excel output, and
                // any other extension goes to CSV.
                if (Path.GetExtension(saveFileDialog.FileName) == ".xlsx")
                {
                    result = this.MonitoringObject.OutputMultiRecievedValueExcelData(saveFileDialog.FileName);
                }
                else
                {
                    result = this.MonitoringObject.OutputMultiRecievedValueCsvData(saveFileDialog.FileName);
                }

                // A false result from the writer gets the same warning as an exception does.
                if (result == false)
                {
                    ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgFileSaveFailure, MessageTypes.Warning);  // ファイルの保存に失敗しました。
                }
            }
            catch (Exception e)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.Application, e.Message);
                ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgFileSaveFailure, MessageTypes.Warning);  // ファイルの保存に失敗しました。
            }
            finally
            {
                // 処理中のオーバーレイ表示を解除する
                ((MainWindowVm)Application.Current.MainWindow.DataContext).OverlayVisiblity = false;
            }
        }

        /// <summary>
        /// 受光波形グラフの画像からCSVデータを出力が可能かチェックする
        /// </summary>
        /// <returns>実行可否</returns>
        private bool CanExecuteWaveCSVOutputCommand()
        {
            // Enabled while at least one item is visible; callers raise CanExecuteChanged after
            // drops, deletes and visibility changes.
            return this.Items.FirstOrDefault(item => item.IsGraphVisible) != null;
        }

        /// <summary>
        /// 計測値グラフの画像からCSVデータを出力
        /// </summary>
        private void ExecuteMeasuredCSVOutputCommand()
        {
            try
            {
                // 処理中のオーバーレイ表示を行う
                ((MainWindowVm)Application.Current.MainWindow.DataContext).OverlayVisiblity = true;

                // 出力ファイル名
                var name = this.GetOutputFileName();

                // フィルター
                var filter = this.GetFilter(false);

                // CSV出力
                var saveFileDialog = new SaveFileDialog()
                {
                    Filter = filter,
                    FileName = name
                };

                var dialogResult = saveFileDialog.ShowDialog();
                if (dialogResult == false)
                {
                    return;
                }

                if (saveFileDialog.FileName == name)
                {
                    ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgFileSaveFailure, MessageTypes.Warning);  // ファイルの保存に失敗しました。
                    return;
                }

                // 結果と拡張子に応じて通知
                bool result = false;
                var graphs = new List<KeyValuePair<bool, HLGController>>();
                foreach (MultiMonitorItem a in this.Items)
                {
                    graphs.Add(new KeyValuePair<bool, HLGController>(a.IsGraphVisible, a.HlgController));
                }

                if (Path.GetExtension(saveFileDialog.FileName) == ".xlsx")
                {
                    result = this.MonitoringObject.OutputMultiMeasuredValueExcelData(saveFileDialog.FileName);
                }
                else
                {
                    result = this.MonitoringObject.OutputMultiMeasuredValueCSVData(saveFileDialog.FileName);
                }

                if (result == false)
                {
                    ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgFileSaveFailure, MessageTypes.Warning);  // ファイルの保存に失敗しました。
                }
            }
            catch (Exception e)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.Application, e.Message);
                ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgFileSaveFailure, MessageTypes.Warning);  // ファイルの保存に失敗しました。
            }
            finally
            {
                // 処理中のオーバーレイ表示を解除する
                ((MainWindowVm)Application.Current.MainWindow.DataContext).OverlayVisiblity = false;
            }
        }

        /// <summary>
        /// 計測値グラフの画像からCSVデータを出力が可能かチェックする
        /// </summary>
        /// <returns>実行可否</returns>
        private bool CanExecuteMeasuredCSVOutputCommand()
        {
            // Enabled in every state except Stop, because Stop has cleared the logged values.
            return this.currentState != StateFlag.Stop;
        }

        #endregion

        /// <summary>
        /// サンプリング周期で計測値のロギング
        /// </summary>
        /// <param name="sender">イベントの送信</param>
        /// <param name="e">イベント情報</param>
        private void MeasuredValueLoggingTimer_Elapsed(object sender, EventArgs e)
        {
            // Set from several parallel workers; any worker that sees DataMax turns it true, and
            // nothing sets it back within this tick.
            bool isDataMax = false;
            Parallel.ForEach(
                this.GetItemsSnapshot(),
                item =>
                {
                    // Locking each item keeps a tick from reading an item at the same time as
                    // another tick still working on it, since timer ticks can overlap.
                    lock (item)
                    {
                        if (item.IsGraphVisible == false)
                        {
                            return;
                        }

                        // Each tick reads one set of logged values per visible item; the returned
                        // status tells whether the buffer is full.
                        LoggingStatus status = item.HlgController.ReadLoggingValue();

                        // マルチの場合はデータの記録ステータスを読まない
                        item.HlgController.MultiLoggingReadIoIndicator();

                        switch (status)
                        {
                            // 計測値(最大値)まで記録
                            case LoggingStatus.DataMax:
                                // Only DataMax changes anything; Stop and other statuses let
                                // logging go on.
                                isDataMax = true;
                                break;
                            // 計測値(最大値)の記録を停止中
                            case LoggingStatus.Stop:
                                break;
                            default:
                                break;
                        }
                    }
                });

            // 計測値グラフを更新
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                // The measured graph is redrawn once per tick, after all items have been read.
                this.MeasuredValueGraphUpdate();
            }));

            // When any item's buffer is full, polling resumes and the state moves to
            // LoggingMaxPause, which stops the timer before the warning is shown.
            if (isDataMax)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    // 受光波形グラフの更新を再開する
                    PollingManager.Instance.IsEnabled = true;

                    // 状態を更新
                    this.UpdateState(StateFlag.LoggingMaxPause);

                    // 計測値(最大値)まで記録 するとメッセージ表示。
                    var vm = (MainWindowVm)Application.Current.MainWindow.DataContext;
                    // Shown on the UI thread inside the same Invoke, after the state change has
                    // already disabled restart.
                    vm.ShowMessageDialog(Resources.MsgHLGLoggingBufferFull, MessageTypes.Warning);
                }));
            }
        }

        /// <summary>
        /// 受光波形グラフのスライダーが開始した際の処理
        /// </summary>
        private void ExecuteStartSliderDragCommand()
        {
            // HlgController stays null until a start command has run with a visible item, so drags
            // before that do nothing.
            if (this.HlgController != null)
            {
                this.HlgController.MeasuredValueGraphStartSliderDrag();
            }
        }

        /// <summary>
        /// 受光波形グラフのスライダーのドラッグが完了した際のコマンド実行
        /// </summary>
        private void ExecuteCompletedSliderDragCommand()
        {
            if (this.HlgController != null)
            {
                this.HlgController.MeasuredValueGraphCompletedSliderDrag();
            }
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Itemsのスナップショット。追加と削除と同じロックの中で取るので、バックグラウンドの読み手が途中の状態を見ない
        /// </summary>
        private MultiMonitorItem[] GetItemsSnapshot()
        {
            // The copy is taken under the same lock as additions and removals, and callers then
            // iterate the array without holding the lock.
            lock (this.monitorLock)
            {
                return this.Items.ToArray();
            }
        }

        /// <summary>
        /// 画面状態の更新
        /// </summary>
        /// <param name="newState">新しい状態</param>
        private void UpdateState(StateFlag newState)
        {
            // Setting the current state again is ignored, so no timer call and no notification
            // happen; ExitPage's UpdateState(Stop) is a no-op when already stopped.
            if (this.currentState == newState)
            {
                return;
            }

            switch (newState)
            {
                case StateFlag.Stop:
                    // Stop stops the timer and hides the logging mask, which enables the guide and
                    // graph switcher again.
                    this.measuredValueLoggingTimer.Stop();
                    this.IsVisibleLoggingMask = false;
                    break;

                case StateFlag.Logging:
                    this.IsVisibleLoggingMask = true;
                    // The mask is shown before the timer starts, so the UI is locked before the
                    // first tick can arrive.
                    this.measuredValueLoggingTimer.Start();
                    break;

                case StateFlag.LoggingPause:
                    this.IsVisibleLoggingMask = true;
                    // Both paused states keep the mask and stop the timer; they differ only in the
                    // buttons StateProperties enables.
                    this.measuredValueLoggingTimer.Stop();
                    break;

                case StateFlag.LoggingMaxPause:
                    this.IsVisibleLoggingMask = true;
                    this.measuredValueLoggingTimer.Stop();
                    break;

                default:
                    // Invalid value used.
                    newState = StateFlag.Stop;
                    // An undefined state value is stored as Stop, so currentState always holds one
                    // of the four defined states.
                    this.measuredValueLoggingTimer.Stop();
                    this.IsVisibleLoggingMask = false;
                    break;
            }

            // The state is stored before the commands are refreshed, because every CanExecute
            // method reads currentState.
            this.currentState = newState;

            // Reflesh start, stop, pause button status
            this.MeasuredValueGraphStartCommand.RaiseCanExecuteChanged();
            // All five state-driven commands are refreshed on each change, because StateProperties
            // may flip any of them.
            this.MeasuredValueGraphReStartCommand.RaiseCanExecuteChanged();
            this.MeasuredValueGraphPauseCommand.RaiseCanExecuteChanged();
            this.MeasuredValueGraphStopCommand.RaiseCanExecuteChanged();
            this.MeasuredValueGraphCSVOutputCommand.RaiseCanExecuteChanged();
            
            // The visibility properties are derived from currentState and have no setters, so they
            // are raised by hand here.
            this.OnPropertyChanged(() => this.IsStopLogging);
            this.OnPropertyChanged(() => this.IsSamplingCycleEnabled);
            this.OnPropertyChanged(() => this.IsStartButtonVisible);
            this.OnPropertyChanged(() => this.IsReStartButtonVisible);
            this.OnPropertyChanged(() => this.IsPauseButtonVisible);
        }

        /// <summary>
        /// 出力ファイル名取得
        /// </summary>
        /// <returns>ファイル名</returns>
        private string GetOutputFileName()
        {
            // Builds "HL-G2_" followed by the current date and time in the user's short patterns,
            // with all separators and whitespace removed.
            DateTime now = DateTime.Now;

            string name = string.Empty;
            name += "HL-G2_";
            // Only the culture's date and time separators are removed, so other pattern characters
            // stay: a 9:05 time with pattern "HH:mm" becomes "0905".
            name += now.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace(CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator, string.Empty);
            name += now.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern).Replace(CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator, string.Empty);

            // Removes the spaces left by patterns such as a time with an AM/PM designator, so the
            // name contains no whitespace.
            name = Regex.Replace(name, @"\s", string.Empty);

            return name;
        }

        /// <summary>
        /// ダイアログ保存フィルター取得
        /// </summary>
        /// <param name="isMacroBook">マクロ有(xlsm)か エクセル(xlsx)指定</param>
        /// <returns>フィルター</returns>
        private string GetFilter(bool isMacroBook = true)
        {
            // Callers on this page pass false, so their dialogs offer XLSX and CSV, which matches
            // the ".xlsx" check in the export commands.
            if (isMacroBook)
            {
                return Resources.OtherFileDialogXLSMFilter + "|" + Resources.OtherFileDialogCSVFilter;
            }
            else
            {
                return Resources.OtherFileDialogXLSXFilter + "|" + Resources.OtherFileDialogCSVFilter;
            }
        }
        #endregion

        #region Private Member

        /// <summary>
        /// 画面状態フラグ
        /// </summary>
        private enum StateFlag
        {
            /// <summary>
            /// Stop is 0, which is also the enum's default value.
            /// </summary>
            Stop = 0,
            /// <summary>
            /// 計測中
            /// </summary>
            Logging,
            /// <summary>
            /// 計測一時停止中
            /// </summary>
            LoggingPause,
            /// <summary>
            /// 計測(最大値)一時停止中
            /// </summary>
            LoggingMaxPause
        }

        /// <summary>
        /// 画面状態に応じたプロパティ情報
        /// </summary>
        private struct StateProperties
        {
            /// <summary>
            /// The button flags and the sampling cycle flag are all read only through FromState.
            /// </summary>
            public bool PauseButtonEnabled { get; private set; }

            public bool StopButtonEnabled { get; private set; }

            public bool StartButtonEnabled { get; private set; }

            public bool ReStartButtonEnabled { get; private set; }

            public bool SamplingCycleEnabled { get; private set; }

            public static StateProperties FromState(StateFlag state)
            {
                // Starts from the struct default, so every flag is false until a case below sets
                // it.
                StateProperties p = new StateProperties();
                switch (state)
                {
                    case StateFlag.Stop:
                        p.StopButtonEnabled = false;
                        p.PauseButtonEnabled = false;
                        p.ReStartButtonEnabled = false;
                        p.StartButtonEnabled = true;
                        p.SamplingCycleEnabled = true;
                        break;
                    case StateFlag.Logging:
                        // While logging, only pause is enabled, so both stop and start are reached
                        // through a pause or a stop.
                        p.StopButtonEnabled = false;
                        p.PauseButtonEnabled = true;
                        p.ReStartButtonEnabled = false;
                        p.StartButtonEnabled = false;
                        p.SamplingCycleEnabled = false;
                        break;
                    case StateFlag.LoggingPause:
                        p.StopButtonEnabled = true;
                        p.PauseButtonEnabled = false;
                        p.ReStartButtonEnabled = true;
                        p.StartButtonEnabled = false;
                        p.SamplingCycleEnabled = false;
                        break;
                    case StateFlag.LoggingMaxPause:
                        p.StopButtonEnabled = true;
                        p.PauseButtonEnabled = false;
                        p.ReStartButtonEnabled = false;
                        p.StartButtonEnabled = false;
                        p.SamplingCycleEnabled = false;
                        break;

                    // Any other value returns all flags false, which disables every button.
                    default:
                        break;
                }

                return p;
            }
        }
        #endregion

        #region Private Members

        /// <summary>
        /// 計測値グラフロギングタイマー
        /// </summary>
        private Timer measuredValueLoggingTimer;

        /// <summary>
        /// ズーム上限の注意書きを表示するかどうか。
        /// </summary>
        private bool isVisibleZoomLimit;

        /// <summary>
        /// 現在の画面状態
        /// </summary>
        private StateFlag currentState = StateFlag.Stop;

        /// <summary>
        /// ボタンを連続でクリックする対策用のフラグ
        /// </summary>
        private bool isButtonClicked = false;

        /// <summary>
        /// 受光波形グラフ画像出力中状態フラグ
        /// </summary>
        private bool isImageOutputting;

        /// <summary>
        /// マルチ内のロック機構管理オブジェクト
        /// </summary>
        private readonly object monitorLock = new object();

        /// <summary>
        /// Holds the controller chosen by the start command; the slider drag commands act only on
        /// this one controller.
        /// </summary>
        private HLGController hlgController;

        /// <summary>
        /// 出力ボタンの有効無効
        /// </summary>
        private bool isEnabledForImageOutput = true;
        #endregion
    }
    #endregion
}
