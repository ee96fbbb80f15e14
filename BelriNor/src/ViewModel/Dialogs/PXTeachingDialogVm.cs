/*
 * Drives a dialog that teaches three polygon areas from live sensor readings. After EnterDialog, a
 * timer asks the controller for current view data every 200 ms and republishes it on the UI thread
 * as CurrentViewData. A slow polling handler closes the dialog if the connection drops. The Make
 * command snapshots that data and converts it with PXPoint.PolarConverterForTeaching into
 * baseData. It then scales each radius by the three slider percentages into ZoneGraphData, and the
 * Area1–Area3 setters rescale from the same baseData. Adopt writes the three series into the zone
 * set as polygon areas and closes; ExitDialog detaches the timer and polling.
 */
using static Solriro.Types.ConetEnums;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using SolveRex;
using SolveRex.ViewModel;
using BelriNor.Drivers.PX.Commnad;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// PX ティーチングダイアログのビューモデル。
    /// </summary>
    public class PXTeachingDialogVm : ViewModelBase, IDialogVm
    {
        /// <summary>
        /// 受光部コントローラ。
        /// </summary>
        private readonly PXController controller;

        /// <summary>
        /// ターゲットゾーンセット設定。
        /// </summary>
        private readonly PXZoneSetSetting teachingZone;

        /// <summary>
        /// 測定画面の更新タイマ。
        /// </summary>
        private readonly Timer measureGraphUpdateTimer;

        /// <summary>
        /// 測定画面の更新周期（ms）。
        /// </summary>
        private readonly int normalCycle = 200;

        /// <summary>
        /// タイマ本体処理中フラグ。
        /// </summary>
        private bool isTimerEventExecuting;

        /// <summary>
        /// ボタンがクリックされたか。
        /// </summary>
        private bool isButtonClicked;

        /// <summary>
        /// ティーチング中のエリアの中心からの距離 (エリア設定値）。
        /// </summary>
        private int area1 = 50;

        /// <summary>
        /// ティーチング中のエリアの中心からの距離 (警告エリア設定値）。
        /// </summary>
        private int area2 = 70;

        /// <summary>
        /// ティーチング中のエリアの中心からの距離 (安全エリア設定値）。
        /// </summary>
        private int area3 = 90;

        /// <summary>
        /// 基準データを格納する（ティーチング実行時に現在の値で更新する）。
        /// </summary>
        private ObservableCollection<PXPoint> baseData = new ObservableCollection<PXPoint>();

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="zone">ターゲットゾーンセット設定</param>
        public PXTeachingDialogVm(PXZoneSetSetting zone)
            : base()
        {
            // Make and Cancel have no can-execute check; Adopt is gated by CanExecuteAdoptCommand,
            // which only turns true once Make has assigned ViewData.
            this.MakeCommand = new DelegateCommand(this.ExecuteMakeCommand);
            this.AdoptCommand = new DelegateCommand(this.ExecuteAdoptCommand, this.CanExecuteAdoptCommand);
            this.CancelCommand = new DelegateCommand(this.ExecuteCancelCommand);

            // The explicit cast throws InvalidCastException when the selected device is not a
            // PXController; the controller captured here is read by every angle property, every
            // timer tick and the polling handler.
            this.controller = (PXController)AppManager.Instance.SelectedDevice;
            this.teachingZone = zone;

            // ダイアログに表示しているエリア情報のストレージの初期化
            for (int i = 0; i < 3; i++)
            {
                // Slots 0, 1 and 2 belong to Area1, Area2 and Area3; the arrays start with null
                // elements, and the slider setters and Make index into them, so both must be
                // filled here before any of those run.
                this.ZoneGraphData[i] = new ObservableCollection<PXPoint>();
                this.ZoneGraphDataItems[i] = new List<PXPoint>();
            }

            // ティーチング対象外エリア
            this.UndetectAreaSeries.Add(new PXPoint(0, 0, 0, 0));
            // The excluded series starts at the origin, runs through 81 points whose fourth and
            // fifth arguments (the positions the Area setters use for R and Th) are the 4000 cap
            // and an angle stepping from -40 to 40, and ends at the origin again so the outline
            // closes at the centre.
            for (int i = -40; i <= 40; i++)
            {
                this.UndetectAreaSeries.Add(new PXPoint(0, 0, 0, 4000d, i, 0));
            }

            this.UndetectAreaSeries.Add(new PXPoint(0, 0, 0, 0));

            // 測定画面の更新タイマ
            this.measureGraphUpdateTimer = new Timer(this.normalCycle);
            // Elapsed is raised on a thread-pool thread, which is why the handler marshals its UI
            // update through the Dispatcher; the timer is only created here and is started by
            // EnterDialog.
            this.measureGraphUpdateTimer.Elapsed += this.MeasureGraphUpdateTimer_Elapsed;
        }
        #endregion

        #region コマンド移譲プロパティ
        /// <summary>
        /// ダイアログ閉処理の実装を格納するプロパティ。
        /// </summary>
        public Action CloseDialogWindow { get; set; }
        #endregion

        #region ダイアログ表示移譲要求プロパティ
        /// <summary>
        /// EventDialog表示移譲要求プロパティ。
        /// </summary>
        public Func<string, MessageDialog.MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        /// <summary>
        /// WarningDialog表示移譲要求プロパティ。
        /// </summary>
        public Func<string, MessageDialog.MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }
        #endregion

        #region スプラッシュ画面表示・終了移譲要求プロパティ
        /// <summary>
        /// SplashWindow表示要求プロパティ。
        /// 表示するMessageとTaskの非同期処理の本体をデリゲート渡し。
        /// </summary>
        public Action<string, Action> ShowSplash { get; set; }

        /// <summary>
        /// SplashWindow終了移譲プロパティ。
        /// </summary>
        public Action CloseSplash { get; set; }

        /// <summary>
        /// SplashWindow表示中処理終了待ちのためのTask<>返却メソッドのデリゲート。
        /// </summary>
        public Func<Task> WaitSplash { get; set; }
        #endregion

        #region ダイアログ登録要求プロパティ
        /// <summary>
        /// ダイアログの表示の登録
        /// MainWindowVM.ShowPopUpで、CurrentDialogへ登録。
        /// ダイアログを閉じる際はCommanderから、MainWindowVM.HidePopUpを呼んで開放する。
        /// </summary>
        public Action<IDialogVm> ShowDialogWindow { get; set; }
        #endregion

        #region グラフ表示用プロパティ
        /// <summary>
        /// 現在の測定データ（表示用）。
        /// </summary>
        public ObservableCollection<PXPoint> CurrentViewData { get; private set; } = new ObservableCollection<PXPoint>();

        /// <summary>
        /// 現在の測定データの取得先リスト。
        /// </summary>
        public List<PXPoint> CurrentViewDataItems { get; set; } = new List<PXPoint>();

        /// <summary>
        /// ティーチング設定予定値用ストレージ。
        /// </summary>
        public ObservableCollection<PXPoint>[] ZoneGraphData { get; set; } = new ObservableCollection<PXPoint>[3];

        /// <summary>
        /// ティーチング設定予定値用ストレージ。
        /// </summary>
        public List<PXPoint>[] ZoneGraphDataItems { get; set; } = new List<PXPoint>[3];

        /// <summary>
        /// ティーチング対象外範囲用ストレージ。
        /// </summary>
        public ObservableCollection<PXPoint> UndetectAreaSeries { get; set; } = new ObservableCollection<PXPoint>();
        #endregion

        #region プロパティ
        #region 軸メモリにつける記号
        /// <summary>
        /// 軸メモリにつける記号（ラベルフォーマット）。
        /// </summary>
        public Func<double, string> LabelFormatter { get; } = val => $"{val * 180 / Math.PI}°";

        /// <summary>
        /// ティーチング用に取得したフィールドデータ。
        /// </summary>
        public ObservableCollection<PXPoint> ViewData { get; set; }
        #endregion

        #region グラフ表示設定値
        /// <summary>
        /// グリッド線の線色。
        /// </summary>
        public Color GridLineColor { get; } = Color.FromArgb(0x40, 0xA0, 0xA0, 0xA0);

        /// <summary>
        /// ティーチング対象外エリアの色。
        /// </summary>
        public Color UndetectAreaColor { get; } = Color.FromArgb(0xFF, 0x80, 0x80, 0x80);

        /// <summary>
        /// メジャーの間隔（360/8度）。
        /// </summary>
        public double MajorStep { get; } = Math.PI * 2d / 8d;

        /// <summary>
        /// マイナーの間隔（360/32度）。
        /// </summary>
        public double MinorStep { get; } = Math.PI * 2d / 32d;

        /// <summary>
        /// 終了角（360度）。
        /// </summary>
        public double MaxAngle { get; } = Math.PI * 2d;

        /// <summary>
        /// 開始角（0度）。
        /// </summary>
        public double MinAngle { get; } = 0d;
        #endregion

        /// <summary>
        /// 通信エラー有無。
        /// </summary>
        public bool IsComError { get; private set; }

        /// <summary>
        /// 設置角度による開始角の値を取得する。
        /// </summary>
        public double StartAngle
        {
            get
            {
                // Both orientations span exactly 360: with MountAngle 30 a normal mount gives 600
                // to 240 and an upside-down mount gives 300 to 660, so flipping the mount reverses
                // which end is larger while mirroring the offset; EndAngle follows the same rule.
                if (!this.controller.DisplaySettings.IsUpsideDown)
                {
                    return 630 - this.controller.DisplaySettings.MountAngle;
                }
                else
                {
                    return 270 + this.controller.DisplaySettings.MountAngle;
                }
            }
        }

        /// <summary>
        /// 設置角度による終了角の値を取得する。
        /// </summary>
        public double EndAngle
        {
            get
            {
                if (!this.controller.DisplaySettings.IsUpsideDown)
                {
                    return 270 - this.controller.DisplaySettings.MountAngle;
                }
                else
                {
                    return 630 + this.controller.DisplaySettings.MountAngle;
                }
            }
        }

        /// <summary>
        /// 通常向きの設定のレーダーの座標を指定する（正面図は90°の向き）。
        /// </summary>
        public int StartPosition
        {
            get
            {
                // StartPosition and EndPosition always return complementary values, 0 and 1 for a
                // normal mount and swapped when upside down, matching the swap of StartAngle and
                // EndAngle.
                if (!this.controller.DisplaySettings.IsUpsideDown)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// 上下逆さ向きの設定のレーダーの座標を指定する（正面図は90°の向き）。
        /// </summary>
        public int EndPosition
        {
            get
            {
                if (!this.controller.DisplaySettings.IsUpsideDown)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        #region Commandプロパティ
        /// <summary>
        /// 作成ボタン押下コマンドバインド先。
        /// </summary>
        public DelegateCommand MakeCommand { get; set; }

        /// <summary>
        /// 採用ボタン押下コマンドバインド先。
        /// </summary>
        public DelegateCommand AdoptCommand { get; set; }

        /// <summary>
        /// キャンセルボタン押下コマンドバインド先。
        /// </summary>
        public DelegateCommand CancelCommand { get; set; }
        #endregion

        /// <summary>
        /// スライドスイッチ#1バインド用プロパティ（ティーチング中のエリアの中心からの距離 - エリア設定値 50%）。
        /// </summary>
        public int Area1
        {
            get
            {
                return this.area1;
            }
            set
            {
                // Rebuilding happens only on an actual change and always from baseData, which
                // stays empty until Make has run, so moving the slider before Make only stores the
                // percentage; the series is cleared and refilled in place, so the chart sees it
                // through collection change events rather than a property notification.
                if (this.area1 != value)
                {
                    this.area1 = value;

                    this.ZoneGraphData[0].Clear();
                    foreach (var item in this.baseData)
                    {
                        // Example: a base radius of 3000 at 50 percent gives 1500, while 6000 at
                        // 90 percent gives 5400 and is clamped to 4000; unlike Make, the scaled
                        // radius keeps its fraction and Th0 is copied from the base point.
                        this.ZoneGraphData[0].Add(new PXPoint(0, 0, item.Index,
                                (item.R * this.area1 / 100d) < 4000d ? (item.R * this.area1 / 100d) : 4000d,
                                item.Th,
                                item.Th0));
                    }
                }
            }
        }

        /// <summary>
        /// スライドスイッチ#2バインド用プロパティ（ティーチング中のエリアの中心からの距離 - 警告エリア設定値 70%）。
        /// </summary>
        public int Area2
        {
            get
            {
                return this.area2;
            }
            set
            {
                if (this.area2 != value)
                {
                    // Same rebuild as Area1, applied to slot 1 with the area2 percentage.
                    this.area2 = value;

                    this.ZoneGraphData[1].Clear();
                    foreach (var item in this.baseData)
                    {
                        this.ZoneGraphData[1].Add(new PXPoint(0, 0, item.Index,
                                (item.R * this.area2 / 100d) < 4000d ? (item.R * this.area2 / 100d) : 4000d,
                                item.Th,
                                item.Th0));
                    }
                }
            }
        }

        /// <summary>
        /// スライドスイッチ#3バインド用プロパティ（ティーチング中のエリアの中心からの距離 - 安全エリア設定値 90%）。
        /// </summary>
        public int Area3
        {
            get
            {
                return this.area3;
            }
            set
            {
                if (this.area3 != value)
                {
                    // Same rebuild as Area1, applied to slot 2 with the area3 percentage.
                    this.area3 = value;

                    this.ZoneGraphData[2].Clear();
                    foreach (var item in this.baseData)
                    {
                        this.ZoneGraphData[2].Add(new PXPoint(0, 0, item.Index,
                                (item.R * this.area3 / 100d) < 4000d ? (item.R * this.area3 / 100d) : 4000d,
                                item.Th,
                                item.Th0));
                    }
                }
            }
        }

        /// <summary>
        /// キャンセルしたか。
        /// </summary>
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// 採用したか。
        /// </summary>
        public bool IsAdopted { get; private set; }
        #endregion

        #region ダイアログイベントハンドラ
        /// <summary>
        /// ダイアログが表示された際の動作。
        /// </summary>
        public void EnterDialog()
        {
            // ポーリング処理に登録
            PollingManager.Instance.EventSlow += this.ErrorPollingHander;
            // The polling handler is attached before the timer starts; ExitDialog must undo both,
            // otherwise PollingManager.Instance keeps calling ErrorPollingHander on this instance.
            this.measureGraphUpdateTimer.Start();
        }

        /// <summary>
        /// ダイアログが閉じられる際の動作。
        /// </summary>
        public void ExitDialog()
        {
            // ポーリング処理から解除
            PollingManager.Instance.EventSlow -= this.ErrorPollingHander;
            // Stopping here halts further reads of the controller for this dialog.
            this.measureGraphUpdateTimer.Stop();
        }

        /// <summary>
        /// 選択デバイスが変更された際の動作。
        /// </summary>
        public void SelectedDeviceChanged()
        {
            // Nothing is re-bound: controller was captured in the constructor and is kept for the
            // dialog's whole life.
            ConetLog.Print(LogLevels.Info, LogTypes.MethodCall, "本ダイアログ表示中に選択デバイスは変更されない。");
        }
        #endregion

        #region タイマイベントハンドラ
        /// <summary>
        /// 本ダイアログ起動中に周期的に実行されるタイマイベントハンドラ。
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">引数</param>
        private void MeasureGraphUpdateTimer_Elapsed(object sender, EventArgs e)
        {
            // A tick already dispatched when Stop ran can still arrive; checking Enabled discards
            // it.
            if (!this.measureGraphUpdateTimer.Enabled)
            {
                return;
            }

            // 1つ前のイベントが処理中なら、何もしない。
            if (this.isTimerEventExecuting && !this.controller.ConnectionType.HasFlag(ConnectionTypes.Mock))
            {
                // An overlapping tick is skipped and the flag cleared, so the following tick
                // proceeds regardless; with a Mock connection the overlap check is bypassed and
                // ticks may overlap.
                ConetLog.Print(LogLevels.Warning, LogTypes.MethodCall, "前回のタイマ処理が終わっていません。");
                this.isTimerEventExecuting = false;
                return;
            }

            // The flag spans the controller call and the whole Dispatcher.Invoke, which blocks
            // this thread until the UI work finishes.
            this.isTimerEventExecuting = true;

            // 現在のティーチングデータを取得する
            if (this.controller.TeachingGetViewData(this.CurrentViewDataItems))
            {
                // UIスレッドのDispatcherを介してプロパティ変更通知イベントを通知する
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Runs only when TeachingGetViewData reports success, otherwise the previous
                    // CurrentViewData stays shown; a new collection is built from the list and the
                    // property announced, so the binding receives the whole new data set at once.
                    this.CurrentViewData = new ObservableCollection<PXPoint>(this.CurrentViewDataItems);

                    // プロパティ変更通知イベントを呼び出して通知する
                    this.OnPropertyChanged(() => this.CurrentViewData);
                });
            }

            this.isTimerEventExecuting = false;
        }
        #endregion

        #region Commandプロパティ終端ハンドラ
        /// <summary>
        /// 作成ボタン押下コマンド終端ハンドラ。
        /// </summary>
        private async void ExecuteMakeCommand()
        {
            // isButtonClicked is shared with Adopt, so a press of either button while the other is
            // still awaiting its background task is ignored.
            if (this.isButtonClicked)
            {
                return;
            }

            this.isButtonClicked = true;
            try
            {
                // Copying CurrentViewData freezes a snapshot, since the timer keeps replacing that
                // property every 200 ms.
                this.ViewData = new ObservableCollection<PXPoint>(this.CurrentViewData);

                // フィールドデータが0件の場合は、処理を中断する
                if (this.ViewData.Count == 0)
                {
                    // ViewData is left as an empty, non-null collection and Adopt is not
                    // re-evaluated; the finally block still releases the button guard.
                    return;
                }
                else
                {
                    // フィールドデータの終端と始端を繋げるので、フィールドデータの終端に始端と同じ値を追加する
                    this.ViewData.Add(this.ViewData[0]);
                }

                // ティーチング実行によって、エリア設定1～3値との比較するための基準データを抽出する
                Task t1 = Task.Run(() =>
                {
                    // グラフの描写データに終端値を追加する
                    this.baseData = PXPoint.PolarConverterForTeaching(this.ViewData);
                    // The polar result gets its first point appended again, the same closing step
                    // ViewData received before conversion (input A, B, C became A, B, C, A).
                    this.baseData.Add(this.baseData[0]);

                    // エリア設定1～3のティーチングエリア情報を生成する
                    this.ZoneGraphDataItems[0].Clear();
                    this.ZoneGraphDataItems[1].Clear();
                    this.ZoneGraphDataItems[2].Clear();

                    // Example with area1 50, area2 70, area3 90 and a base radius of 2000: the
                    // three points get 1000, 1400 and 1800; a radius of 5000 gives 2500, 3500 and
                    // 4500, the last clamped to 4000; fractions are truncated, so 1333.5 becomes
                    // 1333; Th0 is written as 0 and filled in by Adopt.
                    foreach (var item in this.baseData)
                    {
                        // エリア設定1値
                        this.ZoneGraphDataItems[0].Add(new PXPoint(0, 0, item.Index,
                                (item.R * this.area1 / 100d < 4000d) ? (int)(item.R * this.area1 / 100d) : 4000,
                                item.Th,
                                0));

                        // エリア設定2値
                        this.ZoneGraphDataItems[1].Add(new PXPoint(0, 0, item.Index,
                                (item.R * this.area2 / 100d < 4000d) ? (int)(item.R * this.area2 / 100d) : 4000,
                                item.Th,
                                0));

                        // エリア設定3値
                        this.ZoneGraphDataItems[2].Add(new PXPoint(0, 0, item.Index,
                                (item.R * this.area3 / 100d < 4000d) ? (int)(item.R * this.area3 / 100d) : 4000,
                                item.Th,
                                0));
                    }
                });

                // When the command is invoked on the UI thread, the code after the await resumes
                // there, where the bound collections are replaced.
                await Task.WhenAll(t1);

                for (int i = 0; i < 3; i++)
                {
                    // New instances replace the array elements, so later Area setter calls clear
                    // and refill these new collections.
                    this.ZoneGraphData[i] = new ObservableCollection<PXPoint>(this.ZoneGraphDataItems[i]);
                }

                // Replacing array elements raises no notification by itself, so the array property
                // is announced to refresh the bound series.
                this.OnPropertyChanged(() => this.ZoneGraphData);

                // プロパティ変更通知イベントを呼び出して通知する
                this.OnPropertyChanged(() => this.ViewData);
                // Re-checks CanExecuteAdoptCommand, now true because ViewData was assigned.
                this.AdoptCommand.RaiseCanExecuteChanged();
            }
            finally
            {
                this.isButtonClicked = false;
            }
        }

        /// <summary>
        /// 採用ボタン押下コマンド終端ハンドラ。
        /// </summary>
        private async void ExecuteAdoptCommand()
        {
            if (this.isButtonClicked)
            {
                return;
            }

            this.isButtonClicked = true;
            try
            {
                // 終端値除去と、設置角度値代入
                for (int i = 0; i < 3; i++)
                {
                    // Drops the last point, the one derived from the first point appended to
                    // baseData, leaving an open polygon; each series must be non-empty, since
                    // RemoveAt(-1) throws ArgumentOutOfRangeException.
                    this.ZoneGraphData[i].RemoveAt(this.ZoneGraphData[i].Count - 1);
                    foreach (var item in this.ZoneGraphData[i])
                    {
                        // Every point gets the current MountAngle as Th0, replacing the 0 written
                        // by Make or the value copied by an Area setter.
                        item.Th0 = this.controller.DisplaySettings.MountAngle;
                    }
                }

                Task t1 = Task.Run(() =>
                {
                    // ゾーンセット設定を更新
                    for (int i = 0; i < 3; i++)
                    {
                        // Each of the three areas is enabled and set to polygon mode with its
                        // teaching series as points, overwriting its previous mode and points.
                        this.teachingZone.AreaSettings[i].IsEnable = true;
                        this.teachingZone.AreaSettings[i].AreaSettingMode = AreaSettingModes.Polygon;
                        this.teachingZone.AreaSettings[i].DataPoints = this.ZoneGraphData[i];
                    }
                });

                await Task.WhenAll(t1);

                // 採用済みとしてダイアログを閉じる
                this.IsAdopted = true;
                // IsAdopted is set before closing so the caller can read the outcome afterwards;
                // CloseDialogWindow must be assigned or this throws NullReferenceException.
                this.CloseDialogWindow();
            }
            finally
            {
                this.isButtonClicked = false;
            }
        }

        /// <summary>
        /// 採用ボタン操作可否の判定　×：create未実行（焦点対象レーダーのゾーンセットエリアデータが0件）。
        /// ViewDataがnullでなければtrueを返す。
        /// </summary>
        /// <returns>操作可否</returns>
        private bool CanExecuteAdoptCommand()
        {
            // Only checks that Make has assigned ViewData, which also happens when Make found no
            // field data.
            return this.ViewData != null;
        }

        /// <summary>
        /// キャンセルボタン押下コマンド終端ハンドラ。
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // キャンセル済みとしてダイアログを閉じる
            this.IsCanceled = true;
            // IsCanceled is set before closing so the caller can tell this path from Adopt.
            this.CloseDialogWindow();
        }
        #endregion

        #region ポーリング処理
        /// <summary>
        /// ポーリング処理本体。
        /// 通信異常を検知したら、本ダイアログを閉じる。
        /// </summary>
        /// <param name="o">送信者</param>
        /// <param name="pollingEventArgs">イベント引数 : 未使用</param>
        private void ErrorPollingHander(object o, PollingEventArgs pollingEventArgs)
        {
            // 通信エラーを検知したときの動作
            if (this.controller.ConnectionState != ConnectionStatus.Connected)
            {
                // Invoke runs the message and the close on the UI thread and blocks the polling
                // thread until that delegate finishes.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    this.ShowMessageDialog(Resources.MsgTeachingDialogError, MessageDialog.MessageTypes.Error);

                    // 通信エラー有りとして本ダイアログを閉じる
                    this.IsComError = true;
                    // IsComError marks the third way this dialog closes, alongside IsAdopted and
                    // IsCanceled.
                    this.CloseDialogWindow();
                });
            }
        }
        #endregion
    }
}
