/*
 * Draws a zoomable, pannable waveform chart made of grid lines, a filled waveform path and two
 * rulers, all positioned by shared matrix transforms. Mouse input (drag, wheel over the area or a
 * ruler, double-click) goes to TranslateGraph or ScalingGraph. Those update the view-area matrix,
 * clamp it with LimitScaling and LimitTranslate, copy its scale and offsets into the waveform and
 * ruler-area matrices, and recompute ViewRange. Redraw then switches each axis's detail mode when
 * its scale crosses DetailScale, rebuilds the grid if a mode changed, and passes the scale and
 * ViewRange to the rulers. Grid and waveform geometry depend on the control's actual sizes, so
 * both are rebuilt on Loaded and on later size changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using AldaTia.Utilities.Helpers;

namespace CommonUI.UserControls.Graph
{
    /// <summary>
    /// Graph.xaml の相互作用ロジック
    /// </summary>
    public partial class Graph : UserControl
    {
        #region constant

        /// <summary> 拡大率下限 </summary>
        private const double SCALEDOWNLIMIT = 1.0;

        /// <summary> 拡大率上限 </summary>
        private const double SCALEUPLIMIT = 10.0;

        /// <summary> 拡大アニメーション範囲 </summary>
        private const double EXPANSIONANIMATIONDELTA = 1.6;

        #endregion

        #region written properties

        /// <summary> 目盛りの幅初期値 </summary>
        public static readonly DependencyProperty GridStrokeThicknessProperty = DependencyProperty.Register(
            "GridStrokeThickness",
            typeof(double),
            typeof(Graph),
            new PropertyMetadata(1.0d));

        /// <summary> 横軸目盛りの数初期値 </summary>
        public static readonly DependencyProperty HorizontalMemoriCountProperty = DependencyProperty.Register(
            "HorizontalMemoriCount",
            typeof(int),
            typeof(Graph),
            new PropertyMetadata(20));

        /// <summary> 縦軸目盛りの数初期値 </summary>
        public static readonly DependencyProperty VerticalMemoriCountProperty = DependencyProperty.Register(
            "VerticalMemoriCount",
            typeof(int),
            typeof(Graph),
            new PropertyMetadata(20));

        /// <summary> 横軸目盛りの間隔初期値 </summary>
        public static readonly DependencyProperty HorizontalMemoriIntervalProperty = DependencyProperty.Register(
            "HorizontalMemoriInterval",
            typeof(int),
            typeof(Graph),
            new PropertyMetadata(1));

        /// <summary> 縦軸目盛りの間隔初期値 </summary>
        public static readonly DependencyProperty VerticalMemoriIntervalProperty = DependencyProperty.Register(
            "VerticalMemoriInterval",
            typeof(int),
            typeof(Graph),
            new PropertyMetadata(1));

        /// <summary> 横軸表示拡大率 </summary>
        public static readonly DependencyProperty HorizontalDisplayScaleProperty = DependencyProperty.Register(
            "HorizontalDisplayScale",
            typeof(double),
            typeof(Graph),
            new PropertyMetadata(1.0d));

        /// <summary> 縦軸表示拡大率 </summary>
        public static readonly DependencyProperty VerticalDisplayScaleProperty = DependencyProperty.Register(
            "VerticalDisplayScale",
            typeof(double),
            typeof(Graph),
            new PropertyMetadata(1.0d));

        /// <summary> 詳細表示モード起動拡大率 </summary>
        public static readonly DependencyProperty DetailScaleProperty = DependencyProperty.Register(
            "DetailScale",
            typeof(double),
            typeof(Graph),
            new PropertyMetadata(10.0d));

        /// <summary> ルーラー目盛りサイズ </summary>
        public static readonly DependencyProperty RulerSizeProperty = DependencyProperty.Register(
            "RulerSize",
            typeof(int),
            typeof(Graph),
            new PropertyMetadata(50));

        /// <summary> 表示範囲(座標) </summary>
        public static readonly DependencyProperty ViewRangeProperty = DependencyProperty.Register(
            "ViewRange",
            typeof(Rect),
            typeof(Graph),
            new PropertyMetadata(new Rect()));

        /// <summary> 表示波形データ </summary>
        public static readonly DependencyProperty WaveformDataProperty = DependencyProperty.Register(
            "WaveformData",
            typeof(ObservableCollection<double>),
            typeof(Graph),
            new PropertyMetadata(null, WaveformDataPropertyChanged));

        /// <summary> 波形の線色 </summary>
        public static readonly DependencyProperty WaveformStrokeProperty = DependencyProperty.Register(
            "WaveformStroke",
            typeof(SolidColorBrush),
            typeof(Graph),
            new PropertyMetadata(new SolidColorBrush(Colors.Red)));

        /// <summary> 波形の線幅 </summary>
        public static readonly DependencyProperty WaveformStrokeThicknessProperty = DependencyProperty.Register(
            "WaveformStrokeThickness",
            typeof(double),
            typeof(Graph),
            new PropertyMetadata(1.0d));

        /// <summary> 波形の塗りつぶし色 </summary>
        public static readonly DependencyProperty WaveformFillProperty = DependencyProperty.Register(
            "WaveformFill",
            typeof(SolidColorBrush),
            typeof(Graph),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 255, 155, 155))));

        #endregion

        #region written properties setting

        /// <summary> 目盛りの幅 </summary>
        public double GridStrokeThickness
        {
            get { return (double)GetValue(GridStrokeThicknessProperty); }
            set { SetValue(GridStrokeThicknessProperty, value); }
        }

        /// <summary> 横軸目盛りの数 </summary>
        public int HorizontalMemoriCount
        {
            get { return (int)GetValue(HorizontalMemoriCountProperty); }
            set { SetValue(HorizontalMemoriCountProperty, value); }
        }

        /// <summary> 縦軸目盛りの数 </summary>
        public int VerticalMemoriCount
        {
            get { return (int)GetValue(VerticalMemoriCountProperty); }
            set { SetValue(VerticalMemoriCountProperty, value); }
        }

        /// <summary> 横軸目盛りの間隔 </summary>
        public int HorizontalMemoriInterval
        {
            get { return (int)GetValue(HorizontalMemoriIntervalProperty); }
            set { SetValue(HorizontalMemoriIntervalProperty, value); }
        }

        /// <summary> 縦軸目盛りの間隔 </summary>
        public int VerticalMemoriInterval
        {
            get { return (int)GetValue(VerticalMemoriIntervalProperty); }
            set { SetValue(VerticalMemoriIntervalProperty, value); }
        }

        /// <summary> 横軸表示拡大率 </summary>
        public double HorizontalDisplayScale
        {
            get { return (double)GetValue(HorizontalDisplayScaleProperty); }
            set { SetValue(HorizontalDisplayScaleProperty, value); }
        }

        /// <summary> 縦軸表示拡大率 </summary>
        public double VerticalDisplayScale
        {
            get { return (double)GetValue(VerticalDisplayScaleProperty); }
            set { SetValue(VerticalDisplayScaleProperty, value); }
        }

        /// <summary> 横軸表示拡大詳細モード起動拡大率 </summary>
        public double DetailScale
        {
            get { return (double)GetValue(DetailScaleProperty); }
            set { SetValue(DetailScaleProperty, value); }
        }

        /// <summary> ルーラー目盛りサイズ </summary>
        public int RulerSize
        {
            get { return (int)GetValue(RulerSizeProperty); }
            set { SetValue(RulerSizeProperty, value); }
        }

        /// <summary> 表示範囲(座標) </summary>
        public Rect ViewRange
        {
            get { return (Rect)GetValue(ViewRangeProperty); }
            set { SetValue(ViewRangeProperty, value); }
        }

        /// <summary> 表示波形データ </summary>
        public ObservableCollection<double> WaveformData
        {
            get { return (ObservableCollection<double>)GetValue(WaveformDataProperty); }
            set { SetValue(WaveformDataProperty, value); }
        }

        /// <summary> 波形の線色 </summary>
        public SolidColorBrush WaveformStroke
        {
            get { return (SolidColorBrush)GetValue(WaveformStrokeProperty); }
            set { SetValue(WaveformStrokeProperty, value); }
        }

        /// <summary> 波形の線幅 </summary>
        public double WaveformStrokeThickness
        {
            get { return (double)GetValue(WaveformStrokeThicknessProperty); }
            set { SetValue(WaveformStrokeThicknessProperty, value); }
        }

        /// <summary> 波形の塗りつぶし色 </summary>
        public SolidColorBrush WaveformFill
        {
            get { return (SolidColorBrush)GetValue(WaveformFillProperty); }
            set { SetValue(WaveformFillProperty, value); }
        }

        /// <summary>
        /// Set only by Redraw, which turns it on when HorizontalDisplayScale reaches DetailScale
        /// and off below it; DrawGridLines reads it to add the extra vertical lines. With the
        /// defaults (DetailScale 10, upper limit 10) it is on only at maximum zoom.
        /// </summary>
        public bool HorizontalDetailMode { get; private set; }

        /// <summary>
        /// Vertical counterpart of HorizontalDetailMode, driven by VerticalDisplayScale and read by
        /// DrawGridLines for the extra horizontal lines.
        /// </summary>
        public bool VerticalDetailMode { get; private set; }

        #endregion

        #region property changed callback

        /// <summary>
        /// Runs only when the property is given a different collection; adding or changing items in
        /// the same ObservableCollection does not raise this callback. If the collection is
        /// assigned before layout, the actual sizes used by DrawWaveform are still zero, and Loaded
        /// draws the waveform again.
        /// </summary>
        private static void WaveformDataPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var graph = d as Graph;

            if (graph != null)
                graph.DrawWaveform();
        }

        #endregion

        /// <summary> 拡大アニメーションタイマー </summary>
        private DispatcherTimer expansionAnimationTimer = new DispatcherTimer();

        /// <summary> 前回描画時の横軸表示拡大率 </summary>
        private double horizontalLastDrawScale;

        /// <summary> 前回描画時の縦軸表示拡大率 </summary>
        private double verticalLastDrawScale;

        /// <summary> 描画用波形 </summary>
        private ObservableCollection<double> drawingWaveforms;

        /// <summary> ドラッグ開始地点 </summary>
        private Point dragStartPoint;

        /// <summary> わざとSizeChangedするときの初回フラグ </summary>
        private bool isInitialSizeChanged;

        /// <summary> 拡大アニメーション発動将校 </summary>
        private bool isNowExpansionAnimation;

        /// <summary> 拡大アニメーションの中心点 </summary>
        private Point expansionAnimationCenter;

        /// <summary> 拡大アニメーションの目標拡大率 </summary>
        private double expansionAnimationTargetScale;

        public Graph()
        {
            InitializeComponent();
        }

        #region event handler from views

        /// <summary> 表示領域でマウスの左ボタンを押したときのイベント </summary>
        private void GridViewArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ダブルクリックなら拡大アニメーションを発動する。
            if (e.ClickCount >= 2 && !isNowExpansionAnimation)
            {
                // Position is taken relative to the whole control, the same space the drag and
                // wheel handlers use for ScalingGraph's centre.
                expansionAnimationCenter = e.GetPosition(this);

                // The isNowExpansionAnimation check above keeps a second double-click from
                // starting another timer while one is still running.
                ExecExpansionAnimation();
            }

            // Recorded on every press, including a double-click, so the next MouseMove measures
            // its offset from this point.
            dragStartPoint = e.GetPosition(this);
        }

        /// <summary> 表示領域でマウスを動かした時のイベント </summary>
        private void GridViewArea_MouseMove(object sender, MouseEventArgs e)
        {
            // Reads the global button state instead of tracking a press flag, so a drag that began
            // outside the area still pans once the pointer moves over it with the button held.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                Cursor = Cursors.SizeAll;

                var currentPosition = e.GetPosition(this);

                // The offset is the movement since the previous event, not since the press: moving
                // from (100,50) to (110,45) pans by (10,-5).
                double offsetX = currentPosition.X - dragStartPoint.X;
                double offsetY = currentPosition.Y - dragStartPoint.Y;

                TranslateGraph(offsetX, offsetY);

                // Resetting the start point keeps each offset incremental; without it every move
                // would re-apply the whole distance since the press.
                dragStartPoint = e.GetPosition(this);

                e.Handled = true;
            }
            else
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary> 表示領域でマウスのスクロールホイールを使ったときのイベント </summary>
        private void GridViewArea_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Both axes get the same factor here, while the ruler handlers scale only their own
            // axis.
            double scalingFactor = GetScalingFactor(e);

            ScalingGraph(scalingFactor, scalingFactor, e.GetPosition(this));
            // The argument true is passed as the rulers' isCoercionRedraw flag.
            Redraw(true);

            e.Handled = true;
        }

        /// <summary> 表示領域でマウスの左ボタンを離したときのイベント </summary>
        private void GridViewArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Redraw(true);
        }

        /// <summary> 表示領域でマウスがグラフ外に出たときのイベント </summary>
        private void GridViewArea_MouseLeave(object sender, MouseEventArgs e)
        {
            Redraw(true);
        }

        /// <summary> 横軸ルーラーでマウスのスクロールホイールを動かしたときのイベント </summary>
        private void HorizontalRuler_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            double scalingFactor = GetScalingFactor(e);

            // The centre point is relative to the horizontal ruler, and the vertical factor of 1.0
            // leaves the Y scale unchanged.
            ScalingGraph(scalingFactor, 1.0d, e.GetPosition(horizontalRuler));
            Redraw(true);

            e.Handled = true;
        }

        /// <summary> 縦軸ルーラーでマウスのスクロールホイールを動かしたときのイベント </summary>
        private void VerticalRuler_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            double scalingFactor = GetScalingFactor(e);

            // Only the Y scale changes; the X factor is 1.0 and the centre point is relative to
            // the vertical ruler.
            ScalingGraph(1.0d, scalingFactor, e.GetPosition(verticalRuler));
            Redraw(true);

            e.Handled = true;
        }

        /// <summary> UserControlのサイズが変わった時 </summary>
        private void UserControlGraph_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // 初期化時にこれが呼ばれてDrawが初期化より先に走るのを防止。
            if (!isInitialSizeChanged)
            {
                isInitialSizeChanged = true;
                return;
            }

            // Later size changes rebuild both geometries because their line spacing and sample
            // spacing come from the actual sizes.
            DrawGridLines();
            DrawWaveform();

            Redraw(true);
        }

        /// <summary> UserControlが読み込まれた時 </summary>
        private void UserControlGraph_Loaded(object sender, RoutedEventArgs e)
        {
            // First full draw, at a point where the areas have their actual sizes.
            DrawGridLines();
            DrawWaveform();
        }
        #endregion

        #region private method

        #region drawing method

        private void DrawGridLines()
        {
            var geometry = new StreamGeometry();

            using (var context = geometry.Open())
            {
                // Spacing of horizontal lines: a 400-pixel-high canvas with VerticalMemoriCount 20
                // gives 20 pixels. The loop runs from 0 to count-1, so no line is drawn at the
                // bottom edge. A count of zero gives an infinite interval and the loop does not
                // run.
                double interval = canvasViewArea.ActualHeight / VerticalMemoriCount;

                // Draw large lines
                for (int i = 0; i < VerticalMemoriCount; i++)
                {
                    // Only every VerticalMemoriInterval-th index draws a line; with 20 lines and
                    // an interval of 5, only rows 0, 5, 10 and 15 are drawn. An interval of zero
                    // makes the modulo throw DivideByZeroException.
                    if (i % VerticalMemoriInterval == 0)
                    {
                        // Each line is its own unfilled, open figure inside one StreamGeometry, so
                        // all grid lines render through the single pathHorizontalGrid.
                        context.BeginFigure(
                            new Point(0.0, i * interval),
                            false,          /* is filled */
                            false);         /* is closed */
                        context.LineTo(new Point(
                            canvasViewArea.ActualWidth,
                            i * interval),
                            true,           /* is stroked */
                            false);         /* is smoothjoin */

                        // Draw detail lines
                        if (VerticalDetailMode)
                        {
                            // The detail spacing is a tenth of a major step, using SCALEUPLIMIT
                            // (10) as the divisor.
                            double detailInterval = interval / SCALEUPLIMIT;
                            // Integer division happens before the multiply: interval 4 gives
                            // 4/2*10 = 20 tenths (two major steps below the major line), and
                            // interval 1 gives 1/2 = 0, which puts the line on the major line
                            // itself.
                            double startPoint = VerticalMemoriInterval / 2 * 10;

                            context.BeginFigure(
                                new Point(0.0, i * interval + startPoint * detailInterval),
                                false,          /* is filled */
                                false);         /* is closed */
                            context.LineTo(new Point(
                                canvasViewArea.ActualWidth,
                                i * interval + startPoint * detailInterval),
                                true,           /* is stroked */
                                false);         /* is smoothjoin */
                        }
                    }
                }

                // Freezing makes the finished geometry read-only before it is assigned to the
                // path.
                geometry.Freeze();
                pathHorizontalGrid.Data = geometry;
            }

            // 縦線
            geometry = new StreamGeometry();

            using (var context = geometry.Open())
            {
                // Same scheme as above along X: the canvas width divided by HorizontalMemoriCount,
                // one vertical line per selected index.
                double interval = canvasViewArea.ActualWidth / HorizontalMemoriCount;

                // Draw large lines
                for (int i = 0; i < HorizontalMemoriCount; i++)
                {
                    if (i % HorizontalMemoriInterval == 0)
                    {
                        context.BeginFigure(
                            new Point(i * interval, 0.0),
                            false,          /* is filled */
                            false);         /* is closed */
                        context.LineTo(new Point(
                            i * interval,
                            canvasViewArea.ActualHeight),
                            true,           /* is stroked */
                            false);         /* is smoothjoin */

                        // Draw detail lines
                        if (HorizontalDetailMode)
                        {
                            double detailInterval = interval / SCALEUPLIMIT;
                            // Same integer arithmetic as the vertical case, so
                            // HorizontalMemoriInterval 1 gives an offset of 0 and 4 gives 20
                            // tenths of a step.
                            double startPoint = HorizontalMemoriInterval / 2 * 10;

                            context.BeginFigure(
                                new Point(i * interval + startPoint * detailInterval, 0.0),
                                false,          /* is filled */
                                false);         /* is closed */
                            context.LineTo(new Point(
                                i * interval + startPoint * detailInterval,
                                canvasViewArea.ActualHeight),
                                true,           /* is stroked */
                                false);         /* is smoothjoin */
                        }
                    }
                }

                geometry.Freeze();
                pathVerticalGrid.Data = geometry;
            }
        }

        /// <summary>
        /// Builds the filled waveform from a copy of WaveformData, with one sample per horizontal
        /// grid step. It returns early when no data is set. The display scale is baked into the
        /// geometry transform, while ScalingGraph and TranslateGraph supply the pan offset through
        /// matrixWaveform.
        /// </summary>
        private void DrawWaveform()
        {
            if (WaveformData == null)
            {
                return;
            }

            // The drawing works on a deep copy, so the bound collection is only read here.
            drawingWaveforms = DeepCopyHelper.DeepCopy(WaveformData);    // 元データ保護

            // Clearing first keeps redraws from stacking: each call leaves exactly one Grid
            // holding the new path.
            canvasWaveform.Children.Clear();

            // These sizes come from gridViewArea, while DrawGridLines uses canvasViewArea. Sample
            // i sits at x = i * intervalX, so with width 800 and count 20, sample 3 is at x = 60.
            double intervalX = gridViewArea.ActualWidth / HorizontalMemoriCount;
            double intervalY = gridViewArea.ActualHeight / VerticalMemoriCount;

            var gridWaveLine = new System.Windows.Controls.Grid();

            canvasWaveform.Children.Add(gridWaveLine);

            // The inner loop consumes every remaining sample, so for non-empty data this outer
            // loop makes one pass and one path. Empty data adds only the empty Grid.
            for (int i = 0; i < drawingWaveforms.Count;)
            {
                var pathGeometry = new StreamGeometry();

                using (var geometryContext = pathGeometry.Open())
                {
                    // The figure starts at the bottom edge under the first sample and is marked
                    // filled, so the area under the curve is painted.
                    geometryContext.BeginFigure(new Point(i * intervalX, gridViewArea.ActualHeight), true, false);
                    // Values count grid steps up from the bottom: height 400 and
                    // VerticalMemoriCount 20 give intervalY 20, so a value of 5 maps to (20-5)*20
                    // = 300 pixels from the top, and a value of 20 maps to the top edge.
                    geometryContext.LineTo(new Point(i * intervalX, (VerticalMemoriCount - drawingWaveforms[i]) * intervalY), true, false);

                    i++;

                    for (; i < drawingWaveforms.Count; i++)
                    {
                        var y = (VerticalMemoriCount - drawingWaveforms[i]) * intervalY;

                        geometryContext.LineTo(new Point(i * intervalX, y), true, false);
                    }

                    // Dropping to the bottom-right corner and then the bottom-left corner closes
                    // the filled region along the bottom edge, even though the figure is not
                    // flagged as closed.
                    geometryContext.LineTo(new Point(gridViewArea.ActualWidth, gridViewArea.ActualHeight), true, false);
                    geometryContext.LineTo(new Point(0, gridViewArea.ActualHeight), true, false);

                    // 表示拡大率による表示比の調整
                    pathGeometry.Transform = new MatrixTransform(new Matrix
                    {
                        M11 = HorizontalDisplayScale,
                        M22 = VerticalDisplayScale
                    });

                    pathGeometry.Freeze();

                    var pathLine = new Path
                    {
                        Data = pathGeometry,
                        Style = (Style)Resources["Waveform"]
                    };

                    var user = pathLine as UIElement;

                    if (pathLine != null)
                        gridWaveLine.Children.Add(user);
                }
            }

        }

        /// <summary> 横軸表示拡大率に応じて詳細表示設定・目盛り・ルーラーの再描画を行う </summary>
        private void Redraw(bool isCoercionRedraw = false)
        {
            // 不要な詳細描画を省けるように詳細モードを見る。
            if (HorizontalDetailMode && HorizontalDisplayScale < DetailScale)
            {
                // Each of the four checks rebuilds the grid only when a mode actually flips, so a
                // zoom that stays on one side of DetailScale does not regenerate the geometry.
                HorizontalDetailMode = false;
                DrawGridLines();
            }
            if (!HorizontalDetailMode && HorizontalDisplayScale >= DetailScale)
            {
                HorizontalDetailMode = true;
                DrawGridLines();
            }
            if (VerticalDetailMode && VerticalDisplayScale < DetailScale)
            {
                VerticalDetailMode = false;
                DrawGridLines();
            }
            if (!VerticalDetailMode && VerticalDisplayScale >= DetailScale)
            {
                VerticalDetailMode = true;
                DrawGridLines();
            }

            // Thickness is divided by the current scale: 1.0 at scale 4 becomes 0.25. Horizontal
            // lines use the vertical scale because their thickness runs along Y, and vertical
            // lines use the horizontal scale.
            pathHorizontalGrid.StrokeThickness = GridStrokeThickness / VerticalDisplayScale;
            pathVerticalGrid.StrokeThickness = GridStrokeThickness / HorizontalDisplayScale;

            // The ruler receives the current scale, detail mode and the ViewRange edges along its
            // axis, as last computed by SetViewRange.
            horizontalRuler.ReDrawMemori(
                HorizontalDisplayScale,
                HorizontalDetailMode,
                ViewRange.Left,
                ViewRange.Right,
                isCoercionRedraw);

            verticalRuler.ReDrawMemori(
                VerticalDisplayScale,
                VerticalDetailMode,
                ViewRange.Top,
                ViewRange.Bottom,
                isCoercionRedraw);

            // Records the scales used by this redraw.
            horizontalLastDrawScale = HorizontalDisplayScale;
            verticalLastDrawScale = VerticalDisplayScale;
        }
        #endregion

        #region graph control method

        /// <summary> グラフを拡大・縮小する </summary>
        /// <param name="scaleX">横軸拡大率</param>
        /// <param name="scaleY">縦軸拡大率</param>
        /// <param name="centerPoint">中心とする座標</param>
        private void ScalingGraph(double scaleX, double scaleY, Point centerPoint)
        {
            // Matrix is a struct, so this is a working copy; nothing changes on screen until it is
            // assigned back.
            var matrix = matrixViewArea.Matrix;

            // ScaleAt multiplies the scale and shifts the offsets so the point under centerPoint
            // stays in place.
            matrix.ScaleAt(scaleX, scaleY, centerPoint.X, centerPoint.Y);

            // Clamping happens on the copy before assignment, so an out-of-range scale is never
            // applied to the view.
            LimitScaling(ref matrix, centerPoint.X, centerPoint.Y);
            matrixViewArea.Matrix = matrix;


            // Update property's values
            HorizontalDisplayScale = matrix.M11;
            // The display-scale properties must be updated before LimitTranslate and DrawWaveform,
            // which both read them.
            VerticalDisplayScale = matrix.M22;

            // LimitTranslate writes a corrected matrix back to matrixViewArea, so it has to be
            // read again after this call.
            LimitTranslate();

            // 表示領域とグリッド・波形の行列を同等に変更する
            matrix = matrixViewArea.Matrix;

            // The waveform is rebuilt because its scale lives in the geometry transform, not in
            // matrixWaveform.
            DrawWaveform();

            // The waveform matrix gets only the offsets; scaling it here as well would apply the
            // scale twice.
            matrixWaveform.Matrix = new Matrix
            {
                OffsetX = matrix.OffsetX,
                OffsetY = matrix.OffsetY,
            };

            // The horizontal area follows only the X scale and X offset, and the vertical area
            // only the Y terms, so each stays aligned along its own axis.
            matrixHorizontalArea.Matrix = new Matrix
            {
                M11 = matrix.M11,
                OffsetX = matrix.OffsetX,
            };

            matrixVerticalArea.Matrix = new Matrix
            {
                M22 = matrix.M22,
                OffsetY = matrix.OffsetY,
            };

            // Runs last so ViewRange reflects the final clamped scale and offsets.
            SetViewRange();
        }

        /// <summary> 規定の拡大率になるように補正 </summary>
        /// <param name="matrix">Matrixクラスのインスタンス</param>
        /// <param name="centerX">拡大する中心点のX座標</param>
        /// <param name="centerY">拡大する中心点のY座標</param>
        private void LimitScaling(ref Matrix matrix, double centerX, double centerY)
        {
            //matrix.M11横軸拡大率
            if (matrix.M11 < SCALEDOWNLIMIT)
            {
                // Setting M11 directly leaves the offset as it was; the LimitTranslate call in
                // ScalingGraph then pulls the offset back within bounds.
                matrix.M11 = SCALEDOWNLIMIT;
            }
            if (matrix.M11 > SCALEUPLIMIT)
            {
                // Scaling back about the same centre brings M11 to the limit and corrects the
                // offset with it: M11 at 11.5 gets a factor of 10/11.5 ≈ 0.87. The factor
                // SCALEDOWNLIMIT (1.0) leaves Y untouched.
                matrix.ScaleAt(SCALEUPLIMIT / matrix.M11, SCALEDOWNLIMIT, centerX, centerY);
                matrix.M11 = SCALEUPLIMIT;
            }

            //matrix.M22縦軸拡大率
            if (matrix.M22 < SCALEDOWNLIMIT)
            {
                matrix.M22 = SCALEDOWNLIMIT;
            }
            if (matrix.M22 > SCALEUPLIMIT)
            {
                // Rescales Y about the centre by 10/M22, which brings M22 back to 10.
                matrix.ScaleAt(SCALEDOWNLIMIT, SCALEUPLIMIT / matrix.M22, centerX, centerY);
            }
        }

        /// <summary> 表示されている座標の範囲を設定 </summary>
        private void SetViewRange()
        {
            double startX, endX;
            double startY, endY;

            // The origin of gridViewArea, mapped into canvasViewArea coordinates, gives the first
            // visible canvas coordinate on each axis.
            startX = gridViewArea.TranslatePoint(new Point(), canvasViewArea).X;
            // The visible span is the viewport size divided by the scale: 800 pixels at scale 4
            // covers 200 canvas units.
            endX = startX + gridViewArea.ActualWidth / HorizontalDisplayScale;

            startY = gridViewArea.TranslatePoint(new Point(), canvasViewArea).Y;
            endY = startY + gridViewArea.ActualHeight / VerticalDisplayScale;

            ViewRange = new Rect(new Point(startX, startY), new Point(endX, endY));
        }

        /// <summary> グラフを平行移動させる </summary>
        /// <param name="offsetX">横軸移動ピクセル</param>
        /// <param name="offsetY">縦軸移動ピクセル</param>
        private void TranslateGraph(double offsetX, double offsetY)
        {
            var matrix = matrixViewArea.Matrix;

            // Translate adds the offset after the existing scale, so the pan is in screen pixels
            // whatever the zoom.
            matrix.Translate(offsetX, offsetY);
            matrixViewArea.Matrix = matrix;

            LimitTranslate();

            matrix = matrixViewArea.Matrix;

            matrixWaveform.Matrix = new Matrix
            {
                OffsetX = matrix.OffsetX,
                OffsetY = matrix.OffsetY
            };

            // The ruler areas keep their current scale terms and take only the new offset along
            // their own axis.
            matrixHorizontalArea.Matrix = new Matrix
            {
                OffsetX = matrix.OffsetX,
                M11 = matrixHorizontalArea.Matrix.M11
            };

            matrixVerticalArea.Matrix = new Matrix
            {
                OffsetY = matrix.OffsetY,
                M22 = matrixVerticalArea.Matrix.M22
            };

            // Refreshes ViewRange. Rulers are not redrawn here; the mouse up and leave handlers
            // call Redraw.
            SetViewRange();
        }

        /// <summary> 平行移動の境界を設定 </summary>
        private void LimitTranslate()
        {
            var matrix = matrixViewArea.Matrix;

            // Where the canvas's top-left corner currently sits inside the viewport; a positive
            // value means the canvas has been pulled in from the left or top.
            var lefttop = canvasViewArea.TransformToVisual(gridViewArea).Transform(new Point(0, 0));
            if (lefttop.X > 0)
            {
                matrix.OffsetX = 0;
            }
            if (lefttop.Y > 0)
            {
                matrix.OffsetY = 0;
            }

            // Triggers when the scaled right edge falls inside the viewport. The offset is then
            // set so the right edges line up: width 800 at M11 2 gives 800 - 1600 = -800.
            if (lefttop.X + canvasViewArea.ActualWidth * HorizontalDisplayScale <
                canvasViewArea.ActualWidth)
            {
                matrix.OffsetX =
                    canvasViewArea.ActualWidth -
                    canvasViewArea.ActualWidth * matrix.M11;
            }

            // Same bottom-edge rule for Y: height 400 at M22 3 gives an offset of 400 - 1200 =
            // -800.
            if (lefttop.Y + canvasViewArea.ActualHeight * VerticalDisplayScale <
                canvasViewArea.ActualHeight)
            {
                matrix.OffsetY =
                    canvasViewArea.ActualHeight -
                    canvasViewArea.ActualHeight * matrix.M22;
            }

            // Set value
            matrixViewArea.Matrix = matrix;
        }

        /// <summary>
        /// Starts a timer-driven zoom of about 1.6 times about the double-click point. Each 15 ms
        /// tick scales both axes by 1.03 through ScalingGraph, and the timer stops once the
        /// horizontal scale reaches the target. The isNowExpansionAnimation flag blocks new
        /// double-click animations until then.
        /// </summary>
        private void ExecExpansionAnimation()
        {
            // The target is based on the horizontal scale only and is capped at 10. From scale 1.0
            // the target is 1.6; 1.03^15 ≈ 1.558 falls short and 1.03^16 ≈ 1.605 reaches it, so
            // the zoom takes 16 ticks, about 240 ms.
            expansionAnimationTargetScale = HorizontalDisplayScale * EXPANSIONANIMATIONDELTA;

            if (expansionAnimationTargetScale > SCALEUPLIMIT)
            {
                expansionAnimationTargetScale = SCALEUPLIMIT;
            }

            isNowExpansionAnimation = true;

            expansionAnimationTimer = new DispatcherTimer(DispatcherPriority.Normal);

            expansionAnimationTimer.Interval = new TimeSpan(0, 0, 0, 0, 15);
            expansionAnimationTimer.Tick += (sender, e) =>
            {
                double delta = 1.03;

                ScalingGraph(delta, delta, expansionAnimationCenter);
                // Called without true, so the rulers receive false as isCoercionRedraw on each
                // animation frame.
                Redraw();

                // If the horizontal scale is clamped at 10 by LimitScaling, it still meets a
                // capped target of 10, so the timer stops.
                if (HorizontalDisplayScale >= expansionAnimationTargetScale)
                {
                    expansionAnimationTimer.Stop();
                    expansionAnimationTimer = null;

                    isNowExpansionAnimation = false;
                }
            };

            expansionAnimationTimer.Start();
        }
        #endregion

        /// <summary>
        /// Maps the wheel direction to a fixed step: a positive Delta gives 1.15, and a zero or
        /// negative Delta gives 0.85. Two notches up from scale 1.0 give 1.15 and then 1.3225,
        /// since ScaleAt multiplies.
        /// </summary>
        private double GetScalingFactor(MouseWheelEventArgs e)
        {
            double scalingFactor = 1.0;
            double delta = 0.15;

            if (e.Delta > 0)
            {
                scalingFactor += delta;
            }
            else
            {
                scalingFactor -= delta;
            }

            return scalingFactor;
        }
        #endregion
    }
}
