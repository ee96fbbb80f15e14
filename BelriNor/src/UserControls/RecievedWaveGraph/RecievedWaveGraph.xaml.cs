/*
 * A user control that plots a received wave, its edges, arrow annotations and a reference wave on
 * an OxyPlot view, all bound from dependency properties. Flip and colour flags, X-axis limits and
 * image and CSV output commands are passed to the markup in the same way. The constructor points
 * the inner grid's DataContext at the control. Each of the three mouse flags goes through a static
 * metadata callback to an instance handler that changes a binding on the plot's ActualController.
 * A Loaded handler sets the font size of each arrow annotation's model.
 */
using SolveRex.ViewModel;
using BelriNor.Properties;
using OxyPlot;
using OxyPlot.Wpf;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.UserControls.RecievedWaveGraph
{
    /// <summary>
    /// RecievedWaveGraph.xaml の相互作用ロジック
    /// </summary>
    public partial class RecievedWaveGraph : UserControl
    {
        /// <summary>
        /// Font size given to each arrow annotation's model in ArrowAnnotationLoaded.
        /// </summary>
        const int NormalFontSize = 15;

        public RecievedWaveGraph()
        {
            InitializeComponent();

            mainGrid.DataContext = this;
        }

        #region プロパティ

        /// <summary>
        /// A static constant that is always 5; nothing here checks it against the number of items
        /// in RecievedWaveArrows.
        /// </summary>
        public static int RecievedWaveArrowsCount => 5;

        /// <summary>
        /// The controller the plot actually uses; all three mouse handlers change their bindings
        /// through it.
        /// </summary>
        public IPlotController PlotController => oxyPlot.ActualController;

        #region IsWaveFlip

        public bool IsWaveFlip
        {
            get { return (bool)GetValue(IsWaveFlipProperty); }
            set { SetValue(IsWaveFlipProperty, value); }
        }

        /// <summary>
        /// Has no callback; its only effect is through bindings in the markup.
        /// </summary>
        public static readonly DependencyProperty IsWaveFlipProperty = DependencyProperty.Register(
            nameof(IsWaveFlip), typeof(bool), typeof(RecievedWaveGraph), new FrameworkPropertyMetadata(false));

        #endregion

        #region IsChangeColorReacievedWave

        public bool IsChangeColorReacievedWave
        {
            get { return (bool)GetValue(IsChangeColorReacievedWaveProperty); }
            set { SetValue(IsChangeColorReacievedWaveProperty, value); }
        }

        public static readonly DependencyProperty IsChangeColorReacievedWaveProperty = DependencyProperty.Register(
            nameof(IsChangeColorReacievedWave), typeof(bool), typeof(RecievedWaveGraph), new FrameworkPropertyMetadata(false));

        #endregion

        #region IsErrorColorRecievedWave

        public bool IsErrorColorRecievedWave
        {
            get { return (bool)GetValue(IsErrorColorRecievedWaveProperty); }
            set { SetValue(IsErrorColorRecievedWaveProperty, value); }
        }

        public static readonly DependencyProperty IsErrorColorRecievedWaveProperty = DependencyProperty.Register(
            nameof(IsErrorColorRecievedWave), typeof(bool), typeof(RecievedWaveGraph), new FrameworkPropertyMetadata(false));

        #endregion

        #region X軸最大値

        public int XAxisMax
        {
            get { return (int)GetValue(XAxisMaxProperty); }
            set { SetValue(XAxisMaxProperty, value); }
        }

        /// <summary>
        /// The X axis defaults to a range of 0 to 255. There is no callback, and nothing checks
        /// that XAxisMin stays below XAxisMax.
        /// </summary>
        public static readonly DependencyProperty XAxisMaxProperty = DependencyProperty.Register(
            nameof(XAxisMax), typeof(int), typeof(RecievedWaveGraph), new FrameworkPropertyMetadata(255));

        #endregion

        #region X軸最小値

        public int XAxisMin
        {
            get { return (int)GetValue(XAxisMinProperty); }
            set { SetValue(XAxisMinProperty, value); }
        }

        public static readonly DependencyProperty XAxisMinProperty = DependencyProperty.Register(
            nameof(XAxisMin), typeof(int), typeof(RecievedWaveGraph), new FrameworkPropertyMetadata(0));

        #endregion

        #region 受光波形データ

        public ObservableCollection<DataPoint> RecievedWave
        {
            get { return (ObservableCollection<DataPoint>)GetValue(RecievedWaveProperty); }
            set { SetValue(RecievedWaveProperty, value); }
        }

        /// <summary>
        /// Defaults to null, so no wave is drawn until a host assigns a collection; the same holds
        /// for the edge, arrow and reference collections.
        /// </summary>
        public static readonly DependencyProperty RecievedWaveProperty = DependencyProperty.Register(
            nameof(RecievedWave), typeof(ObservableCollection<DataPoint>), typeof(RecievedWaveGraph),
            new FrameworkPropertyMetadata((ObservableCollection<DataPoint>)null));

        #endregion

        #region 受光波形エッジデータ

        public ObservableCollection<DataPoint> RecievedWaveEdges
        {
            get { return (ObservableCollection<DataPoint>)GetValue(RecievedWaveEdgesProperty); }
            set { SetValue(RecievedWaveEdgesProperty, value); }
        }

        public static readonly DependencyProperty RecievedWaveEdgesProperty = DependencyProperty.Register(
            nameof(RecievedWaveEdges), typeof(ObservableCollection<DataPoint>), typeof(RecievedWaveGraph),
            new FrameworkPropertyMetadata((ObservableCollection<DataPoint>)null));

        #endregion

        #region 受光波形矢印データ

        public ObservableCollection<ArrowGraphItem> RecievedWaveArrows
        {
            get { return (ObservableCollection<ArrowGraphItem>)GetValue(RecievedWaveArrowsProperty); }
            set { SetValue(RecievedWaveArrowsProperty, value); }
        }

        public static readonly DependencyProperty RecievedWaveArrowsProperty = DependencyProperty.Register(
            nameof(RecievedWaveArrows), typeof(ObservableCollection<ArrowGraphItem>), typeof(RecievedWaveGraph),
            new FrameworkPropertyMetadata((ObservableCollection<ArrowGraphItem>)null));

        #endregion

        #region 校正波形データ

        public ObservableCollection<DataPoint> ReferenceWave
        {
            get { return (ObservableCollection<DataPoint>)GetValue(ReferenceWaveProperty); }
            set { SetValue(ReferenceWaveProperty, value); }
        }

        public static readonly DependencyProperty ReferenceWaveProperty = DependencyProperty.Register(
            nameof(ReferenceWave), typeof(ObservableCollection<DataPoint>), typeof(RecievedWaveGraph),
            new FrameworkPropertyMetadata((ObservableCollection<DataPoint>)null));

        #endregion

        #region 画像出力コマンド

        /// <summary>
        /// Defaults to null, so the host must supply the command; CSVOutputCommand below works the
        /// same way.
        /// </summary>
        public DelegateCommand ImageOutputCommand
        {
            get { return (DelegateCommand)GetValue(ImageOutputCommandProperty); }
            set { SetValue(ImageOutputCommandProperty, value); }
        }

        public static readonly DependencyProperty ImageOutputCommandProperty = DependencyProperty.Register(
            nameof(ImageOutputCommand), typeof(DelegateCommand), typeof(RecievedWaveGraph),
            new FrameworkPropertyMetadata((DelegateCommand)null));

        #endregion

        #region CSV出力コマンド

        public DelegateCommand CSVOutputCommand
        {
            get { return (DelegateCommand)GetValue(CSVOutputCommandProperty); }
            set { SetValue(CSVOutputCommandProperty, value); }
        }

        public static readonly DependencyProperty CSVOutputCommandProperty = DependencyProperty.Register(
            nameof(CSVOutputCommand), typeof(DelegateCommand), typeof(RecievedWaveGraph),
            new FrameworkPropertyMetadata((DelegateCommand)null));

        #endregion


        /// <summary>
        /// Read from the resource class on each get and raises no change notification; the two
        /// button captions below work the same way.
        /// </summary>
        public string YAxisTitle => BelriNor.Properties.Resources.OtherLightReceivingWaveFormYAxisTitle;

        public string ImageOutputButtonContent => BelriNor.Properties.Resources.OtherLightReceivingWaveFormButtonContentImageOutput;

        public string CSVOutputButtonContent => BelriNor.Properties.Resources.OtherLightReceivingWaveFormButtonContentCSVOutput;

        #region マウス操作

        public bool EnableMouseWheel
        {
            get { return (bool)GetValue(EnableMouseWheelProperty); }
            set { SetValue(EnableMouseWheelProperty, value); }
        }

        /// <summary>
        /// The callback runs only when the value changes, so the default true never reaches the
        /// handler, and the wheel keeps the controller's own binding.
        /// </summary>
        public static readonly DependencyProperty EnableMouseWheelProperty = DependencyProperty.Register(
            nameof(EnableMouseWheel), typeof(bool), typeof(RecievedWaveGraph),
            new FrameworkPropertyMetadata(true, new PropertyChangedCallback(MouseWheelEnableChangedCallback)));

        public bool EnableMouseDragLeft
        {
            get { return (bool)GetValue(EnableMouseDragLeftProperty); }
            set { SetValue(EnableMouseDragLeftProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so left-button dragging keeps the controller's own binding until this
        /// is set to true.
        /// </summary>
        public static readonly DependencyProperty EnableMouseDragLeftProperty = DependencyProperty.Register(
            nameof(EnableMouseDragLeft), typeof(bool), typeof(RecievedWaveGraph),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(MouseDragLeftEnableChangedCallback)));

        public bool EnableMouseDragRight
        {
            get { return (bool)GetValue(EnableMouseDragRightProperty); }
            set { SetValue(EnableMouseDragRightProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so the right button keeps the controller's own binding until this is
        /// set to false.
        /// </summary>
        public static readonly DependencyProperty EnableMouseDragRightProperty = DependencyProperty.Register(
            nameof(EnableMouseDragRight), typeof(bool), typeof(RecievedWaveGraph),
            new FrameworkPropertyMetadata(true, new PropertyChangedCallback(MouseDragRightEnableChangedCallback)));

        /// <summary>
        /// Forwards only e.NewValue; the old value is not used by any of the three handlers.
        /// </summary>
        private static void MouseWheelEnableChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is RecievedWaveGraph)
            {
                ((RecievedWaveGraph)d).MouseWheelEnableChanged(e.NewValue);
            }
        }

        private static void MouseDragLeftEnableChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is RecievedWaveGraph)
            {
                ((RecievedWaveGraph)d).MouseDragLeftEnableChanged(e.NewValue);
            }
        }

        private static void MouseDragRightEnableChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is RecievedWaveGraph)
            {
                ((RecievedWaveGraph)d).MouseDragRightEnableChanged(e.NewValue);
            }
        }

        /// <summary>
        /// Only a change to false is handled: it removes the wheel binding. A change to true leaves
        /// the controller as it is.
        /// </summary>
        private void MouseWheelEnableChanged(object value)
        {
            if (value is bool && (bool)value == false)
            {
                PlotController.UnbindMouseWheel();
            }
        }

        /// <summary>
        /// Only a change to true is handled: it binds a left-button press to PanAt, so dragging
        /// with the left button pans the plot.
        /// </summary>
        private void MouseDragLeftEnableChanged(object value)
        {
            if (value is bool && (bool)value == true)
            {
                PlotController.BindMouseDown(OxyMouseButton.Left, PlotCommands.PanAt);
            }
        }

        /// <summary>
        /// Only a change to false is handled: it removes the right-button press binding, which pans
        /// the plot in OxyPlot's default controller.
        /// </summary>
        private void MouseDragRightEnableChanged(object value)
        {
            if (value is bool && (bool)value == false)
            {
                PlotController.UnbindMouseDown(OxyMouseButton.Right);
            }
        }

        #endregion

        #region 矢印アノテーション

        /// <summary>
        /// The sender must be an ArrowAnnotation, or the cast throws. The font size is set on the
        /// model that CreateModel returns.
        /// </summary>
        private void ArrowAnnotationLoaded(object sender, RoutedEventArgs e)
        {
            var arrowAnnotation = (ArrowAnnotation)sender;
            var annotationModel = arrowAnnotation.CreateModel();
            annotationModel.FontSize = NormalFontSize;
        }

        #endregion

        #endregion
    }
}
