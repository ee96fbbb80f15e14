/*
 * Draws a horizontal ruler, with tick marks as one stream geometry in pathMemoriLine and numeric
 * labels as Label children of canvasValue. The Loaded handler draws both at scale 1. After that, a
 * caller passes each zoom change to ReDrawMemori, which either rebuilds ticks and labels or only
 * re-scales the labels already on the canvas. Tick spacing, label positions and label text all
 * come from ActualWidth, RulerMemoriCount and RulerMemoriInterval, so a width of 0 puts every tick
 * at x = 0. DetailMode is shared state: DrawMemori and DrawValue read it, and only ReDrawMemori
 * changes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CommonUI.UserControls.Graph
{
    /// <summary>
    /// 表示水平标尺控件的类。
    /// </summary>
    public partial class HorizontalRuler : UserControl
    {
        #region Statics

        /// <summary>
        /// 标识 RulerStroke 依赖属性。
        /// </summary>
        public static readonly DependencyProperty RulerStrokeProperty =
            DependencyProperty.Register("RulerStroke", typeof(SolidColorBrush), typeof(HorizontalRuler),
                new PropertyMetadata(Brushes.Red));

        /// <summary>
        /// 标识 RulerStrokeThickness 依赖属性。
        /// </summary>
        public static readonly DependencyProperty RulerStrokeThicknessProperty =
            DependencyProperty.Register("RulerStrokeThickness", typeof(int), typeof(HorizontalRuler),
                new PropertyMetadata(1));

        /// <summary>
        /// 标识 RulerMemoriCount 依赖属性。
        /// </summary>
        public static readonly DependencyProperty RulerMemoriCountProperty =
            DependencyProperty.Register("RulerMemoriCount", typeof(int), typeof(HorizontalRuler),
                new PropertyMetadata(20));

        /// <summary>
        /// 标识 RulerMemoriInterval 依赖属性。
        /// </summary>
        public static readonly DependencyProperty RulerMemoriIntervalProperty =
            DependencyProperty.Register("RulerMemoriInterval", typeof(int), typeof(HorizontalRuler),
                new PropertyMetadata(1));

        #endregion

        #region Propertys

        /// <summary>
        /// 获取或设置标尺画笔。
        /// </summary>
        public SolidColorBrush RulerStroke
        {
            get { return (SolidColorBrush) GetValue(RulerStrokeProperty); }
            set { SetValue(RulerStrokeProperty, value); }
        }

        /// <summary>
        /// 获取或设置标尺刻度线厚度。
        /// </summary>
        public int RulerStrokeThickness
        {
            get { return (int) GetValue(RulerStrokeThicknessProperty); }
            set { SetValue(RulerStrokeThicknessProperty, value); }
        }

        /// <summary>
        /// 获取或设置标尺刻度线数量。
        /// </summary>
        public int RulerMemoriCount
        {
            get { return (int) GetValue(RulerMemoriCountProperty); }
            set { SetValue(RulerMemoriCountProperty, value); }
        }

        /// <summary>
        /// 获取或设置标尺刻度间隔。
        /// </summary>
        public int RulerMemoriInterval
        {
            // Used as a modulus in both drawing loops, so only tick indices divisible by it get a
            // line and a label; 20 ticks with interval 5 give ticks 0, 5, 10 and 15. A value of 0
            // makes the integer modulus in DrawMemori throw DivideByZeroException.
            get { return (int) GetValue(RulerMemoriIntervalProperty); }
            set { SetValue(RulerMemoriIntervalProperty, value); }
        }

        /// <summary>
        /// 获取标尺是否处于详细模式。
        /// </summary>
        public bool DetailMode { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// 初始化 HorizontalRuler 类型的实例。
        /// </summary>
        public HorizontalRuler()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// 画标尺刻度的方法。
        /// </summary>
        /// <param name="scale"></param>
        /// <param name="detailMode"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="isReWrite"></param>
        public void ReDrawMemori(double scale, bool detailMode, double start, double end, bool isReWrite)
        {
            // A rebuild happens when the caller forces it or when detail mode flips, because the
            // extra half-interval ticks and labels must then be added or removed.
            if (isReWrite || DetailMode != detailMode)
            {
                DetailMode = detailMode;
                DrawMemori();
                DrawValue(scale, start, end);
            }
            else
            {
                // This path keeps the existing labels and only resets their horizontal scale to
                // 1/scale about each label's centre, so text keeps its on-screen width if the
                // ruler is magnified by scale; scale 2 gives 0.5.
                var t = 1 / scale;
                foreach (var item in canvasValue.Children)
                {
                    if (item is Label l)
                    {
                        Matrix matrix = new Matrix();
                        // ActualWidth is usable here because these labels were laid out earlier.
                        // DrawValue works on labels it has just created, whose ActualWidth is
                        // still 0, so it uses DesiredSize.
                        matrix.ScaleAt(t, 1, l.ActualWidth / 2, l.ActualHeight / 2);
                        l.RenderTransform = new MatrixTransform(matrix);
                    }
                }
            }

            // Runs after both branches and after DrawMemori's unscaled value, so it is the
            // thickness that remains; a thickness of 1 at scale 4 becomes 0.25.
            pathMemoriLine.StrokeThickness = RulerStrokeThickness / scale;
        }

        #endregion

        #region Events handlers

        private void UserControlHorizontalRuler_Loaded(object sender, RoutedEventArgs e)
        {
            DrawMemori();
            DrawValue();
        }

        #endregion

        #region Private methods

        private void DrawMemori()
        {
            // Width of one tick slot; with a width of 400 and 20 ticks, each slot is 20 wide and
            // tick i sits at x = i * 20.
            var itw = ActualWidth / RulerMemoriCount;
            StreamGeometry sg = new StreamGeometry();

            // All tick segments go into one geometry, and each BeginFigure starts a separate
            // unfilled, open figure, so the lines are not joined to each other.
            using (var sgc = sg.Open())
            {
                for (var i = 0; i < RulerMemoriCount; i++)
                    if (i % RulerMemoriInterval == 0)
                    {
                        sgc.BeginFigure(new Point(i * itw, 0), false, false);
                        // Main ticks run from the top edge down to half the control's height.
                        sgc.LineTo(new Point(i * itw, ActualHeight / 2), true, false);
                        if (DetailMode)
                        {
                            var unitDivisionWidth = itw / 10;
                            // Integer division places the extra tick about half an interval to the
                            // right, counted in tenths of a slot. Interval 4 gives j = 20, an
                            // offset of 2 slots; interval 3 gives 10, one slot; interval 1 gives
                            // 0, so the extra tick lies on the main one.
                            var j = RulerMemoriInterval / 2 * 10;
                            sgc.BeginFigure(new Point(i * itw + j * unitDivisionWidth, 0), false, false);
                            // The detail tick ends at half of gridMemori's height rather than half
                            // the control's.
                            sgc.LineTo(
                                new Point(i * itw + j * unitDivisionWidth, gridMemori.ActualHeight / 2),
                                true, false);
                        }
                    }
            }

            // Resets to the unscaled thickness; ReDrawMemori then divides it by the current scale.
            pathMemoriLine.StrokeThickness = RulerStrokeThickness;
            pathMemoriLine.Data = sg;
        }

        private void DrawValue()
        {
            // Uses scale 1 and a window from -ActualWidth to 2 × ActualWidth, which DrawValue pads
            // by one more width on each side. With a width of 400, positions from -800 to 1200 are
            // accepted, which covers every tick from 0 to 400.
            DrawValue(1, 0 - ActualWidth, ActualWidth * 2);
        }

        private void DrawValue(double scale, double start, double end)
        {
            string t;
            // The accepted range is start..end padded on both sides by the control width divided
            // by scale; a width of 400, scale 2, start 100 and end 300 give -100..500.
            var scaledLeft = start - ActualWidth * (1 / scale);
            var scaledRight = end + ActualWidth * (1 / scale);

            // Every label is rebuilt, so labels from an earlier scale or mode are removed first.
            canvasValue.Children.Clear();
            var t2 = 1 / scale;
            var itw = ActualWidth / RulerMemoriCount;
            for (double i = 0; i < RulerMemoriCount; i++)
            {
                if (i % RulerMemoriInterval == 0)
                {
                    // Converts the tick position from canvas coordinates to the control's, so any
                    // transform between canvasValue and the control shifts it before the range
                    // test.
                    var i2 = canvasValue.TranslatePoint(new Point(i * itw, 0), userControlHorizontalRuler).X;
                    if (i2 < scaledLeft || i2 > scaledRight) continue;
                    // The label text is the tick index itself, for example 0, 5, 10 with interval
                    // 5.
                    t = i.ToString();
                    Label lb = new Label {Content = t};
                    Canvas.SetLeft(lb, i * itw);
                    canvasValue.Children.Add(lb);
                    // Width and Height are unset (NaN), so the label is measured to know its size.
                    lb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    // Shifts the label left by half its measured width so that its centre lies on
                    // the tick.
                    Canvas.SetLeft(lb, Canvas.GetLeft(lb) - lb.DesiredSize.Width / 2);

                    Matrix matrix = new Matrix();
                    // Scales only horizontally, by 1/scale about the label's centre; this is the
                    // same transform that ReDrawMemori re-applies on its cheap path.
                    matrix.ScaleAt(t2, 1, lb.DesiredSize.Width / 2, lb.DesiredSize.Height / 2);
                    lb.RenderTransform = new MatrixTransform(matrix);
                    if (DetailMode)
                    {
                        var unitDivisionWidth = itw / 10;
                        var j = RulerMemoriInterval / 2 * 10;
                        // The text is the tick index plus half the interval, using integer
                        // division. With interval 4, tick 8 gets a second label "10" two slots to
                        // the right, matching the extra tick from DrawMemori.
                        t = (RulerMemoriInterval / 2 + i).ToString();
                        lb = new Label {Content = t};
                        Canvas.SetLeft(lb, i * itw + j * unitDivisionWidth);
                        canvasValue.Children.Add(lb);
                        lb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        Canvas.SetLeft(lb, Canvas.GetLeft(lb) - lb.DesiredSize.Width / 2);

                        matrix = new Matrix();
                        matrix.ScaleAt(t2, 1, lb.DesiredSize.Width / 2, lb.DesiredSize.Height / 2);
                        lb.RenderTransform = new MatrixTransform(matrix);
                    }
                }
            }
        }

        #endregion
    }
}
