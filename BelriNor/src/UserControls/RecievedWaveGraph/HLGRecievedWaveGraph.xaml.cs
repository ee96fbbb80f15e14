/*
 * A WPF user control that shows a received waveform in an OxyPlot view, with mouse-wheel zoom held
 * between fixed range limits and left-button drag for panning. Its grid binds to the control's own
 * dependency properties, so callers drive the waveform, peak points, arrow annotation, flags and
 * commands through those properties. The constructor caches the plot model and rebinds the plot
 * controller, so every wheel event passes through HandleZoomByWheel. That method computes a zoom
 * step, checks it against the range limits and hands it to a ZoomStepManipulator; hitting a limit
 * pulses IsVisibleZoomLimit. Assigning HlgController resets all axes, and the laser-switch mouse
 * and key handlers forward to LaserSwitchCommand.
 */
using BelriNor.Model;
using BelriNor.Properties;
using OxyPlot;
using OxyPlot.Wpf;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using SolveRex.ViewModel;

namespace BelriNor.UserControls.RecievedWaveGraph
{
    /// <summary>
    /// HLGRecievedWaveGraph.xaml 的交互逻辑
    /// </summary>
    public partial class HLGRecievedWaveGraph : UserControl
    {
        #region static variable
        /// <summary>
        /// Font size applied to the arrow annotation's plot model when the annotation loads.
        /// </summary>
        private const int NormalFontSize = 15;
        #endregion

        #region private variable
        /// <summary>
        /// Plot model cached by the constructor; HandleZoomByWheel treats the range of Axes[0] as
        /// the width and Axes[1] as the height, so the model needs at least two axes in that order.
        /// </summary>
        private PlotModel plotModel;
        #endregion

        public HLGRecievedWaveGraph()
        {
            // Must run first: oxyPlot and mainGrid are only created by InitializeComponent, and
            // every line below dereferences them.
            InitializeComponent();

            #region control initialization
            // Binding the grid to the control itself lets the XAML read the dependency and
            // resource properties below directly, without any view model.
            mainGrid.DataContext = this;

            // Cached once here, so the zoom handler reads the same model instance for the
            // control's whole life.
            this.plotModel = this.oxyPlot.ActualModel;
            // Plain wheel uses factor 1; for example, a Delta of 120 gives a step of 0.12, or 12
            // percent per notch.
            var mouseWheelCommand = new DelegatePlotCommand<OxyMouseWheelEventArgs>((v, c, a) => HandleZoomByWheel(v, a));
            // Ctrl+wheel uses factor 0.1, but HandleZoomByWheel then multiplies by 3 because
            // Control is down, so the net step is 0.3 times the plain step: 120 gives 0.036.
            var mouseWheelCommand2 = new DelegatePlotCommand<OxyMouseWheelEventArgs>((v, c, a) => HandleZoomByWheel(v, a, 0.1));
            this.oxyPlot.ActualController.BindMouseWheel(mouseWheelCommand);
            this.oxyPlot.ActualController.BindMouseWheel(OxyModifierKeys.Control, mouseWheelCommand2);
            // The default left and right mouse-down bindings are cleared, so a right click does
            // nothing, and left drag is rebound to panning on the next line.
            this.oxyPlot.ActualController.UnbindMouseDown(OxyMouseButton.Left);
            this.oxyPlot.ActualController.UnbindMouseDown(OxyMouseButton.Right);
            this.oxyPlot.ActualController.BindMouseDown(OxyMouseButton.Left, PlotCommands.PanAt);
            #endregion
        }

        /// <summary>
        /// Fixed count of 5 exposed as a static value; nothing in this control reads it.
        /// </summary>
        public static int RecievedWaveArrowsCount
        {
            get
            {
                return 5;
            }
        }

        #region property
        /// <summary>
        /// Raised by PopupZoomLimit; it is normally false and is only set true for the instant
        /// before being reset.
        /// </summary>
        public bool IsVisibleZoomLimit
        {
            get { return (bool)GetValue(IsVisibleZoomLimitProperty); }
            set
            {
                SetValue(IsVisibleZoomLimitProperty, value);
            }
        }

        public static readonly DependencyProperty IsVisibleZoomLimitProperty =
            DependencyProperty.Register(
                "IsVisibleZoomLimit",
                typeof(bool),
                typeof(HLGRecievedWaveGraph),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsVisibleMonitorMaskProperty =
            DependencyProperty.Register(
                "IsVisibleMonitorMask",
                typeof(bool),
                typeof(HLGRecievedWaveGraph),
                new FrameworkPropertyMetadata(false));

        public bool IsVisibleMonitorMask
        {
            get { return (bool)GetValue(IsVisibleMonitorMaskProperty); }
            set
            {
                SetValue(IsVisibleMonitorMaskProperty, value);
            }
        }

        /// <summary>
        /// property of can output image
        /// </summary>
        public static readonly DependencyProperty IsEnabledForImageOutputProperty =
            DependencyProperty.Register(
                "IsEnabledForImageOutput",
                typeof(bool),
                typeof(HLGRecievedWaveGraph),
                new FrameworkPropertyMetadata(true));

        public bool IsEnabledForImageOutput
        {
            get { return (bool)GetValue(IsEnabledForImageOutputProperty); }
            set
            {
                SetValue(IsEnabledForImageOutputProperty, value);
            }
        }

        /// <summary>
        /// The change callback resets the axes whenever a different controller instance is
        /// assigned, including null.
        /// </summary>
        public static readonly DependencyProperty HlgControllerProperty =
            DependencyProperty.Register(
                "HlgController",
                typeof(HLGController),
                typeof(HLGRecievedWaveGraph),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnHlgControllerUpdated)));

        /// <summary>
        /// Only the reference change matters here; nothing in this control reads the controller's
        /// members.
        /// </summary>
        public HLGController HlgController
        {
            get { return (HLGController)GetValue(HlgControllerProperty); }
            set
            {
                SetValue(HlgControllerProperty, value);
            }
        }

        /// <summary>
        /// property of can output csv
        /// </summary>
        public static readonly DependencyProperty IsEnabledForCSVOutputProperty =
            DependencyProperty.Register(
                "IsEnabledForCSVOutput",
                typeof(bool),
                typeof(HLGRecievedWaveGraph),
                new FrameworkPropertyMetadata(true));

        public bool IsEnabledForCSVOutput
        {
            get { return (bool)GetValue(IsEnabledForCSVOutputProperty); }
            set
            {
                SetValue(IsEnabledForCSVOutputProperty, value);
            }
        }

        public static readonly DependencyProperty IsWaveFlipProperty =
            DependencyProperty.Register(
                "IsWaveFlip",
                typeof(bool),
                typeof(HLGRecievedWaveGraph),
                new FrameworkPropertyMetadata(false));

        public bool IsWaveFlip
        {
            get { return (bool)GetValue(IsWaveFlipProperty); }
            set
            {
                SetValue(IsWaveFlipProperty, value);
            }
        }

        /// <summary>
        /// flag of highlight the output wave
        /// </summary>
        public static readonly DependencyProperty IsChangeColorReacievedWaveProperty =
            DependencyProperty.Register(
                "IsChangeColorReacievedWave",
               typeof(bool),
               typeof(HLGRecievedWaveGraph),
               new FrameworkPropertyMetadata(false));

        public bool IsChangeColorReacievedWave
        {
            get { return (bool)GetValue(IsChangeColorReacievedWaveProperty); }
            set
            {
                SetValue(IsChangeColorReacievedWaveProperty, value);
            }
        }

        /// <summary>
        /// flag of laser start
        /// </summary>
        public static readonly DependencyProperty IsLaserStartProperty =
            DependencyProperty.Register(
                "IsLaserStart",
                typeof(bool),
                typeof(HLGRecievedWaveGraph),
                new FrameworkPropertyMetadata(false));

        public bool IsLaserStart
        {
            get { return (bool)GetValue(IsLaserStartProperty); }
            set
            {
                SetValue(IsLaserStartProperty, value);
            }
        }

        /// <summary>
        /// flag of error color of the recieved wave
        /// </summary>
        public static readonly DependencyProperty IsErrorColorRecievedWaveProperty =
            DependencyProperty.Register(
                "IsErrorColorRecievedWave",
               typeof(bool),
               typeof(HLGRecievedWaveGraph),
               new FrameworkPropertyMetadata(false));

        public bool IsErrorColorRecievedWave
        {
            get { return (bool)GetValue(IsErrorColorRecievedWaveProperty); }
            set
            {
                SetValue(IsErrorColorRecievedWaveProperty, value);
            }
        }

        /// <summary>
        /// recieved wave location discription
        /// </summary>
        public static readonly DependencyProperty RecievedWaveProperty =
            DependencyProperty.Register(
                "RecievedWave",
                typeof(List<DataPoint>),
                typeof(HLGRecievedWaveGraph),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Default is null. Because a change is detected by reference, adding points to the same
        /// list instance raises no property change; a new list must be assigned for bindings to
        /// update.
        /// </summary>
        public List<DataPoint> RecievedWave
        {
            get { return (List<DataPoint>)GetValue(RecievedWaveProperty); }
            set
            {
                SetValue(RecievedWaveProperty, value);
            }
        }

        /// <summary>
        /// This and the other DataPoint properties below default to (0, 0) until a caller sets
        /// them.
        /// </summary>
        public static readonly DependencyProperty PeekPointProperty =
            DependencyProperty.Register(
                "PeekPoint",
                typeof(DataPoint),
                typeof(HLGRecievedWaveGraph),
                new FrameworkPropertyMetadata(default(DataPoint)));

        public DataPoint PeekPoint
        {
            get { return (DataPoint)GetValue(PeekPointProperty); }
            set
            {
                SetValue(PeekPointProperty, value);
            }
        }

        public static readonly DependencyProperty PeekCellPointProperty =
            DependencyProperty.Register(
                "PeekCellPoint",
                typeof(DataPoint),
                typeof(HLGRecievedWaveGraph),
                new FrameworkPropertyMetadata(default(DataPoint)));

        public DataPoint PeekCellPoint
        {
            get { return (DataPoint)GetValue(PeekCellPointProperty); }
            set
            {
                SetValue(PeekCellPointProperty, value);
            }
        }

        public static readonly DependencyProperty ArrowStartPointProperty =
            DependencyProperty.Register(
                "ArrowStartPoint",
                typeof(DataPoint),
                typeof(HLGRecievedWaveGraph),
                new FrameworkPropertyMetadata(default(DataPoint)));

        public DataPoint ArrowStartPoint
        {
            get { return (DataPoint)GetValue(ArrowStartPointProperty); }
            set
            {
                SetValue(ArrowStartPointProperty, value);
            }
        }

        public static readonly DependencyProperty ArrowEndPointProperty =
            DependencyProperty.Register(
                "ArrowEndPoint",
                typeof(DataPoint),
                typeof(HLGRecievedWaveGraph),
                new FrameworkPropertyMetadata(default(DataPoint)));

        public DataPoint ArrowEndPoint
        {
            get { return (DataPoint)GetValue(ArrowEndPointProperty); }
            set
            {
                SetValue(ArrowEndPointProperty, value);
            }
        }

        public static readonly DependencyProperty ArrowTextPointProperty =
            DependencyProperty.Register(
                "ArrowTextPoint",
                typeof(DataPoint),
                typeof(HLGRecievedWaveGraph),
                new FrameworkPropertyMetadata(default(DataPoint)));

        public DataPoint ArrowTextPoint
        {
            get { return (DataPoint)GetValue(ArrowTextPointProperty); }
            set
            {
                SetValue(ArrowTextPointProperty, value);
            }
        }

        public static readonly DependencyProperty ArrowTextContentProperty =
            DependencyProperty.Register(
                "ArrowTextContent",
                typeof(string),
                typeof(HLGRecievedWaveGraph),
                new FrameworkPropertyMetadata(null));

        public string ArrowTextContent
        {
            get { return (string)GetValue(ArrowTextContentProperty); }
            set
            {
                SetValue(ArrowTextContentProperty, value);
            }
        }

        public static readonly DependencyProperty ImageOutputCommandProperty =
            DependencyProperty.Register(
                "ImageOutputCommand",
                typeof(DelegateCommand),
                typeof(HLGRecievedWaveGraph),
                new FrameworkPropertyMetadata(null));

        public DelegateCommand ImageOutputCommand
        {
            get { return (DelegateCommand)GetValue(ImageOutputCommandProperty); }
            set
            {
                SetValue(ImageOutputCommandProperty, value);
            }
        }

        public static readonly DependencyProperty CSVOutputCommandProperty =
            DependencyProperty.Register(
                "CSVOutputCommand",
                typeof(DelegateCommand),
                typeof(HLGRecievedWaveGraph),
                new FrameworkPropertyMetadata(null));

        public DelegateCommand CSVOutputCommand
        {
            get { return (DelegateCommand)GetValue(CSVOutputCommandProperty); }
            set
            {
                SetValue(CSVOutputCommandProperty, value);
            }
        }

        public static readonly DependencyProperty LaserSwitchCommandProperty =
            DependencyProperty.Register(
                "LaserSwitchCommand",
                typeof(DelegateCommand),
                typeof(HLGRecievedWaveGraph),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Run by both laser-switch handlers with the null-conditional operator, so when no command
        /// is assigned the click or key press is swallowed and nothing else happens.
        /// </summary>
        public DelegateCommand LaserSwitchCommand
        {
            get { return (DelegateCommand)GetValue(LaserSwitchCommandProperty); }
            set
            {
                SetValue(LaserSwitchCommandProperty, value);
            }
        }

        /// <summary>
        /// This and the following text properties return localized resource strings. They raise no
        /// change notification, so a binding reads them once.
        /// </summary>
        public string YAxisTitle
        {
            get
            {
                return Properties.Resources.OtherLightReceivingWaveFormYAxisTitle;
            }            
        }

        public string GraphAreaTitle
        {
            get
            {
                return Properties.Resources.HLGGraphAreaTitle;
            }
        }

        public string GraphLabel1
        {
            get
            {
                return Properties.Resources.HLGGraphLabel1;
            }
        }

        public string GraphLabel2
        {
            get
            {
                return Properties.Resources.HLGGraphLabel2;
            }
        }

        public string LaserStop
        {
            get
            {
                return Properties.Resources.LaserStop;
            }
        }

        public string ImageOutputButtonContent
        {
            get
            {
                return Properties.Resources.OtherLightReceivingWaveFormButtonContentImageOutput;
            }
        }

        public string CSVOutputButtonContent
        {
            get
            {
                return Properties.Resources.OtherLightReceivingWaveFormButtonContentCSVOutput;
            }
        }
        #endregion

        #region property update event
        /// <summary>
        /// Resetting all axes drops any zoom or pan the user applied, so data from the new
        /// controller is shown at its default range. The type check keeps the callback from acting
        /// on any other object.
        /// </summary>
        private static void OnHlgControllerUpdated(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            if (s is HLGRecievedWaveGraph)
            {
                ((HLGRecievedWaveGraph)s).oxyPlot.ActualModel.ResetAllAxes();
            }
        }
        #endregion

        /// <summary>
        /// The cast throws if the handler is attached to anything other than an OxyPlot.Wpf
        /// ArrowAnnotation. The font size is set on the model returned by CreateModel.
        /// </summary>
        private void ArrowAnnotationLoaded(object sender, RoutedEventArgs e)
        {
            ArrowAnnotation arrowAnnotation = (ArrowAnnotation)sender;
            var model = arrowAnnotation.CreateModel();
            model.FontSize = NormalFontSize;
        }

        /// <summary>
        /// Works out a zoom step and applies it through OxyPlot's ZoomStepManipulator, capping
        /// zoom-in at 64 units of width or 32 of height. When the zoom-out target passes 1024 by
        /// 511, or when a limit is met, it pulses IsVisibleZoomLimit.
        /// </summary>
        private void HandleZoomByWheel(IPlotView view, OxyMouseWheelEventArgs args, double factor = 1)
        {
            // Delta is the wheel delta: positive means wheel up (zoom in) and negative means wheel
            // down (zoom out).
            double zoomStep = args.Delta * 0.001 * factor;
            double actualWidth = this.plotModel.Axes[0].ActualMaximum - this.plotModel.Axes[0].ActualMinimum;
            double actualHeight = this.plotModel.Axes[1].ActualMaximum - this.plotModel.Axes[1].ActualMinimum;
            double delta = zoomStep;

            // Mirrors the tripling that ZoomStepManipulator applies in FineControl mode, so the
            // predicted range matches the zoom that will actually happen.
            if (args.IsControlDown)
            {
                delta *= 3;
            }

            // The range is divided by this factor. It is floored at 0.1 so a large negative delta
            // cannot give a zero or negative divisor.
            delta = 1 + delta;
            if (delta < 0.1)
            {
                delta = 0.1;
            }

            // Example: a width of 1000 with Delta -120 gives a factor of 0.88 and an expected
            // width of about 1136.
            double expectZoomWidth = actualWidth / delta;
            double expectZoomHeight = actualHeight / delta;
            // Minimum width in axis units for zoom-in; the height minimum is half of it, 32,
            // through integer division.
            int minNumOfPoint = 64;
            if (args.Delta < 0) // wheel down to zoom out
            {
                // Exceeding 1024 wide or 511 high only pulses the popup. There is no return here,
                // so the zoom-out below still runs.
                if (expectZoomWidth > 1024 || expectZoomHeight > 511)
                {
                    this.PopupZoomLimit();
                }
            }
            else // wheel up to zoom in
            {
                // If either axis already sits exactly at its minimum, a further zoom-in is
                // refused: the popup is pulsed and the method returns before any manipulator is
                // created.
                if (Math.Abs(minNumOfPoint - (this.plotModel.Axes[0].ActualMaximum - this.plotModel.Axes[0].ActualMinimum)) < 1e-06 || Math.Abs(minNumOfPoint / 2 - (this.plotModel.Axes[1].ActualMaximum - this.plotModel.Axes[1].ActualMinimum)) < 1e-06)
                {
                    this.PopupZoomLimit();
                    return;
                }

                // When the width range is larger, the height axis is the one tested, against 32.
                // Otherwise the width is tested against 64.
                if (actualWidth > actualHeight)
                {
                    expectZoomWidth = expectZoomHeight;
                    actualWidth = actualHeight;
                    minNumOfPoint = minNumOfPoint / 2;
                }

                // Only the chosen axis is checked; the other axis scales by the same factor and is
                // not tested.
                if (expectZoomWidth < minNumOfPoint)
                {
                    // Replaces the step so that the range divided by (1 + step) lands exactly on
                    // the minimum. Example: a height of 35 against 32 gives a step of 0.09375, and
                    // 35 / 1.09375 = 32.
                    zoomStep = actualWidth / minNumOfPoint - 1;
                    // Divided by 3 because the manipulator triples the step again under
                    // FineControl, so the final factor is still range / minimum.
                    if (args.IsControlDown)
                    {
                        zoomStep /= 3;
                    }

                    this.PopupZoomLimit();
                }
            }

            // FineControl follows the Control key, which is what triggers the manipulator's own
            // tripling of Step.
            var manipulator = new ZoomStepManipulator(view)
            {
                Step = zoomStep,
                FineControl = args.IsControlDown
            };

            // Started applies the whole zoom at once around the mouse position in args; no later
            // manipulator calls are made.
            manipulator.Started(args);
        }

        #region control event
        /// <summary>
        /// Marking the event handled during preview stops the click from reaching the switch's own
        /// handling, so only the command runs.
        /// </summary>
        private void LaserSwitch_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // The argument is e != null, which is true for any real mouse event.
            this.LaserSwitchCommand?.Execute(e != null);
        }

        /// <summary>
        /// Setting true and then false gives bindings a change to true followed by one back to
        /// false on every call, so anything reacting to the rising edge fires even on repeated
        /// hits. The property always ends up false.
        /// </summary>
        private void PopupZoomLimit()
        {
            IsVisibleZoomLimit = true;
            IsVisibleZoomLimit = false;
        }

        /// <summary>
        /// Space toggles the laser through the command. Keypad and main-keyboard plus and minus are
        /// swallowed so the switch never receives them. Every other key passes through untouched.
        /// </summary>
        private void LaserSwitch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Space:
                    e.Handled = true;
                    this.LaserSwitchCommand?.Execute(e != null);
                    break;
                case Key.Add:
                case Key.Subtract:
                case Key.OemPlus:
                case Key.OemMinus:
                    e.Handled = true;
                    break;
            }
        }
        #endregion
    }
}
