/*
 * Draws several measured-value series on one OxyPlot chart, one line per visible MultiMonitorItem,
 * with shaded background bands for error/alarm spans and not-acquired spans. On load the control
 * takes its HLGMultiMonitorTabPageVm from the main window's view-model chain and listens for that
 * view model's redraw and background-reset events. A background reset subscribes each visible
 * item's controller, and the controller's band events then grow that item's BackgroundAnnotations
 * list. Each redraw rebuilds every series from the controllers' current values, clipped to a
 * padded X range, and merges all items' bands. Overlapping error spans become one red band, and
 * the rest of each overlapping group is filled with the not-acquired color.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using BelriNor.Model;
using BelriNor.Properties;
using BelriNor.ViewModel;
using BelriNor.ViewModel.Items;
using BelriNor.ViewModel.Pages;
using OxyPlot;
using OxyPlot.Wpf;

namespace BelriNor.UserControls.MeasuredValueGraph
{
    /// <summary>
    /// HLGMultiMeasuredValueGraph.xaml の相互作用ロジック
    /// </summary>
    public partial class HLGMultiMeasuredValueGraph : UserControl
    {
        /// <summary>
        /// Its AxisXMin/AxisXMax set the redraw's X range and its settings set the Y range on a
        /// background reset; the plotted data comes from each item's own controller, not from this
        /// one.
        /// </summary>
        public static readonly DependencyProperty HlgControllerProperty =
            DependencyProperty.Register("HlgController", typeof(HLGController),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata());

        /// <summary>
        /// Assigning a different collection runs Init to clear the chart; adding or removing
        /// elements in the same collection does not, because the callback fires only when the
        /// property value changes.
        /// </summary>
        public static readonly DependencyProperty LoggingItemsProperty =
            DependencyProperty.Register("LoggingItems", typeof(ObservableCollection<MeasuredValueLoggingData>),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata(null, OnLoggingUpdated));

        public static readonly DependencyProperty ImageOutputCommandProperty =
            DependencyProperty.Register("ImageOutputCommand", typeof(SolveRex.ViewModel.DelegateCommand),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata());

        public static readonly DependencyProperty CSVOutputCommandProperty =
            DependencyProperty.Register("CSVOutputCommand", typeof(SolveRex.ViewModel.DelegateCommand),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata());

        /// <summary>
        /// Executed with the slider's DragStartedEventArgs as the command parameter when the user
        /// starts dragging the slider.
        /// </summary>
        public static readonly DependencyProperty StartSliderDragCommandProperty =
            DependencyProperty.Register("StartSliderDragCommand", typeof(SolveRex.ViewModel.DelegateCommand),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata());

        /// <summary>
        /// Executed with the slider's DragCompletedEventArgs as the command parameter when the user
        /// releases the slider.
        /// </summary>
        public static readonly DependencyProperty CompletedSliderDragCommandProperty =
            DependencyProperty.Register("CompletedSliderDragCommand", typeof(SolveRex.ViewModel.DelegateCommand),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata());

        public static readonly DependencyProperty StartCommandProperty =
            DependencyProperty.Register("StartCommand", typeof(SolveRex.ViewModel.DelegateCommand),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata());

        public static readonly DependencyProperty ReStartCommandProperty =
            DependencyProperty.Register("ReStartCommand", typeof(SolveRex.ViewModel.DelegateCommand),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata());

        public static readonly DependencyProperty StopCommandProperty =
            DependencyProperty.Register("StopCommand", typeof(SolveRex.ViewModel.DelegateCommand),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata());

        public static readonly DependencyProperty PauseCommandProperty =
            DependencyProperty.Register("PauseCommand", typeof(SolveRex.ViewModel.DelegateCommand),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata());

        /// <summary>
        /// Binds two-way by default, so a value entered in the control flows back to the bound
        /// source without the binding setting Mode.
        /// </summary>
        public static readonly DependencyProperty SamplingCycleProperty =
            DependencyProperty.Register("SamplingCycle", typeof(int),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty SamplingCycleMaximumProperty =
            DependencyProperty.Register("SamplingCycleMaximum", typeof(int),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata(0));

        public static readonly DependencyProperty SamplingCycleMinimumProperty =
            DependencyProperty.Register("SamplingCycleMinimum", typeof(int),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata(0));

        public static readonly DependencyProperty IsSamplingCycleEnabledProperty =
            DependencyProperty.Register("IsSamplingCycleEnabled", typeof(bool),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsSamplingCycleErrorProperty =
            DependencyProperty.Register("IsSamplingCycleError", typeof(bool),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Defaults to true, so until a binding sets it to false each redraw shows only the zero
        /// line with reset axes and no series.
        /// </summary>
        public static readonly DependencyProperty IsStopLoggingProperty =
            DependencyProperty.Register("IsStopLogging", typeof(bool),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty IsImageOutputtingProperty =
            DependencyProperty.Register("IsImageOutputting", typeof(bool),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsStartButtonVisibleProperty =
            DependencyProperty.Register("IsStartButtonVisible", typeof(bool),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsReStartButtonVisibleProperty =
            DependencyProperty.Register("IsReStartButtonVisible", typeof(bool),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsPauseButtonVisibleProperty =
            DependencyProperty.Register("IsPauseButtonVisible", typeof(bool),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Each item supplies its own controller, line color, visibility flag, point list and band
        /// list, all of which the redraw reads.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(List<MultiMonitorItem>),
                typeof(HLGMultiMeasuredValueGraph),
                new FrameworkPropertyMetadata());

        private HLGMultiMonitorTabPageVm vm;

        /// <summary>
        /// Looked up in application resources at construction, so a missing key makes construction
        /// fail; besides filling new bands, this value is how the redraw tells error bands from
        /// not-acquired ones.
        /// </summary>
        private readonly Color errorOrAlarmBackgroundColor = (Color)Application.Current.FindResource("ColorGraphAreaMeasureError");
        private readonly Color notAquiredBackgroundColor = (Color)Application.Current.FindResource("ColorGraphAreaIndefinite");
        /// <summary>
        /// Scratch list, emptied at the start of every redraw and refilled with the visible items'
        /// bands; nothing in it is read between redraws.
        /// </summary>
        private List<RectangleAnnotation> backgroundAnnotations = new List<RectangleAnnotation>();
        /// <summary>
        /// Controllers hooked by BackgroundUpdated, kept so Loaded can re-hook them and Unloaded
        /// can unhook them; entries are only ever added.
        /// </summary>
        private readonly List<HLGController> subscribedControllers = new List<HLGController>();
        /// <summary>
        /// Cleared by Init; the redraw plots each item's own MeasuredValuesForGraph list, not this
        /// one.
        /// </summary>
        public List<DataPoint> MeasuredValuesForGraph { get; private set; } = new List<DataPoint>();

        public HLGMultiMeasuredValueGraph()
        {
            InitializeComponent();
            // Only the inner grid binds to the control itself, so bindings that the parent places
            // on this control still resolve against the inherited DataContext.
            this.mainGrid.DataContext = this;
        }

        public HLGController HlgController
        {
            get => (HLGController)GetValue(HlgControllerProperty);
            set => SetValue(HlgControllerProperty, value);
        }

        public bool IsImageOutputting
        {
            get => (bool)GetValue(IsImageOutputtingProperty);
            set => SetValue(IsImageOutputtingProperty, value);
        }

        public bool IsStartButtonVisible
        {
            get => (bool)GetValue(IsStartButtonVisibleProperty);
            set => SetValue(IsStartButtonVisibleProperty, value);
        }

        public bool IsReStartButtonVisible
        {
            get => (bool)GetValue(IsReStartButtonVisibleProperty);
            set => SetValue(IsReStartButtonVisibleProperty, value);
        }

        public bool IsPauseButtonVisible
        {
            get => (bool)GetValue(IsPauseButtonVisibleProperty);
            set => SetValue(IsPauseButtonVisibleProperty, value);
        }

        public SolveRex.ViewModel.DelegateCommand ImageOutputCommand
        {
            get => (SolveRex.ViewModel.DelegateCommand)GetValue(ImageOutputCommandProperty);
            set => SetValue(ImageOutputCommandProperty, value);
        }

        public SolveRex.ViewModel.DelegateCommand CSVOutputCommand
        {
            get => (SolveRex.ViewModel.DelegateCommand)GetValue(CSVOutputCommandProperty);
            set => SetValue(CSVOutputCommandProperty, value);
        }

        public SolveRex.ViewModel.DelegateCommand StartSliderDragCommand
        {
            get => (SolveRex.ViewModel.DelegateCommand)GetValue(StartSliderDragCommandProperty);
            set => SetValue(StartSliderDragCommandProperty, value);
        }

        public SolveRex.ViewModel.DelegateCommand CompletedSliderDragCommand
        {
            get => (SolveRex.ViewModel.DelegateCommand)GetValue(CompletedSliderDragCommandProperty);
            set => SetValue(CompletedSliderDragCommandProperty, value);
        }

        public SolveRex.ViewModel.DelegateCommand StartCommand
        {
            get => (SolveRex.ViewModel.DelegateCommand)GetValue(StartCommandProperty);
            set => SetValue(StartCommandProperty, value);
        }

        public SolveRex.ViewModel.DelegateCommand ReStartCommand
        {
            get => (SolveRex.ViewModel.DelegateCommand)GetValue(ReStartCommandProperty);
            set => SetValue(ReStartCommandProperty, value);
        }

        public SolveRex.ViewModel.DelegateCommand StopCommand
        {
            get => (SolveRex.ViewModel.DelegateCommand)GetValue(StopCommandProperty);
            set => SetValue(StopCommandProperty, value);
        }

        public SolveRex.ViewModel.DelegateCommand PauseCommand
        {
            get => (SolveRex.ViewModel.DelegateCommand)GetValue(PauseCommandProperty);
            set => SetValue(PauseCommandProperty, value);
        }

        public int SamplingCycle
        {
            get => (int)GetValue(SamplingCycleProperty);
            set => SetValue(SamplingCycleProperty, value);
        }

        public int SamplingCycleMaximum
        {
            get => (int)GetValue(SamplingCycleMaximumProperty);
            set => SetValue(SamplingCycleMaximumProperty, value);
        }

        public int SamplingCycleMinimum
        {
            get => (int)GetValue(SamplingCycleMinimumProperty);
            set => SetValue(SamplingCycleMinimumProperty, value);
        }

        public bool IsSamplingCycleEnabled
        {
            get => (bool)GetValue(IsSamplingCycleEnabledProperty);
            set => SetValue(IsSamplingCycleEnabledProperty, value);
        }

        public bool IsSamplingCycleError
        {
            get => (bool)GetValue(IsSamplingCycleErrorProperty);
            set => SetValue(IsSamplingCycleErrorProperty, value);
        }

        public bool IsStopLogging
        {
            get => (bool)GetValue(IsStopLoggingProperty);
            set => SetValue(IsStopLoggingProperty, value);
        }

        public List<MultiMonitorItem> Items
        {
            get => (List<MultiMonitorItem>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public string SamplingCycleErrorPopupText => Properties.Resources.ErrorPopupSamplingCycle;

        public string SamplingCycleLabel => Properties.Resources.HLGOtherMeasuredValueTimeLineSamplingCycle;

        /// <summary>
        /// Property-changed callback for LoggingItems; it resets the chart of the control instance
        /// whose property changed.
        /// </summary>
        private static void OnLoggingUpdated(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            if (s is HLGMultiMeasuredValueGraph) ((HLGMultiMeasuredValueGraph)s).Init();
        }

        private void Slider_DragStarted(object sender, DragStartedEventArgs e)
        {
            var param = e;
            // Passes the raw drag event args to the bound command, which decides what to do with
            // them.
            if (param != null) StartSliderDragCommand.Execute(param);
        }

        private void Slider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            var param = e;
            if (param != null) CompletedSliderDragCommand.Execute(param);
        }

        private void HgController_EventMeasuredValueGraphBackgroundUpdated(object sender, AnnotationEventArgs e)
        {
            // SingleOrDefault throws if two items share the same controller, so each controller
            // must belong to at most one item.
            var item = this.Items?.SingleOrDefault(x => x.HlgController == sender);
            // Returns when no item owns the sender; a null item yields a null controller, which
            // never equals a non-null sender.
            if (item?.HlgController != sender) return;

            Color annotationColor;

            // Normal spans and unknown types add no band; only error/alarm and not-acquired spans
            // are recorded.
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

            // A change of color type starts a new band, and the same type extends the newest band.
            // For example, Error at x=0 with width 1 after Normal gives [0,1]; Error at x=1 with
            // width 1 after Error widens it to [0,2]; NotAcquired at x=2 after Error adds [2,3].
            if (e.LastBackgroundColorType != e.BackgroundColorType)
            {
                var backgroundAnnotation = new RectangleAnnotation
                {
                    MinimumX = e.XPoint,
                    MaximumX = e.XPoint + e.Width,
                    Fill = annotationColor
                };
                item.BackgroundAnnotations.Add(backgroundAnnotation);
            }
            else if (item.BackgroundAnnotations.Count > 0)
            {
                // Extends the most recently added band, which the previous event of the same type
                // created or extended.
                var backgroundAnnotation = item.BackgroundAnnotations[item.BackgroundAnnotations.Count - 1];
                if (backgroundAnnotation != null)
                {
                    backgroundAnnotation.MaximumX += e.Width;
                }
            }
        }

        private void Init()
        {
            // Empties the control's own point list and the chart's annotations, then redraws with
            // updated data.
            MeasuredValuesForGraph.Clear();
            this.oxyPlot.Annotations.Clear();
            this.oxyPlot.ActualModel.InvalidatePlot(true);
        }

        private void SliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Any slider move triggers a full redraw, the same one the view model's update event
            // runs.
            this.Updated(null, null);
        }

        private void SetValues(List<DataPoint> values, List<DataPoint> src)
        {
            // Replaces the contents in place, so the list instance the caller holds stays the
            // same.
            values.Clear();
            foreach (var d in src)
            {
                values.Add(d);
            }
        }

        private void FilterValuesWithinRange(List<DataPoint> values, double min, double max)
        {
            // Iterates over a snapshot because the target list is emptied and refilled. Both
            // bounds are inclusive: with min 90 and max 220, points at X=90 and X=220 are kept and
            // X=221 is dropped.
            List<DataPoint> tmp = new List<DataPoint>(values);

            values.Clear();

            foreach (DataPoint d in tmp)
            {
                if (d.X >= min && d.X <= max) values.Add(d);
            }
        }

        private LineSeries CreateLineSeries(List<DataPoint> source, Color color)
        {
            // Plain one-pixel line with no markers; the tracker shows only real samples because
            // interpolation between points is off.
            LineSeries series = new LineSeries()
            {
                ItemsSource = source,
                Color = color,
                LineStyle = LineStyle.Solid,
                MarkerType = MarkerType.None,
                CanTrackerInterpolatePoints = false,
                MarkerSize = 0,
                StrokeThickness = 1,
                Foreground = (SolidColorBrush)this.FindResource("ColorFont")
            };
            return series;
        }

        private LineSeries CreateZeroLineSeries(double minX, double maxX)
        {
            // Two-point horizontal line at Y=0 across the given X span, drawn in the tick-line
            // color.
            LineSeries series = new LineSeries()
            {
                ItemsSource = new List<DataPoint>()
                {
                    new DataPoint( minX, 0 ),
                    new DataPoint( maxX, 0 ),
                },
                LineStyle = LineStyle.Solid,
                StrokeThickness = 1,
                Color = (Color)this.FindResource("ColorGraphTickLine")
            };
            return series;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Requires the main window's DataContext to be a MainWindowVm whose current page is a
            // MainPageVm showing an HLGMultiMonitorTabPageVm tab; any other shape throws an
            // InvalidCastException.
            this.vm = (HLGMultiMonitorTabPageVm)((MainPageVm)((MainWindowVm)Application.Current.MainWindow.DataContext).CurrentPageVm).CurrentTabPageVm;
            this.vm.MeasuredValueGraphUpdated += Updated;
            this.vm.MeasuredValueGraphBackgroundUpdated += BackgroundUpdated;
            // Removing before adding keeps one subscription per controller even if Loaded runs
            // several times, for example when the tab is shown again.
            foreach (var controller in this.subscribedControllers)
            {
                controller.EventMeasuredValueGraphBackgroundUpdated -= HgController_EventMeasuredValueGraphBackgroundUpdated;
                controller.EventMeasuredValueGraphBackgroundUpdated += HgController_EventMeasuredValueGraphBackgroundUpdated;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unhooks everything Loaded hooked, so an unloaded control stops receiving view-model
            // and controller events.
            this.vm.MeasuredValueGraphUpdated -= Updated;
            this.vm.MeasuredValueGraphBackgroundUpdated -= BackgroundUpdated;
            foreach (var controller in this.subscribedControllers)
            {
                controller.EventMeasuredValueGraphBackgroundUpdated -= HgController_EventMeasuredValueGraphBackgroundUpdated;
            }
        }

        private void Updated(object sender, EventArgs e)
        {
            // Every redraw starts from an empty chart; series and bands are rebuilt from scratch
            // and never patched.
            this.oxyPlot.Series.Clear();
            this.oxyPlot.Annotations.Clear();
            this.backgroundAnnotations.Clear();

            // Without items or a controller there is no X range to compute, so the zero line spans
            // the axis's current limits instead.
            if (this.Items == null || HlgController == null)
            {
                this.oxyPlot.Series.Add(this.CreateZeroLineSeries(this.AxisX.Minimum, this.AxisX.Maximum));
                this.oxyPlot.InvalidatePlot(true);
                return;
            }

            // Pads the X range by 10% on each side, with the lower bound clamped at 0. For
            // example, AxisXMin 100 and AxisXMax 200 give a range of 90 to 220; an AxisXMin of -50
            // gives -45, which is clamped to 0.
            var min = HlgController.AxisXMin * 0.9;
            min = min < 0 ? 0 : min;
            var max = HlgController.AxisXMax * 1.1;

            this.oxyPlot.Series.Add(this.CreateZeroLineSeries(min, max));

            // While logging is stopped, only the zero line is drawn and the axes return to their
            // defaults.
            if (IsStopLogging)
            {
                this.oxyPlot.ResetAllAxes();
                this.oxyPlot.InvalidatePlot(true);
                return;
            }

            foreach (var item in this.Items)
            {
                if (item.IsGraphVisible)
                {
                    // Copies the controller's current values into the item's list, then clips them
                    // to the padded range before the series takes that list as its source.
                    SetValues(item.MeasuredValuesForGraph, item.HlgController.MeasuredValues.ToList());
                    FilterValuesWithinRange(item.MeasuredValuesForGraph, min, (double) max);
                    var lineSeries = this.CreateLineSeries(item.MeasuredValuesForGraph, item.GraphColor);
                    this.oxyPlot.Series.Add(lineSeries);
                }
            }

            // Collects the bands of visible items only, so a hidden item's error spans are not
            // shaded.
            foreach (var item in this.Items)
            {
                if (item.IsGraphVisible)
                {
                    backgroundAnnotations.AddRange(item.BackgroundAnnotations);
                }
            }
            // Keeps only bands that overlap the open range (min, max), sorted by start, because
            // the grouping below relies on ascending MinimumX.
            var backgroundAnnotationsCopy =
                    backgroundAnnotations.Where(x => x.MaximumX > min && x.MinimumX < max).OrderBy(x => x.MinimumX)
                        .ToList();
            var sameRangeAnnotation = new List<RectangleAnnotation>();

            // Each pass takes the earliest remaining band and builds a group of all bands that
            // overlap one another in a chain. The group's span then runs from that first start to
            // the largest end among its members.
            while (backgroundAnnotationsCopy.Count() > 0)
            {
                sameRangeAnnotation.Clear();
                sameRangeAnnotation.Add(backgroundAnnotationsCopy[0]);
                backgroundAnnotationsCopy.Remove(backgroundAnnotationsCopy[0]);
                var tmpMinX = sameRangeAnnotation[0].MinimumX;
                double annotationManX;
                while (true)
                {
                    annotationManX = sameRangeAnnotation.Max(x => x.MaximumX);
                    // The comparison is strict, so bands that only touch, such as [0,2] and [2,3],
                    // fall into separate groups.
                    var sameRangeAnnotationTmp = backgroundAnnotationsCopy.Where(x => x.MinimumX < annotationManX).ToList();
                    if (sameRangeAnnotationTmp.Count() == 0) break;
                    foreach (var annotation in sameRangeAnnotationTmp)
                    {
                        sameRangeAnnotation.Add(annotation);
                        backgroundAnnotationsCopy.Remove(annotation);
                    }
                }

                // Within the group, overlapping red bands are merged the same way, so each merged
                // red run is drawn as one rectangle.
                var redAnnotations = sameRangeAnnotation.Where(x => x.Fill == this.errorOrAlarmBackgroundColor).OrderBy(x => x.MinimumX).ToList();
                List<RectangleAnnotation> redAnnotationsDrawn = new List<RectangleAnnotation>();
                List<RectangleAnnotation> notDrawnAnnotations = new List<RectangleAnnotation>();
                while (true)
                {
                    if (redAnnotations.Count() == 0) break;
                    redAnnotationsDrawn.Clear();
                    redAnnotationsDrawn.Add(redAnnotations[0]);
                    redAnnotations.Remove(redAnnotations[0]);

                    var tmpRedMinX = redAnnotationsDrawn[0].MinimumX;
                    double redAnnotationManX;

                    while (true)
                    {
                        redAnnotationManX = redAnnotationsDrawn.Max(x => x.MaximumX);
                        var tmpTmp = redAnnotations.Where(x => x.MinimumX < redAnnotationManX).ToList();
                        if (tmpTmp.Count() == 0) break;
                        foreach (var annotation in tmpTmp)
                        {
                            redAnnotationsDrawn.Add(annotation);
                            redAnnotations.Remove(annotation);
                        }
                    }

                    // Merged red band from the first red start to the largest red end in its
                    // chain.
                    var backgroundAnnotation = new RectangleAnnotation
                    {
                        MinimumX = tmpRedMinX,
                        MaximumX = redAnnotationManX,
                        Fill = this.errorOrAlarmBackgroundColor
                    };

                    this.oxyPlot.Annotations.Add(backgroundAnnotation);
                    // Holds the merged red bands in start order; the next loop places the
                    // not-acquired fill in the gaps between them.
                    notDrawnAnnotations.Add(backgroundAnnotation);
                }

                // Fills the group with not-acquired color around the red runs. For example, group
                // [0,10] with red runs [2,4] and [6,7] gives fills [0,2] and [4,6], and then
                // [7,10] below. A red run starting at the group start yields a zero-width fill.
                foreach (var notDrawnAnnotation in notDrawnAnnotations)
                {
                    RectangleAnnotation backgroundAnnotation = new RectangleAnnotation
                    {
                        MinimumX = tmpMinX,
                        MaximumX = notDrawnAnnotation.MinimumX,
                        Fill = this.notAquiredBackgroundColor
                    };
                    this.oxyPlot.Annotations.Add(backgroundAnnotation);
                    tmpMinX = notDrawnAnnotation.MaximumX;
                }
                // Covers the rest of the group after the last red run; with no red runs, this
                // single band spans the whole group.
                RectangleAnnotation backgroundAnnotation2 = new RectangleAnnotation
                {
                    MinimumX = tmpMinX,
                    MaximumX = annotationManX,
                    Fill = this.notAquiredBackgroundColor
                };
                this.oxyPlot.Annotations.Add(backgroundAnnotation2);
            }
            // Redraws once after all series and bands are in place.
            this.oxyPlot.InvalidatePlot(true);
        }

        private void BackgroundUpdated(object sender, EventArgs e)
        {
            // Resets per-item band state ahead of new logging; items without a controller or
            // hidden items keep their current bands and stay unsubscribed.
            if (this.Items == null) 
                return;

            foreach (var item in this.Items)
            {
                if (item.HlgController != null && item.IsGraphVisible)
                {
                    // Removing before adding keeps one subscription per controller across repeated
                    // resets.
                    item.HlgController.EventMeasuredValueGraphBackgroundUpdated -= HgController_EventMeasuredValueGraphBackgroundUpdated;
                    item.HlgController.EventMeasuredValueGraphBackgroundUpdated += HgController_EventMeasuredValueGraphBackgroundUpdated;
                    if (!this.subscribedControllers.Contains(item.HlgController)) this.subscribedControllers.Add(item.HlgController);
                    // Clears the item's old bands so the controller's next events start building
                    // bands from empty.
                    item.BackgroundAnnotations.Clear();
                }
            }
            
            // Resets axes and moves focus to the slider, as the mouse-up handler also does.
            this.oxyPlot.ResetAllAxes();
            this.slider.Focus();

            if (HlgController != null)
            {
                // Sets the Y range to the span between the low and high settings, widened by half
                // that span on each side. For example, High 10 and Low 4 give a diff of 3, so the
                // Y range runs from 1 to 13.
                double diff = (HlgController.Settings.HighValue - HlgController.Settings.LowValue) / 2d;
                HlgController.MeasuredValueGraphAxisYMax = HlgController.Settings.HighValue + diff;
                HlgController.MeasuredValueGraphAxisYMin = HlgController.Settings.LowValue - diff;
            }
        }

        private void NumBoxSamplingPreviewDragOver(object sender, DragEventArgs e)
        {
            // Marking the preview drag events handled stops dragged content from being processed
            // by the sampling-cycle box.
            e.Handled = true;
        }

        private void NumBoxSamplingPreviewDragEnter(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        private void Slider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Gives the slider keyboard focus after a click, matching the focus change made on a
            // background reset.
            this.slider.Focus();
        }
    }
}
