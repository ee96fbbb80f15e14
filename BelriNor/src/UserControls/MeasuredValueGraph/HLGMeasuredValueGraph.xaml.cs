/*
 * A WPF user control that plots HLG logging data on an OxyPlot chart: the measured values, HIGH
 * and LOW setting lines, hysteresis-adjusted lines, bank labels and separators, and coloured
 * background spans. Init rebuilds everything from the controller's current settings and runs
 * whenever LoggingItems is replaced or emptied. LoggingItemsOnCollectionChanged then turns each
 * new log item into step points, kept in private full-history lists. Those lists are copied into
 * the public *ForGraph lists and clipped to the controller's visible X range, both after new items
 * arrive and when the slider moves. A view-model event adds or extends rectangle annotations that
 * colour error/alarm and not-acquired periods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AldaTia.Utilities.Attributes;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.ViewModel.Pages;
using OxyPlot;
using OxyPlot.Wpf;
using SolveRex.CustomControls;
using SolveRex.ViewModel;

namespace BelriNor.UserControls.MeasuredValueGraph
{
    /// <summary>
    /// Interaction logic for HLGMeasuredValueGraph.xaml
    /// </summary>
    public partial class HLGMeasuredValueGraph : UserControl
    {
        /// <summary>
        /// Number of log items already turned into threshold points. It is also the index of the
        /// next item to process, so each collection change handles only the items appended since
        /// the last call.
        /// </summary>
        private int showCount = 0;
        /// <summary>
        /// X distance between two consecutive log items, set in Init from the app's sampling cycle
        /// divided by 1000. For example, a sampling cycle of 50 gives 0.05, so item 20 is drawn at
        /// X = 1.0.
        /// </summary>
        private double magnification;
        /// <summary>
        /// The prev* fields hold the last applied bank, HIGH, LOW and hysteresis values. An item
        /// whose field is NaN falls back to them, and a change against them starts a new step in
        /// the lines.
        /// </summary>
        private double prevBankNumber;
        private double prevHighValue;
        private double prevLowValue;
        private double prevHysteresis;
        /// <summary>
        /// Right end of the threshold lines. It starts at the controller's AxisXMax in Init and
        /// grows by one magnification step per processed item, so the lines always reach one step
        /// past the newest sample.
        /// </summary>
        private double maxX;

        /// <summary>
        /// 背景色警報用表示色
        /// </summary>
        private readonly Color errorOrAlarmBackgroundColor = (Color)Application.Current.FindResource("ColorGraphAreaMeasureError");
        /// <summary>
        /// 背景色データ未確定用表示色
        /// </summary>
        private readonly Color notAquiredBackgroundColor = (Color)Application.Current.FindResource("ColorGraphAreaIndefinite");

        #region Dependency Properties
        /// <summary>
        /// HLG Controller
        /// </summary>
        public static readonly DependencyProperty HlgControllerProperty =
            DependencyProperty.Register("HlgController", typeof(HLGController), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Logging Items
        /// </summary>
        public static readonly DependencyProperty LoggingItemsProperty =
            DependencyProperty.Register("LoggingItems", typeof(ObservableCollection<MeasuredValueLoggingData>), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(null, OnLoggingUpdated));

        /// <summary>
        /// Graph Image Output Command Property
        /// </summary>
        public static readonly DependencyProperty ImageOutputCommandProperty =
            DependencyProperty.Register("ImageOutputCommand", typeof(DelegateCommand), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Graph CSV Output Command Property
        /// </summary>
        public static readonly DependencyProperty CSVOutputCommandProperty =
            DependencyProperty.Register("CSVOutputCommand", typeof(DelegateCommand), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// 時間軸搬送ドラッグ開始
        /// </summary>
        public static readonly DependencyProperty StartSliderDragCommandProperty =
            DependencyProperty.Register("StartSliderDragCommand", typeof(DelegateCommand), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// 時間軸搬送ドラッグ完了
        /// </summary>
        public static readonly DependencyProperty CompletedSliderDragCommandProperty =
            DependencyProperty.Register("CompletedSliderDragCommand", typeof(DelegateCommand), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// 本体計測記録開始
        /// </summary>
        public static readonly DependencyProperty StartCommandProperty =
            DependencyProperty.Register("StartCommand", typeof(DelegateCommand), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// 本体計測記録再開
        /// </summary>
        public static readonly DependencyProperty ReStartCommandProperty =
            DependencyProperty.Register("ReStartCommand", typeof(DelegateCommand), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// 本体計測記録終了
        /// </summary>
        public static readonly DependencyProperty StopCommandProperty =
            DependencyProperty.Register("StopCommand", typeof(DelegateCommand), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// 本体計測記録一時終了
        /// </summary>
        public static readonly DependencyProperty PauseCommandProperty =
            DependencyProperty.Register("PauseCommand", typeof(DelegateCommand), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// サンプリング周期
        /// </summary>
        public static readonly DependencyProperty SamplingCycleProperty =
            DependencyProperty.Register("SamplingCycle", typeof(int), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// サンプリング周期最大値
        /// </summary>
        public static readonly DependencyProperty SamplingCycleMaximumProperty =
             DependencyProperty.Register("SamplingCycleMaximum", typeof(int), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(0));
        /// <summary>
        /// サンプリング周期最小値
        /// </summary>
        public static readonly DependencyProperty SamplingCycleMinimumProperty =
             DependencyProperty.Register("SamplingCycleMinimum", typeof(int), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(0));
        /// <summary>
        /// サンプリング周期入力可否
        /// </summary>
        public static readonly DependencyProperty IsSamplingCycleEnabledProperty =
             DependencyProperty.Register("IsSamplingCycleEnabled", typeof(bool), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// サンプリング周期エラー状態
        /// </summary>
        public static readonly DependencyProperty IsSamplingCycleErrorProperty =
             DependencyProperty.Register("IsSamplingCycleError", typeof(bool), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// トリガー入力確認状態
        /// </summary>
        public static readonly DependencyProperty IsTriggerInputProperty =
            DependencyProperty.Register("IsTriggerInput", typeof(bool), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// 入力ボタンの表示
        /// </summary>
        public static readonly DependencyProperty IsInputButtonEnabledProperty =
            DependencyProperty.Register("IsInputButtonEnabled", typeof(bool), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// 入力ボタンのコマンド
        /// </summary>
        public static readonly DependencyProperty InputCommandProperty =
            DependencyProperty.Register("InputCommand", typeof(DelegateCommand), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// リセットのコマンド
        /// </summary>
        public static readonly DependencyProperty ResetCommandProperty =
            DependencyProperty.Register("ResetCommand", typeof(DelegateCommand), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// 計測値表示切替(HYSTERESIS)
        /// </summary>
        public static readonly DependencyProperty IsMeasuredValueVisibleProperty =
            DependencyProperty.Register("IsMeasuredValueVisible", typeof(bool), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// 計測値表示切替(Monitor Mask)
        /// </summary>
        public static readonly DependencyProperty IsVisibleMonitorMaskProperty =
            DependencyProperty.Register("IsVisibleMonitorMask", typeof(bool), typeof(HLGMeasuredValueGraph), new FrameworkPropertyMetadata(false));
        #endregion

        /// <summary>
        /// Full-history point lists for the setting lines, built up item by item. The public
        /// *ForGraph lists are refilled from these and then clipped, so these lists are never
        /// clipped themselves.
        /// </summary>
        private List<DataPoint> highValues = new List<DataPoint>();
        private List<DataPoint> lowValues = new List<DataPoint>();
        private List<DataPoint> hysteresisHighValues = new List<DataPoint>();
        private List<DataPoint> hysteresisLowValues = new List<DataPoint>();
        /// <summary>
        /// Every bank label and bank separator ever created, kept so the range filters can add them
        /// back to or remove them from the plot as the visible range moves.
        /// </summary>
        private List<TextAnnotation> bankTextAnnotations = new List<TextAnnotation>();
        private List<LineAnnotation> bankLineAnnotations = new List<LineAnnotation>();

        /// <summary>
        /// ゼロ線
        /// </summary>
        public List<DataPoint> ZeroLinesForGraph { get; private set; } = new List<DataPoint>();

        /// <summary>
        /// HIGH設定値グラフデータ
        /// </summary>
        public List<DataPoint> HighValuesForGraph { get; private set; } = new List<DataPoint>();

        /// <summary>
        /// LOW設定値グラフデータ
        /// </summary>
        public List<DataPoint> LowValuesForGraph { get; private set; } = new List<DataPoint>();

        /// <summary>
        /// HIGH設定値（ヒステリシス分反映）グラフデータ
        /// </summary>
        public List<DataPoint> HysteresisHighValuesForGraph { get; private set; } = new List<DataPoint>();

        /// <summary>
        /// LOW設定値（ヒステリシス分反映）グラフデータ
        /// </summary>
        public List<DataPoint> HysteresisLowValuesForGraph { get; private set; } = new List<DataPoint>();

        /// <summary>
        /// 計測値グラフデータ
        /// </summary>
        public List<DataPoint> MeasuredValuesForGraph { get; private set; } = new List<DataPoint>();

        /// <summary>
        /// The public *ForGraph lists are single instances that are only cleared and refilled,
        /// never replaced, so anything holding a reference to them sees the new contents after
        /// InvalidatePlot.
        /// </summary>
        public HLGMeasuredValueGraph()
        {
            InitializeComponent();
            // Bindings inside the grid resolve against this control's own properties. The
            // control's DataContext stays the outer view model, which UserControl_Loaded relies
            // on.
            this.mainGrid.DataContext = this;
        }

        /// <summary>
        /// 計測ログ
        /// </summary>
        public ObservableCollection<MeasuredValueLoggingData> LoggingItems
        {
            get { return (ObservableCollection<MeasuredValueLoggingData>)GetValue(LoggingItemsProperty); }
            set { SetValue(LoggingItemsProperty, value); }
        }

        /// <summary>
        /// HLG Controller
        /// </summary>
        public HLGController HlgController
        {
            get { return (HLGController)GetValue(HlgControllerProperty); }
            set { SetValue(HlgControllerProperty, value); }
        }

        /// <summary>
        /// 画像出力のコマンド
        /// </summary>
        public SolveRex.ViewModel.DelegateCommand ImageOutputCommand
        {
            get { return (SolveRex.ViewModel.DelegateCommand)GetValue(ImageOutputCommandProperty); }
            set { SetValue(ImageOutputCommandProperty, value); }
        }

        /// <summary>
        /// CSV出力のコマンド
        /// </summary>
        public SolveRex.ViewModel.DelegateCommand CSVOutputCommand
        {
            get { return (SolveRex.ViewModel.DelegateCommand)GetValue(CSVOutputCommandProperty); }
            set { SetValue(CSVOutputCommandProperty, value); }
        }

        /// <summary>
        /// Start Slider Drag Command
        /// </summary>
        public DelegateCommand StartSliderDragCommand
        {
            get { return (DelegateCommand)GetValue(StartSliderDragCommandProperty); }
            set { SetValue(StartSliderDragCommandProperty, value); }
        }

        /// <summary>
        /// Completed Slider Drag Command
        /// </summary>
        public DelegateCommand CompletedSliderDragCommand
        {
            get { return (DelegateCommand)GetValue(CompletedSliderDragCommandProperty); }
            set { SetValue(CompletedSliderDragCommandProperty, value); }
        }

        /// <summary>
        /// Start Command
        /// </summary>
        public DelegateCommand StartCommand
        {
            get { return (DelegateCommand)GetValue(StartCommandProperty); }
            set { SetValue(StartCommandProperty, value); }
        }

        /// <summary>
        /// ReStart Command
        /// </summary>
        public DelegateCommand ReStartCommand
        {
            get { return (DelegateCommand)GetValue(ReStartCommandProperty); }
            set { SetValue(ReStartCommandProperty, value); }
        }

        /// <summary>
        /// Stop Command
        /// </summary>
        public DelegateCommand StopCommand
        {
            get { return (DelegateCommand)GetValue(StopCommandProperty); }
            set { SetValue(StopCommandProperty, value); }
        }

        /// <summary>
        /// Pause Command
        /// </summary>
        public DelegateCommand PauseCommand
        {
            get { return (DelegateCommand)GetValue(PauseCommandProperty); }
            set { SetValue(PauseCommandProperty, value); }
        }

        /// <summary>
        /// トリガー信号状態と次のモードを表示
        /// </summary>
        public bool IsTriggerInput
        {
            get { return (bool)GetValue(IsTriggerInputProperty); }
            set { SetValue(IsTriggerInputProperty, value); }
        }

        /// <summary>
        /// その他本体記録の入力ボタン表示切替
        /// </summary>
        public bool IsInputButtonEnabled
        {
            get { return (bool)GetValue(IsInputButtonEnabledProperty); }
            set { SetValue(IsInputButtonEnabledProperty, value); }
        }

        /// <summary>
        /// Input Command
        /// </summary>
        public DelegateCommand InputCommand
        {
            get { return (DelegateCommand)GetValue(InputCommandProperty); }
            set { SetValue(InputCommandProperty, value); }
        }

        /// <summary>
        /// Reset Command
        /// </summary>
        public DelegateCommand ResetCommand
        {
            get { return (DelegateCommand)GetValue(ResetCommandProperty); }
            set { SetValue(ResetCommandProperty, value); }
        }

        /// <summary>
        /// 計測値表示状態(ヒステリシス)
        /// </summary>
        public bool IsMeasuredValueVisible
        {
            get { return (bool)GetValue(IsMeasuredValueVisibleProperty); }
            set { SetValue(IsMeasuredValueVisibleProperty, value); }
        }

        /// <summary>
        /// サンプリング周期
        /// </summary>
        public int SamplingCycle
        {
            get { return (int)GetValue(SamplingCycleProperty); }
            set { SetValue(SamplingCycleProperty, value); }
        }

        /// <summary>
        /// サンプリング周期最大値
        /// </summary>
        public int SamplingCycleMaximum
        {
            get { return (int)GetValue(SamplingCycleMaximumProperty); }
            set { SetValue(SamplingCycleMaximumProperty, value); }
        }

        /// <summary>
        /// サンプリング周期最小値
        /// </summary>
        public int SamplingCycleMinimum
        {
            get { return (int)GetValue(SamplingCycleMinimumProperty); }
            set { SetValue(SamplingCycleMinimumProperty, value); }
        }

        /// <summary>
        /// サンプリング周期入力可否
        /// </summary>
        public bool IsSamplingCycleEnabled
        {
            get { return (bool)GetValue(IsSamplingCycleEnabledProperty); }
            set { SetValue(IsSamplingCycleEnabledProperty, value); }
        }

        /// <summary>
        /// サンプリング周期エラー発生
        /// </summary>
        public bool IsSamplingCycleError
        {
            get { return (bool)GetValue(IsSamplingCycleErrorProperty); }
            set { SetValue(IsSamplingCycleErrorProperty, value); }
        }

        /// <summary>
        /// 計測値表示状態表示(モニタマスク)
        /// </summary>
        public bool IsVisibleMonitorMask
        {
            get { return (bool)GetValue(IsVisibleMonitorMaskProperty); }
            set { SetValue(IsVisibleMonitorMaskProperty, value); }
        }

        /// <summary>
        /// サンプリング周期入力エラーポップアップテキスト
        /// </summary>
        public string SamplingCycleErrorPopupText
        {
            get { return Properties.Resources.ErrorPopupSamplingCycle; }
        }

        /// <summary>
        /// サンプリング周期ラベル用テキスト
        /// </summary>
        public string SamplingCycleLabel
        {
            get { return Properties.Resources.HLGOtherMeasuredValueTimeLineSamplingCycle; }
        }

        /// <summary>
        /// Property-changed callback for LoggingItems: replacing the collection resets the graph
        /// and subscribes to the new collection's changes.
        /// </summary>
        private static void OnLoggingUpdated(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            var graph = s as HLGMeasuredValueGraph;
            if (graph != null)
            {
                graph.Init();
            }
        }

        /// <summary>
        /// Forwards the slider drag start event args to the bound command. The command property
        /// must be set, because it is invoked without a null check.
        /// </summary>
        private void Slider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            System.Windows.Controls.Primitives.DragStartedEventArgs args = e;
            if (args != null)
            {
                StartSliderDragCommand.Execute(args);
            }
        }

        /// <summary>
        /// Counterpart of the drag-start handler: passes the completion event args to
        /// CompletedSliderDragCommand.
        /// </summary>
        private void Slider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            System.Windows.Controls.Primitives.DragCompletedEventArgs args = e;
            if (args != null)
            {
                CompletedSliderDragCommand.Execute(args);
            }
        }

        #region View Model

        /// <summary>
        /// View model captured on Loaded, kept so the background event can be unsubscribed on
        /// Unloaded.
        /// </summary>
        private ControllerMonitorTabPageVm vm;

        /// <summary>
        /// LoadedEventHandler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses the control's inherited DataContext, not mainGrid's. If it is not a
            // ControllerMonitorTabPageVm, no background colouring is hooked up.
            ControllerMonitorTabPageVm viewModel = this.DataContext as ControllerMonitorTabPageVm;
            if (viewModel != null)
            {
                vm = viewModel;
                vm.HLGMeasuredValueGraphBackgroundUpdated += EventMeasuredValueGraphBackgroundUpdated;
            }
        }

        /// <summary>
        /// UnloadedEventHandler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (vm != null)
            {
                // Pairs with the subscription in Loaded, so a reload does not attach the handler
                // twice.
                vm.HLGMeasuredValueGraphBackgroundUpdated -= EventMeasuredValueGraphBackgroundUpdated;
            }
        }

        /// <summary>
        /// アノテーションを更新するイベントハンドラ
        /// </summary>
        /// <param name="e"></param>
        private void EventMeasuredValueGraphBackgroundUpdated(AnnotationEventArgs e)
        {
            //対応する背景色
            Color annotationColor;
            // Only the error/alarm and not-acquired types draw anything; Normal and any other
            // value leave the plot unchanged.
            switch (e.BackgroundColorType)
            {
                case AnnotationEventArgs.ColorType.Normal:
                    return;
                case AnnotationEventArgs.ColorType.ErrorOrAlarm:
                    annotationColor = errorOrAlarmBackgroundColor;
                    break;
                case AnnotationEventArgs.ColorType.NotAcquired:
                    annotationColor = notAquiredBackgroundColor;
                    break;
                default:
                    return;
            }

            //グラフの種類が変わっているときは新しくアノテーションを追加
            //同じ場合は最後のアノテーションを延長
            if (e.LastBackgroundColorType != e.BackgroundColorType)
            {
                // A new coloured span starts at the event's X and covers its width. For example,
                // XPoint 5 and Width 0.1 give a rectangle from 5 to 5.1.
                var a = new RectangleAnnotation() { MinimumX = e.XPoint, MaximumX = e.XPoint + e.Width, Fill = annotationColor };
                oxyPlot.Annotations.Add(a);
            }
            else if (oxyPlot.Annotations.Count > 0)
            {
                // A run of the same colour type extends the most recent annotation by one more
                // width, so 5 to 5.1 becomes 5 to 5.2. This works only when the last annotation in
                // the plot is a rectangle; if a bank label or line was added after it, the cast
                // yields null and nothing is extended.
                RectangleAnnotation ra = oxyPlot.Annotations[oxyPlot.Annotations.Count - 1] as RectangleAnnotation;
                if (ra != null)
                {
                    ra.MaximumX += e.Width;
                }
            }
        }
        #endregion

        /// <summary>
        /// Resets the graph to the controller's current settings with no log items drawn. It runs
        /// when LoggingItems is replaced and when the collection becomes null or empty.
        /// </summary>
        private void Init()
        {
            if (LoggingItems != null)
            {
                // Removing before adding keeps exactly one subscription on this collection even
                // when Init runs repeatedly for the same instance.
                LoggingItems.CollectionChanged -= LoggingItemsOnCollectionChanged;
                LoggingItems.CollectionChanged += LoggingItemsOnCollectionChanged;
            }
            showCount = 0;
            // The sampling cycle is read again on every reset, so a changed cycle only affects
            // spacing after the next Init.
            magnification = AppManager.Instance.SamplingCycle / 1000d;

            MeasuredValuesForGraph.Clear();
            HighValuesForGraph.Clear();
            HysteresisHighValuesForGraph.Clear();
            LowValuesForGraph.Clear();
            HysteresisLowValuesForGraph.Clear();
            highValues.Clear();
            hysteresisHighValues.Clear();
            lowValues.Clear();
            hysteresisLowValues.Clear();
            bankTextAnnotations.Clear();
            bankLineAnnotations.Clear();
            // Clearing the plot's annotations also drops every background rectangle and bank
            // marker, so a reset starts with a blank background.
            oxyPlot.Annotations.Clear();

            if (HlgController != null)
            {
                // Pads the Y axis by half the HIGH-LOW gap on each side. For example, HIGH 10 and
                // LOW 4 give padding 3, an axis from 1 to 13.
                double extensionHighLow = (HlgController.Settings.HighValue - HlgController.Settings.LowValue) / 2;
                HlgController.MeasuredValueGraphAxisYMax = HlgController.Settings.HighValue + extensionHighLow;
                HlgController.MeasuredValueGraphAxisYMin = HlgController.Settings.LowValue - extensionHighLow;

                double graphAxisXMin = magnification;
                // Despite its name, this value is used as a vertical offset: one tenth of the Y
                // maximum. With Ymax 13 the bank label sits at Y = 13 − 1.3 × 1.5 = 11.05, one
                // step right of X = 0.
                double graphAxisXMax = HlgController.MeasuredValueGraphAxisYMax / 10d;
                TextAnnotation bankTextAnnotation = CreateBankTextAnnotation(
                    EnumDisplayNameBaseAttribute.GetLabel(HlgController.SelectedBank),
                    graphAxisXMin,
                    HlgController.MeasuredValueGraphAxisYMax - graphAxisXMax * 1.5);
                oxyPlot.Annotations.Add(bankTextAnnotation);
                bankTextAnnotations.Add(bankTextAnnotation);
                // Records the starting bank so the first log item with a different bank number
                // adds a separator.
                prevBankNumber = HlgController.BankNumber;

                // Each setting line starts as a flat two-point segment across the controller's
                // current X axis range.
                highValues.Add(new DataPoint(HlgController.AxisXMin, HlgController.Settings.HighValue));
                lowValues.Add(new DataPoint(HlgController.AxisXMin, HlgController.Settings.LowValue));
                highValues.Add(new DataPoint(HlgController.AxisXMax, HlgController.Settings.HighValue));
                lowValues.Add(new DataPoint(HlgController.AxisXMax, HlgController.Settings.LowValue));
                prevHighValue = HlgController.Settings.HighValue;
                prevLowValue = HlgController.Settings.LowValue;
                prevHysteresis = HlgController.Settings.Hysteresis;
                // Threshold growth in LoggingItemsOnCollectionChanged continues from the right end
                // of this initial segment.
                maxX = HlgController.AxisXMax;
                SetValues(HighValuesForGraph, highValues);
                SetValues(LowValuesForGraph, lowValues);
                // With zero or negative hysteresis, each hysteresis line gets a single undefined
                // point instead of a segment. This leaves the line empty but non-empty as a list,
                // which SliderValueChanged requires before it redraws.
                if (HlgController.Settings.Hysteresis > 0)
                {
                    hysteresisHighValues.Add(new DataPoint(HlgController.AxisXMin, HlgController.Settings.HighValue - HlgController.Settings.Hysteresis));
                    hysteresisLowValues.Add(new DataPoint(HlgController.AxisXMin, HlgController.Settings.LowValue + HlgController.Settings.Hysteresis));
                    hysteresisHighValues.Add(new DataPoint(HlgController.AxisXMax, HlgController.Settings.HighValue - HlgController.Settings.Hysteresis));
                    hysteresisLowValues.Add(new DataPoint(HlgController.AxisXMax, HlgController.Settings.LowValue + HlgController.Settings.Hysteresis));
                }
                else
                {
                    hysteresisHighValues.Add(DataPoint.Undefined);
                    hysteresisLowValues.Add(DataPoint.Undefined);
                }
                SetValues(HysteresisHighValuesForGraph, hysteresisHighValues);
                SetValues(HysteresisLowValuesForGraph, hysteresisLowValues);

                // The zero line spans the same X range as the setting lines until the first item
                // arrives, after which it spans the clipped visible range.
                ZeroLinesForGraph.Clear();
                ZeroLinesForGraph.Add(new DataPoint(HlgController.AxisXMin, 0));
                ZeroLinesForGraph.Add(new DataPoint(HlgController.AxisXMax, 0));
            }

            // Axes are reset so the plot rescales to the new Y range written to the controller,
            // and the plot reloads its data.
            this.oxyPlot.ActualModel.ResetAllAxes();
            this.oxyPlot.ActualModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Cuts a line back to before X so a new step can be drawn there. Points at X itself are
        /// removed too, so a repeated change at the same X replaces the earlier step.
        /// </summary>
        private void DeleteAfterBoundary(List<DataPoint> data, double x)
        {
            List<DataPoint> removedData = new List<DataPoint>();
            foreach (var point in data)
            {
                // Matches are collected first and removed afterwards because a List cannot be
                // modified while it is being enumerated.
                if (point.X >= x)
                {
                    removedData.Add(point);
                }
            }

            foreach (var point in removedData)
            {
                data.Remove(point);
            }
        }

        /// <summary>
        /// Thins the trailing flat run of a line so that only its first point, its next-to-last
        /// point and its last point remain. For example, Y values 5,3,3,3,3 lose only the middle 3
        /// and become 5,3,3,3. Without this, the per-item append at maxX would add one point per
        /// sample.
        /// </summary>
        private void DeleteAfterFirstSwitchingPoint(List<DataPoint> data)
        {
            List<DataPoint> removedData = new List<DataPoint>();
            // Walks backwards while neighbouring Y values are equal, collecting the earlier point
            // of each equal pair. An undefined point has NaN Y, which never compares equal, so it
            // ends the run.
            for (int i = data.Count - 1; i > 0; i--)
            {
                int j = i - 1;
                if (data[i].Y != data[j].Y)
                {
                    break;
                }
                else if (data[i].Y == data[j].Y)
                {
                    removedData.Add(data[j]);
                }
            }
            if (removedData.Count > 0)
            {
                // The first collected point is the one just before the last point; it is kept so
                // the run keeps its penultimate point.
                removedData.RemoveAt(0);
            }
            if (removedData.Count > 0)
            {
                // The last collected point is where the flat run begins; keeping it preserves the
                // corner of the preceding step.
                removedData.Remove(removedData[removedData.Count - 1]);
            }

            // List.Remove deletes the first point equal in both X and Y, which is the collected
            // point itself as long as no earlier point has the same coordinates.
            foreach (var point in removedData)
            {
                data.Remove(point);
            }
        }

        /// <summary>
        /// Builds a borderless bank label at a data coordinate, using the application's normal font
        /// size and primary colour resources.
        /// </summary>
        private TextAnnotation CreateBankTextAnnotation(string bankNumber, double x, double y)
        {
            TextAnnotation bankTextAnnotation = new TextAnnotation();
            bankTextAnnotation.TextPosition = new DataPoint(x, y);
            bankTextAnnotation.StrokeThickness = 0;
            bankTextAnnotation.FontSize = (double)FindResource("NormalFontSize");
            bankTextAnnotation.TextColor = (Color)FindResource("ColorPrimary900");
            bankTextAnnotation.Text = bankNumber;
            return bankTextAnnotation;
        }

        /// <summary>
        /// Builds the vertical separator drawn at the X where the bank number changes.
        /// </summary>
        private LineAnnotation CreateBankLineAnnotation(double x)
        {
            LineAnnotation bankLineAnnotation = new LineAnnotation()
            {
                Type = OxyPlot.Annotations.LineAnnotationType.Vertical,
                LineStyle = LineStyle.Solid,
                StrokeThickness = 1.5,
                X = x,
                Color = (Color)FindResource("ColorPrimary900")
            };
            return bankLineAnnotation;
        }

        /// <summary>
        /// Incremental update: it converts only the items appended since the last call, then
        /// republishes and clips every line for the current view. Log items are only appended by
        /// index from showCount, so removing or replacing items in the middle is not reflected,
        /// except that emptying the collection triggers a full reset.
        /// </summary>
        private void LoggingItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Clearing or emptying the log restarts the graph from the controller settings instead
            // of processing items.
            if (LoggingItems == null || LoggingItems.Count == 0)
            {
                Init();
                return;
            }
            //Itemsに入っているもののXの値をmagnificationの大きさに従って変換する
            for (int i = showCount; i < LoggingItems.Count; i++)
            {
                var item = LoggingItems[i];
                // X comes from the item's position in the log, not from any timestamp. With
                // magnification 0.05, item index 40 is drawn at X = 2.0.
                double x = showCount * magnification;
                // NaN means the item did not report that setting, so the last known value is
                // carried forward.
                double highValue = double.IsNaN(item.HighValue) ? prevHighValue : item.HighValue;
                double lowValue = double.IsNaN(item.LowValue) ? prevLowValue : item.LowValue;
                double hysteresis = double.IsNaN(item.Hysteresis) ? prevHysteresis : item.Hysteresis;
                bool isHighValueChanged = false;
                bool isLowValueChanged = false;

                //The bank number has changed.
                if (prevBankNumber != item.BankNumber && !double.IsNaN(item.BankNumber))
                {
                    // The bank label's text comes from the controller's currently selected bank,
                    // not from the item's own bank number. It is placed one step right of the
                    // separator.
                    double graphAxisXMin = magnification;
                    double graphAxisXMax = HlgController.MeasuredValueGraphAxisYMax / 10d;
                    TextAnnotation bankTextAnnotation = CreateBankTextAnnotation(
                        EnumDisplayNameBaseAttribute.GetLabel(HlgController.SelectedBank),
                        x + graphAxisXMin,
                        HlgController.MeasuredValueGraphAxisYMax - graphAxisXMax * 1.5);
                    // The separator marks the X of the first item recorded with the new bank
                    // number.
                    LineAnnotation bankLineAnnotation = CreateBankLineAnnotation(x);
                    bankTextAnnotations.Add(bankTextAnnotation);
                    bankLineAnnotations.Add(bankLineAnnotation);
                    oxyPlot.Annotations.Add(bankTextAnnotation);
                    oxyPlot.Annotations.Add(bankLineAnnotation);
                    prevBankNumber = item.BankNumber;
                }

                if (prevHighValue != item.HighValue && !double.IsNaN(item.HighValue))
                {
                    // A HIGH change draws a vertical step at X. For example, with old value 10 and
                    // new value 12 at X 3.0, the line gains (3.0, 10) then (3.0, 12), after
                    // anything from 3.0 onward is cut.
                    DeleteAfterBoundary(highValues, x);
                    highValues.Add(new DataPoint(x, prevHighValue));
                    highValues.Add(new DataPoint(x, highValue));

                    // The hysteresis HIGH line steps at the same X. Its start point uses the old
                    // HIGH and old hysteresis, because prevHysteresis is only updated after all
                    // three checks.
                    DeleteAfterBoundary(hysteresisHighValues, x);
                    if (prevHysteresis > 0)
                    {
                        hysteresisHighValues.Add(new DataPoint(x, prevHighValue - prevHysteresis));
                    }
                    if (hysteresis > 0)
                    {
                        hysteresisHighValues.Add(new DataPoint(x, highValue - hysteresis));
                    }
                    else
                    {
                        // A new hysteresis of zero or less puts an undefined point here, so the
                        // hysteresis line breaks instead of joining the next segment.
                        hysteresisHighValues.Add(DataPoint.Undefined);
                    }
                    isHighValueChanged = true;
                    prevHighValue = highValue;
                }

                if (prevLowValue != item.LowValue && !double.IsNaN(item.LowValue))
                {
                    // Same step construction as for HIGH, but the hysteresis LOW line sits above
                    // LOW by the hysteresis amount.
                    DeleteAfterBoundary(lowValues, x);
                    lowValues.Add(new DataPoint(x, prevLowValue));
                    lowValues.Add(new DataPoint(x, lowValue));

                    DeleteAfterBoundary(hysteresisLowValues, x);
                    if (prevHysteresis > 0)
                    {
                        hysteresisLowValues.Add(new DataPoint(x, prevLowValue + prevHysteresis));
                    }
                    if (hysteresis > 0)
                    {
                        hysteresisLowValues.Add(new DataPoint(x, lowValue + hysteresis));
                    }
                    else
                    {
                        hysteresisLowValues.Add(DataPoint.Undefined);
                    }
                    isLowValueChanged = true;
                    prevLowValue = lowValue;
                }

                //If the highValue/lowValue are not changed
                if (prevHysteresis != item.Hysteresis && !double.IsNaN(item.Hysteresis))
                {
                    if (!isHighValueChanged)
                    {
                        // A hysteresis-only change redraws only the hysteresis lines whose side
                        // was not already stepped by a HIGH or LOW change for this item.
                        DeleteAfterBoundary(hysteresisHighValues, x);
                        if (prevHysteresis > 0)
                        {
                            hysteresisHighValues.Add(new DataPoint(x, prevHighValue - prevHysteresis));
                        }
                        if (hysteresis > 0)
                        {
                            hysteresisHighValues.Add(new DataPoint(x, highValue - item.Hysteresis));
                        }
                        else
                        {
                            hysteresisHighValues.Add(DataPoint.Undefined);
                        }
                        // Setting the flag here makes the hysteresis change count as applied, so
                        // prevHysteresis is updated below.
                        isHighValueChanged = true;
                    }
                    if (!isLowValueChanged)
                    {
                        DeleteAfterBoundary(hysteresisLowValues, x);
                        if (prevHysteresis > 0)
                        {
                            hysteresisLowValues.Add(new DataPoint(x, prevLowValue + prevHysteresis));
                        }
                        if (hysteresis > 0)
                        {
                            hysteresisLowValues.Add(new DataPoint(x, lowValue + item.Hysteresis));
                        }
                        else
                        {
                            hysteresisLowValues.Add(DataPoint.Undefined);
                        }
                        isLowValueChanged = true;
                    }
                }

                // The non-short-circuit OR evaluates both flags; prevHysteresis advances only if
                // some line was stepped. Delaying the update until here keeps both sides using the
                // same old hysteresis for their step starts.
                if (isHighValueChanged | isLowValueChanged)
                {
                    prevHysteresis = hysteresis;
                }

                // Thinning before the append below keeps each trailing flat run at about three
                // points.
                DeleteAfterFirstSwitchingPoint(highValues);
                DeleteAfterFirstSwitchingPoint(lowValues);
                DeleteAfterFirstSwitchingPoint(hysteresisHighValues);
                DeleteAfterFirstSwitchingPoint(hysteresisLowValues);

                // Extends the setting lines to the current right edge, one point per item, with
                // the value now in effect. Hysteresis lines are extended only while hysteresis is
                // positive.
                highValues.Add(new DataPoint(maxX, highValue));
                lowValues.Add(new DataPoint(maxX, lowValue));
                if (hysteresis > 0)
                {
                    hysteresisHighValues.Add(new DataPoint(maxX, highValue - hysteresis));
                    hysteresisLowValues.Add(new DataPoint(maxX, lowValue + hysteresis));
                }
                // The right edge moves one step per processed item, independent of the item's own
                // X.
                maxX += magnification;

                showCount++;
            }

            // The visible window is the controller's axis range widened by 10% each way, with the
            // left edge clamped at zero. For example, an axis from 20 to 30 gives a window from 18
            // to 33.
            double min = HlgController.AxisXMin * 0.9;
            min = min < 0 ? 0 : min;
            double max = HlgController.AxisXMax * 1.1;
            // Measured points come from the controller, not from LoggingItems, and are recopied in
            // full on every update.
            SetValues(MeasuredValuesForGraph, HlgController.MeasuredValues.ToList());
            SetValues(HighValuesForGraph, highValues);
            SetValues(LowValuesForGraph, lowValues);
            SetValues(HysteresisHighValuesForGraph, hysteresisHighValues);
            SetValues(HysteresisLowValuesForGraph, hysteresisLowValues);

            // Measured points are simply dropped outside the window, while the setting lines use
            // the clipping filter so they still span the window edge to edge.
            FilterValuesWithinRange(MeasuredValuesForGraph, min, max);
            FilterHighLowHysteresisValuesWithinRange(HighValuesForGraph, min, max);
            FilterHighLowHysteresisValuesWithinRange(LowValuesForGraph, min, max);
            FilterHighLowHysteresisValuesWithinRange(HysteresisHighValuesForGraph, min, max);
            FilterHighLowHysteresisValuesWithinRange(HysteresisLowValuesForGraph, min, max);
            // Bank markers are shown or hidden for the same window, computed inside the filters
            // without the clamp at zero.
            FilterBankTextAnnotationsWithinRange();
            FilterBankLineAnnotationsWithinRange();

            ZeroLinesForGraph.Clear();
            ZeroLinesForGraph.Add(new DataPoint(min, 0));
            ZeroLinesForGraph.Add(new DataPoint(max, 0));

            // Passing true makes the plot reread its data, picking up the refilled lists.
            this.oxyPlot.ActualModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Redraws the current history for whatever X range the controller reports after the slider
        /// moves. No new items are processed here.
        /// </summary>
        private void SliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Before the first Init with a controller, the history lists are empty and there is
            // nothing to clip.
            if (HlgController == null || highValues.Count == 0 || lowValues.Count == 0 || hysteresisHighValues.Count == 0 ||
                hysteresisLowValues.Count == 0)
            {
                return;
            }
            SetValues(MeasuredValuesForGraph, HlgController.MeasuredValues.ToList());

            SetValues(HighValuesForGraph, highValues);
            SetValues(LowValuesForGraph, lowValues);
            SetValues(HysteresisHighValuesForGraph, hysteresisHighValues);
            SetValues(HysteresisLowValuesForGraph, hysteresisLowValues);

            // Uses the same widened and clamped window as the collection-change path, so both
            // redraws agree.
            double min = HlgController.AxisXMin * 0.9;
            min = min < 0 ? 0 : min;
            double max = HlgController.AxisXMax * 1.1;
            FilterValuesWithinRange(MeasuredValuesForGraph, min, max);

            FilterHighLowHysteresisValuesWithinRange(HighValuesForGraph, min, max);
            FilterHighLowHysteresisValuesWithinRange(LowValuesForGraph, min, max);
            FilterHighLowHysteresisValuesWithinRange(HysteresisHighValuesForGraph, min, max);
            FilterHighLowHysteresisValuesWithinRange(HysteresisLowValuesForGraph, min, max);
            FilterBankTextAnnotationsWithinRange();
            FilterBankLineAnnotationsWithinRange();

            ZeroLinesForGraph.Clear();
            ZeroLinesForGraph.Add(new DataPoint(min, 0));
            ZeroLinesForGraph.Add(new DataPoint(max, 0));

            this.oxyPlot.ActualModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Rebuilds a step line clipped to the window from minX to maxX, adding edge points so the
        /// line still spans the whole window. For example, points (0,5),(20,5),(20,7),(50,7) on the
        /// window 18 to 33 become (18,5),(20,5),(20,7),(33,7). Points left of minX are dropped, and
        /// processing stops at the first point past maxX.
        /// </summary>
        private void FilterHighLowHysteresisValuesWithinRange(List<DataPoint> values, double minX, double maxX)
        {
            // A snapshot is taken because the list passed in is cleared and refilled in place.
            List<DataPoint> originalValues = new List<DataPoint>(values);
            values.Clear();
            bool doesContainEllipseStart = false;
            bool doesContainEllipseEnd = false;
            for (int i = 0; i < originalValues.Count; i++)
            {
                DataPoint value = originalValues[i];
                DataPoint undefinedValue = DataPoint.Undefined;

                // Undefined points are kept wherever they fall, so gaps created by zero hysteresis
                // survive clipping.
                if (undefinedValue.Equals(value))
                {
                    values.Add(value);
                }
                else if (value.X > minX && value.X < maxX)
                {
                    //値が入っているに決まっている
                    if (!doesContainEllipseStart)
                    {
                        //前の値を入れ込んでおく
                        double y = i == 0 ? originalValues[0].Y : originalValues[i - 1].Y;
                        // At the first point inside the window, a left-edge point carries the Y of
                        // the point before it, the value in effect as the window starts.
                        values.Add(new DataPoint(minX, y));
                        values.Add(value);
                        doesContainEllipseStart = true;
                    }
                    else
                    {
                        values.Add(value);
                    }
                }
                else if (value.X == minX)
                {
                    // A point exactly on the left edge already supplies the start, so no extra
                    // edge point is added.
                    values.Add(value);
                    doesContainEllipseStart = true;
                }
                else
                {
                    // If the line jumps from left of the window straight past it, it still gets a
                    // left-edge point. For example, (10,7),(50,7) on 18 to 33 gives (18,7) and
                    // then (33,7).
                    if (value.X > maxX && !doesContainEllipseStart)
                    {
                        double y = i > 0 ? originalValues[i - 1].Y : originalValues[0].Y;
                        values.Add(new DataPoint(minX, y));
                    }

                    // A point exactly on the right edge closes the line, so later points past the
                    // edge add nothing more.
                    if (value.X == maxX)
                    {
                        values.Add(value);
                        doesContainEllipseEnd = true;
                    }
                    else if (value.X > maxX && !doesContainEllipseEnd)
                    {
                        // The first point past the right edge is replaced by an edge point holding
                        // the previous Y, and the scan stops there.
                        double y = i > 0 ? originalValues[i - 1].Y : originalValues[0].Y;
                        values.Add(new DataPoint(maxX, y));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Shows bank labels whose position lies in the window widened by 10% each side, and
        /// removes the others. Labels are re-added only when missing, so each appears in the plot
        /// at most once.
        /// </summary>
        private void FilterBankTextAnnotationsWithinRange()
        {
            foreach (var bankTextAnnotation in bankTextAnnotations)
            {
                double xmin = HlgController.AxisXMin * 0.9;
                double xmax = HlgController.AxisXMax * 1.1;
                if (bankTextAnnotation.TextPosition.X >= xmin && bankTextAnnotation.TextPosition.X <= xmax)
                {
                    if (this.oxyPlot.Annotations.IndexOf(bankTextAnnotation) == -1)
                    {
                        this.oxyPlot.Annotations.Add(bankTextAnnotation);
                    }
                }
                else
                {
                    // Removing an annotation that is not in the plot leaves the collection
                    // unchanged.
                    this.oxyPlot.Annotations.Remove(bankTextAnnotation);
                }
            }
        }

        /// <summary>
        /// Same show/hide rule as the labels, applied to the vertical separators by their X.
        /// </summary>
        private void FilterBankLineAnnotationsWithinRange()
        {
            foreach (var bankLineAnnotation in bankLineAnnotations)
            {
                double xmin = HlgController.AxisXMin * 0.9;
                double xmax = HlgController.AxisXMax * 1.1;
                if (bankLineAnnotation.X >= xmin && bankLineAnnotation.X <= xmax)
                {
                    if (this.oxyPlot.Annotations.IndexOf(bankLineAnnotation) == -1)
                    {
                        this.oxyPlot.Annotations.Add(bankLineAnnotation);
                    }
                }
                else
                {
                    this.oxyPlot.Annotations.Remove(bankLineAnnotation);
                }
            }
        }

        /// <summary>
        /// Copies points in place rather than assigning a new list, because the public properties
        /// must keep the same instances.
        /// </summary>
        private void SetValues(List<DataPoint> values, List<DataPoint> src)
        {
            values.Clear();
            foreach (var point in src)
            {
                values.Add(point);
            }
        }

        /// <summary>
        /// Keeps only the points whose X lies inclusively within the range; Y is not checked.
        /// </summary>
        private void FilterValuesWithinRange(List<DataPoint> values, double min, double max)
        {
            var originalValues = new List<DataPoint>(values);
            values.Clear();
            foreach (var value in originalValues)
            {
                if (value.X >= min && value.X <= max)
                {
                    values.Add(value);
                }
            }
        }

        /// <summary>
        /// Marking the preview event handled stops the normal mouse handling of the button, so
        /// InputCommand runs exactly once per press, with the button passed as its parameter.
        /// </summary>
        private void HoldButtonPreviewMouseLeftBottunDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            InputCommand.Execute(sender);
        }

        [SuppressMessage("ReSharper", "RedundantLogicalConditionalExpressionOperand")]
        private void HoldButtonPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return and Space mirror the mouse path for keyboard users; other keys keep their
            // default handling.
            if (e.Key == Key.Return | e.Key == Key.Space)
            {
                e.Handled = true;
                InputCommand.Execute(sender);
            }
        }
    }
}
