/*
 * Draws a two-dimensional area graph on a canvas: grid lines, a filled waveform from the WaveData
 * samples, and optional vertical markers at EdgeA and EdgeB joined by a double-headed arrow. Each
 * drawing method turns data units into pixels by dividing the canvas's actual size by
 * DrawMaxValueX or DrawMaxValueY, so those values set the visible range. Grid and range properties
 * redraw all three layers, wave properties redraw only the waveform, and edge properties redraw
 * only the markers. The mouse wheel narrows or widens the range in steps of five units, and the
 * load, size and visibility handlers rebuild everything through InitializeGraph.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CommonUI.UserControls.Graph2D
{
    /// <summary>
    /// Graph2D.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Graph2D : UserControl
    {
        public Graph2D()
        {
            InitializeComponent();
        }

        #region Dependency Property
        /// <summary>
        /// Full X range in data units; the visible range is this minus
        /// DrawMaxValueXSubtractQuantity. Like every property registered with GridPropertyChanged,
        /// a change redraws the grid, the waveform and the markers.
        /// </summary>
        public static readonly DependencyProperty MaxValueXProperty = DependencyProperty.Register("MaxValueX", typeof(double), typeof(Graph2D), new PropertyMetadata(10.0, new PropertyChangedCallback(GridPropertyChanged)));
        public double MaxValueX
        {
            get { return (double)GetValue(MaxValueXProperty); }
            set { SetValue(MaxValueXProperty, value); }
        }

        /// <summary>
        /// Full Y range in data units; a sample equal to the visible Y maximum touches the top of
        /// the canvas, and zero sits on the bottom edge.
        /// </summary>
        public static readonly DependencyProperty MaxValueYProperty = DependencyProperty.Register("MaxValueY", typeof(double), typeof(Graph2D), new PropertyMetadata(10.0, new PropertyChangedCallback(GridPropertyChanged)));
        public double MaxValueY
        {
            get { return (double)GetValue(MaxValueYProperty); }
            set { SetValue(MaxValueYProperty, value); }
        }

        /// <summary>
        /// Spacing between vertical grid lines in X data units; with a 500 pixel wide canvas, a
        /// visible X range of 10 and this set to 1, lines fall every 50 pixels.
        /// </summary>
        public static readonly DependencyProperty DrawScaleIntervalXProperty = DependencyProperty.Register("DrawScaleIntervalX", typeof(double), typeof(Graph2D), new PropertyMetadata(1.0, new PropertyChangedCallback(GridPropertyChanged)));
        public double DrawScaleIntervalX
        {
            get { return (double)GetValue(DrawScaleIntervalXProperty); }
            set { SetValue(DrawScaleIntervalXProperty, value); }
        }

        public static readonly DependencyProperty DrawScaleIntervalYProperty = DependencyProperty.Register("DrawScaleIntervalY", typeof(double), typeof(Graph2D), new PropertyMetadata(1.0, new PropertyChangedCallback(GridPropertyChanged)));
        public double DrawScaleIntervalY
        {
            get { return (double)GetValue(DrawScaleIntervalYProperty); }
            set { SetValue(DrawScaleIntervalYProperty, value); }
        }

        public static readonly DependencyProperty GridStrokeThicknessProperty = DependencyProperty.Register("GridStrokeThickness", typeof(double), typeof(Graph2D), new PropertyMetadata(1.0, new PropertyChangedCallback(GridPropertyChanged)));
        public double GridStrokeThickness
        {
            get { return (double)GetValue(GridStrokeThicknessProperty); }
            set { SetValue(GridStrokeThicknessProperty, value); }
        }

        /// <summary>
        /// Properties registered with WavePropertyChanged rerun only DrawData and leave the grid
        /// and the markers as they are.
        /// </summary>
        public static readonly DependencyProperty WaveStrokeThicknessProperty = DependencyProperty.Register("WaveStrokeThickness", typeof(double), typeof(Graph2D), new PropertyMetadata(1.0, new PropertyChangedCallback(WavePropertyChanged)));
        public double WaveStrokeThickness
        {
            get { return (double)GetValue(WaveStrokeThicknessProperty); }
            set { SetValue(WaveStrokeThicknessProperty, value); }
        }

        public static readonly DependencyProperty GridStrokeBrushProperty = DependencyProperty.Register("GridStrokeBrush", typeof(SolidColorBrush), typeof(Graph2D), new PropertyMetadata(new SolidColorBrush(Colors.DarkGray), new PropertyChangedCallback(GridPropertyChanged)));
        public SolidColorBrush GridStrokeBrush
        {
            get { return (SolidColorBrush)GetValue(GridStrokeBrushProperty); }
            set { SetValue(GridStrokeBrushProperty, value); }
        }

        public static readonly DependencyProperty WaveStrokeBrushProperty = DependencyProperty.Register("WaveStrokeBrush", typeof(SolidColorBrush), typeof(Graph2D), new PropertyMetadata(new SolidColorBrush(Colors.White), new PropertyChangedCallback(WavePropertyChanged)));
        public SolidColorBrush WaveStrokeBrush
        {
            get { return (SolidColorBrush)GetValue(WaveStrokeBrushProperty); }
            set { SetValue(WaveStrokeBrushProperty, value); }
        }

        public static readonly DependencyProperty WaveFillBrushProperty = DependencyProperty.Register("WaveFillBrush", typeof(SolidColorBrush), typeof(Graph2D), new PropertyMetadata(new SolidColorBrush(Colors.DarkRed), new PropertyChangedCallback(WavePropertyChanged)));
        public SolidColorBrush WaveFillBrush
        {
            get { return (SolidColorBrush)GetValue(WaveFillBrushProperty); }
            set { SetValue(WaveFillBrushProperty, value); }
        }



        public static readonly DependencyProperty GridStrokeOpacityProperty = DependencyProperty.Register("GridStrokeOpacity", typeof(double), typeof(Graph2D), new PropertyMetadata(0.75, new PropertyChangedCallback(GridPropertyChanged)));
        public double GridStrokeOpacity
        {
            get { return (double)GetValue(GridStrokeOpacityProperty); }
            set { SetValue(GridStrokeOpacityProperty, value); }
        }

        public static readonly DependencyProperty WaveOpacityProperty = DependencyProperty.Register("WaveOpacity", typeof(double), typeof(Graph2D), new PropertyMetadata(0.85, new PropertyChangedCallback(WavePropertyChanged)));
        public double WaveOpacity
        {
            get { return (double)GetValue(WaveOpacityProperty); }
            set { SetValue(WaveOpacityProperty, value); }
        }

        /// <summary>
        /// Samples are plotted one per X data unit, so index i sits at X = i. The callback runs
        /// only when a different collection is assigned; adding or changing items in the current
        /// collection does not redraw by itself.
        /// </summary>
        public static readonly DependencyProperty WaveDataProperty = DependencyProperty.Register("WaveData", typeof(ObservableCollection<double>), typeof(Graph2D), new PropertyMetadata(new ObservableCollection<double>(), new PropertyChangedCallback(WavePropertyChanged)));
        public ObservableCollection<double> WaveData
        {
            get { return (ObservableCollection<double>)GetValue(WaveDataProperty); }
            set { SetValue(WaveDataProperty, value); }
        }

        /// <summary>
        /// X position of the first marker in data units; any negative value, including the default
        /// -1, hides both markers and the arrow.
        /// </summary>
        public static readonly DependencyProperty EdgeAProperty = DependencyProperty.Register("EdgeA", typeof(double), typeof(Graph2D), new PropertyMetadata(-1.0, new PropertyChangedCallback(EdgePropertyChanged)));
        public double EdgeA
        {
            get { return (double)GetValue(EdgeAProperty); }
            set { SetValue(EdgeAProperty, value); }
        }

        /// <summary>
        /// X position of the second marker; it is drawn only when it is non-negative, greater than
        /// EdgeA, and EdgeA itself is shown.
        /// </summary>
        public static readonly DependencyProperty EdgeBProperty = DependencyProperty.Register("EdgeB", typeof(double), typeof(Graph2D), new PropertyMetadata(-1.0, new PropertyChangedCallback(EdgePropertyChanged)));
        public double EdgeB
        {
            get { return (double)GetValue(EdgeBProperty); }
            set { SetValue(EdgeBProperty, value); }
        }



        /// <summary>
        /// Visible X maximum in data units; with MaxValueX 100 and a subtract quantity of 10, the
        /// canvas width spans 90 units.
        /// </summary>
        public double DrawMaxValueX
        {
            get { return MaxValueX - DrawMaxValueXSubtractQuantity; }
        }

        public double DrawMaxValueY
        {
            get { return MaxValueY - DrawMaxValueYSubtractQuantity; }
        }

        /// <summary>
        /// These are plain properties, not dependency properties, so setting them triggers no
        /// redraw; the mouse wheel handler changes them and then calls InitializeGraph itself.
        /// </summary>
        public double DrawMaxValueXSubtractQuantity { get; set; }
        public double DrawMaxValueYSubtractQuantity { get; set; }
        #endregion Dependency Property

        #region PropertyChangedCallback
        /// <summary>
        /// Before redrawing, resets a subtract quantity to 0 once it is not less than the new
        /// maximum, falling back to the full range; lowering MaxValueX from 100 to 20 with a
        /// subtract quantity of 25 resets it and shows all 20 units. Unlike InitializeGraph, this
        /// redraws without checking Visibility.
        /// </summary>
        private static void GridPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Graph2D ThisControl = d as Graph2D;
            if (ThisControl != null)
            {
                if (ThisControl.DrawMaxValueXSubtractQuantity >= ThisControl.MaxValueX) ThisControl.DrawMaxValueXSubtractQuantity = 0;
                if (ThisControl.DrawMaxValueYSubtractQuantity >= ThisControl.MaxValueY) ThisControl.DrawMaxValueYSubtractQuantity = 0;
                ThisControl.DrawGridLines();
                ThisControl.DrawData();
                ThisControl.DrawWorkAreaDisplay();
            }
        }

        private static void WavePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Graph2D ThisControl = d as Graph2D;
            if (ThisControl != null)
            {
                ThisControl.DrawData();
            }
        }

        private static void EdgePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Graph2D ThisControl = d as Graph2D;
            if (ThisControl != null)
            {
                ThisControl.DrawWorkAreaDisplay();
            }
        }
        #endregion PropertyChangedCallback

        /// <summary>
        /// A forward wheel turn (positive Delta) zooms in by growing each subtract quantity by 5
        /// while the result stays below its maximum; a backward turn shrinks it by 5 while at least
        /// 5 remains. With MaxValueX 10, one forward notch takes the visible X range from 10 to 5,
        /// and a second notch is refused because 10 is not less than 10. The axes are checked
        /// independently, so one can stop zooming while the other continues.
        /// </summary>
        private void CanvasViewArea_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (DrawMaxValueXSubtractQuantity + 5 < MaxValueX)
                {
                    DrawMaxValueXSubtractQuantity += 5;
                }

                if (DrawMaxValueYSubtractQuantity + 5 < MaxValueY)
                {
                    DrawMaxValueYSubtractQuantity += 5;
                }
            }
            else if (e.Delta < 0)
            {
                if (DrawMaxValueXSubtractQuantity >= 5)
                {
                    DrawMaxValueXSubtractQuantity -= 5;
                }
                if (DrawMaxValueYSubtractQuantity >= 5)
                {
                    DrawMaxValueYSubtractQuantity -= 5;
                }
            }

            // Redraws even when neither quantity changed, for example at a zoom limit.
            InitializeGraph();

            // Marks the wheel event handled so it does not keep routing to ancestor elements.
            e.Handled = true;
        }

        private void Graph2D_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeGraph();
        }

        /// <summary>
        /// Graph2D가 UnLoad되는 때 경로에 할당된 메모리는 풀어준다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Graph2D_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing Data drops each Path's reference to its geometry; the next load, size or
            // visibility change rebuilds them through InitializeGraph.
            workAreaDisplayPathArrow.Data = null;
            workAreaDisplayPath.Data = null;
            wavePath.Data = null;
            gridLineHorizontal.Data = null;
            gridLineVertical.Data = null;
        }

        private void Graph2D_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InitializeGraph();
        }

        private void Graph2D_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            InitializeGraph();
        }

        /// <summary>
        /// 그래프 초기화 함수
        /// 그리드, 데이터, 작업영역 출력을 수행한다.
        /// </summary>
        private void InitializeGraph()
        {
            // Checks this control's own Visibility setting rather than IsVisible, so a control set
            // to Visible still redraws while its parent is hidden.
            if (Visibility == Visibility.Visible)
            {
                DrawGridLines();
                DrawData();
                DrawWorkAreaDisplay();
            }
        }

        private void DrawData()
        {
            // DrawDataLines reads WaveData[0] unconditionally, so a null or empty collection must
            // stop here; in that case the previously drawn waveform stays on the path.
            if (WaveData == null || WaveData.Count == 0) return;

            DrawDataLines();
        }

        private void DrawGridLines()
        {
            gridLineHorizontal.Data = null;
            gridLineVertical.Data = null;

            StreamGeometry HorizontalStreamGeometry = new StreamGeometry();
            using (StreamGeometryContext HRSGC = HorizontalStreamGeometry.Open())
            {
                #region HorizontalGridLines
                // This block draws vertical lines spanning the full height; the step is the canvas
                // width per visible X unit times the X interval.
                double tStep = ((canvasViewArea.ActualWidth / DrawMaxValueX) * DrawScaleIntervalX);
                // Starts at the left edge and stops before the right edge: width 500 with a 50
                // pixel step gives ten lines at 0, 50, ..., 450 and none at 500. A zero width
                // draws nothing.
                for (double X = 0; X < canvasViewArea.ActualWidth; X = (X + tStep))
                {
                    HRSGC.BeginFigure(new Point(X, 0), false, false);
                    HRSGC.LineTo(new Point(X, canvasViewArea.ActualHeight), true, false);
                }
                // Freezing makes the geometry read-only, so WPF need not track changes to it.
                HorizontalStreamGeometry.Freeze();
                gridLineHorizontal.Data = HorizontalStreamGeometry;
                #endregion HorizontalGridLines
                HorizontalStreamGeometry = null;
            }

            StreamGeometry VerticalStreamGeometry = new StreamGeometry();
            using (StreamGeometryContext VRSGC = VerticalStreamGeometry.Open())
            {
                #region VerticalGridLines
                // This block draws horizontal lines spanning the full width, stepping up from the
                // bottom by the canvas height per visible Y unit times the Y interval.
                double tStep = ((canvasViewArea.ActualHeight / DrawMaxValueY) * DrawScaleIntervalY);
                // Includes the bottom edge but stops before the top: height 300 with a 30 pixel
                // step gives lines at 300, 270, ..., 30.
                for (double Y = canvasViewArea.ActualHeight; Y > 0; Y = (Y - tStep))
                {
                    VRSGC.BeginFigure(new Point(0, Y), false, false);
                    VRSGC.LineTo(new Point(canvasViewArea.ActualWidth, Y), true, false);
                }
                VerticalStreamGeometry.Freeze();
                gridLineVertical.Data = VerticalStreamGeometry;
                #endregion VerticalGridLines
                VerticalStreamGeometry = null;
            }
        }

        private void DrawDataLines()
        {
            wavePath.Data = null;

            // Pixels per data unit on each axis; sample i lands at X = i * WidthData, so indexes
            // beyond the visible X maximum fall past the right edge of the canvas.
            double WidthData = (canvasViewArea.ActualWidth / DrawMaxValueX);
            double HeightData = (canvasViewArea.ActualHeight / DrawMaxValueY);

            int DataStart = 0;
            StreamGeometry WaveStreamGeometry = new StreamGeometry();
            using (StreamGeometryContext DSGC = WaveStreamGeometry.Open())
            {
                #region StreamGeometry Data Initialize Setting
                // The figure is filled and starts at the bottom-left corner, so the area under the
                // curve, down to the canvas bottom, is painted.
                DSGC.BeginFigure(new Point(0, canvasViewArea.ActualHeight), true, false);
                // Y is flipped because canvas Y grows downward: with height 300 and a visible Y
                // maximum of 10 (30 pixels per unit), a sample of 4 sits (10 - 4) * 30 = 180
                // pixels from the top. Values above the visible maximum give a negative Y and rise
                // above the top edge.
                DSGC.LineTo(new Point(0, ((DrawMaxValueY - WaveData[DataStart]) * HeightData)), true, false);
                #endregion StreamGeometry Data Initialize Setting
                #region StreamGeometry Data Left -> Right
                DataStart++;
                for (; DataStart < WaveData.Count; DataStart++)
                {
                    double X = (DataStart * WidthData);
                    double Y = ((DrawMaxValueY - WaveData[DataStart]) * HeightData);

                    DSGC.LineTo(new Point(X, Y), true, false);
                }
                #endregion StreamGeometry Data Left -> Right
                #region StreamGeometry Data Final Setting
                // Drops to the bottom-right corner and returns to the start, closing the filled
                // shape along the canvas bottom whether the last sample lies short of or past the
                // right edge.
                DSGC.LineTo(new Point(canvasViewArea.ActualWidth, canvasViewArea.ActualHeight), true, false);
                DSGC.LineTo(new Point(0, canvasViewArea.ActualHeight), true, false);
                #endregion StreamGeometry Data Final Setting
                WaveStreamGeometry.Freeze();
                wavePath.Data = WaveStreamGeometry;
            }
            WaveStreamGeometry = null;
        }

        private void DrawWorkAreaDisplay()
        {
            workAreaDisplayPath.Data = null;
            workAreaDisplayPathArrow.Data = null;

            bool DisplayEdgeA = false;
            bool DisplayEdgeAB = false;

            if (EdgeA >= 0)
            {
                DisplayEdgeA = true;
            }

            // DisplayEdgeAB can be true while EdgeA is negative (EdgeA -1, EdgeB 3), but every use
            // below also requires DisplayEdgeA, so EdgeB never appears on its own.
            if (EdgeB >= 0 && EdgeA < EdgeB)
            {
                DisplayEdgeAB = true;
            }

            // Markers are placed by X alone: EdgeA 2 at 50 pixels per unit puts its line at X =
            // 100.
            double WidthData = (canvasViewArea.ActualWidth / DrawMaxValueX);
            double HeightData = (canvasViewArea.ActualHeight / DrawMaxValueY);
            // EdgeA
            if (DisplayEdgeA)
            {
                StreamGeometry EdgeStreamGeometry = new StreamGeometry();

                using (StreamGeometryContext ESGC = EdgeStreamGeometry.Open())
                {
                    #region EdgeA Data Path Initialize Setting
                    // Each marker is its own figure, running from the top to the bottom of the
                    // canvas at the edge's X position.
                    ESGC.BeginFigure(new Point(WidthData * EdgeA, 0), true, false);
                    ESGC.LineTo(new Point(WidthData * EdgeA, canvasViewArea.ActualHeight), true, false);
                    #endregion EdgeA Data Path Initialize Setting
                    #region EdgeB Data Path Initialize Setting
                    if (DisplayEdgeAB)
                    {
                        ESGC.BeginFigure(new Point(WidthData * EdgeB, 0), true, false);
                        ESGC.LineTo(new Point(WidthData * EdgeB, canvasViewArea.ActualHeight), true, false);
                    }
                    #endregion EdgeB Data Path Initialize Setting
                    EdgeStreamGeometry.Freeze();
                    workAreaDisplayPath.Data = EdgeStreamGeometry;
                }
                EdgeStreamGeometry = null;
            }

            if (DisplayEdgeA && DisplayEdgeAB)
            {
                // The connecting arrow sits three quarters of the way down the canvas; a height of
                // 300 puts it at Y = 225.
                double Line = (canvasViewArea.ActualHeight * 0.75);

                StreamGeometry DisplayWorkAreaStreamGeometry = new StreamGeometry();

                using (StreamGeometryContext DSGC = DisplayWorkAreaStreamGeometry.Open())
                {
                    Point edgeAPoint = new Point(WidthData * EdgeA, Line);
                    Point edgeBPoint = new Point(WidthData * EdgeB, Line);

                    #region Line
                    DSGC.BeginFigure(edgeAPoint, true, false);
                    DSGC.LineTo(edgeBPoint, true, false);
                    #endregion Line
                    #region ArrowA
                    // Two short strokes from the EdgeA point, 15 pixels right and 5 up or down,
                    // form an arrowhead pointing left at the marker; with EdgeA at X 100 they end
                    // at (115, Line - 5) and (115, Line + 5).
                    DSGC.BeginFigure(edgeAPoint, true, false);
                    DSGC.LineTo(new Point(WidthData * EdgeA + 15, Line - 5), true, false);

                    DSGC.BeginFigure(edgeAPoint, true, false);
                    DSGC.LineTo(new Point(WidthData * EdgeA + 15, Line + 5), true, false);
                    #endregion ArrowA
                    #region ArrowB
                    // A mirrored arrowhead at EdgeB, with strokes running 15 pixels left, points
                    // right at the second marker.
                    DSGC.BeginFigure(edgeBPoint, true, false);
                    DSGC.LineTo(new Point(WidthData * EdgeB - 15, Line - 5), true, false);

                    DSGC.BeginFigure(edgeBPoint, true, false);
                    DSGC.LineTo(new Point(WidthData * EdgeB - 15, Line + 5), true, false);
                    #endregion ArrowB

                    DisplayWorkAreaStreamGeometry.Freeze();
                    workAreaDisplayPathArrow.Data = DisplayWorkAreaStreamGeometry;
                }
                DisplayWorkAreaStreamGeometry = null;
            }
        }
    }
}
