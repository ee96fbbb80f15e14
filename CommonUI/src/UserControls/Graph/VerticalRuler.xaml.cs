/*
 * Draws a vertical ruler, with tick marks as one stream geometry in pathMemoriLine and numeric
 * labels as Label children of canvasValue. The Loaded handler draws both at scale 1. After that,
 * ReDrawMemori either rebuilds ticks and labels, when forced or when DetailMode changes, or only
 * re-scales the labels already present. Ticks, label positions and texts come from ActualHeight,
 * RulerMemoriCount and RulerMemoriInterval, and label values decrease from top to bottom. IsMinus
 * chooses between values centred on zero and values running from RulerMemoriCount down to 1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CommonUI.UserControls.Graph
{
    /// <summary>
    /// 表示垂直标尺控件的类。
    /// </summary>
    public partial class VerticalRuler : UserControl
    {
        #region Statics

        /// <summary>
        /// 标识 RulerStroke 依赖属性。
        /// </summary>
        public static readonly DependencyProperty RulerStrokeProperty =
            DependencyProperty.Register("RulerStroke", typeof(SolidColorBrush), typeof(VerticalRuler),
                new PropertyMetadata(Brushes.Red));

        /// <summary>
        /// 标识 RulerStrokeThickness 依赖属性。
        /// </summary>
        public static readonly DependencyProperty RulerStrokeThicknessProperty =
            DependencyProperty.Register("RulerStrokeThickness", typeof(int), typeof(VerticalRuler),
                new PropertyMetadata(1));

        /// <summary>
        /// 标识 RulerMemoriCount 依赖属性。
        /// </summary>
        public static readonly DependencyProperty RulerMemoriCountProperty =
            DependencyProperty.Register("RulerMemoriCount", typeof(int), typeof(VerticalRuler),
                new PropertyMetadata(20));

        /// <summary>
        /// 标识 RulerMemoriInterval 依赖属性。
        /// </summary>
        public static readonly DependencyProperty RulerMemoriIntervalProperty =
            DependencyProperty.Register("RulerMemoriInterval", typeof(int), typeof(VerticalRuler),
                new PropertyMetadata(1));

        /// <summary>
        /// 标识 IsMinus 依赖属性。
        /// </summary>
        public static readonly DependencyProperty IsMinusProperty =
            DependencyProperty.Register("IsMinus", typeof(bool), typeof(VerticalRuler),
                new PropertyMetadata(true));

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
            // line and a label. A value of 0 makes the integer modulus in DrawMemori throw
            // DivideByZeroException.
            get { return (int) GetValue(RulerMemoriIntervalProperty); }
            set { SetValue(RulerMemoriIntervalProperty, value); }
        }

        /// <summary>
        /// 获取或设置标尺是否显示负值。
        /// </summary>
        public bool IsMinus
        {
            // Read only inside DrawValue, so a change shows only after the next rebuild of the
            // labels.
            get { return (bool) GetValue(IsMinusProperty); }
            set { SetValue(IsMinusProperty, value); }
        }

        /// <summary>
        /// 获取标尺是否处于详细模式。
        /// </summary>
        public bool DetailMode { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// 初始化 VerticalRuler 的实例。
        /// </summary>
        public VerticalRuler()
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
                // This path keeps the existing labels and only resets their vertical scale to
                // 1/scale about each label's centre, so text keeps its on-screen height if the
                // ruler is magnified by scale; scale 4 gives 0.25.
                var t = 1 / scale;
                foreach (var item in canvasValue.Children)
                {
                    if (item is Label l)
                    {
                        Matrix matrix = new Matrix();
                        // ActualWidth and ActualHeight are usable here because these labels were
                        // laid out earlier. DrawValue's new labels have not been laid out yet, so
                        // it uses DesiredSize.
                        matrix.ScaleAt(1, t, l.ActualWidth / 2, l.ActualHeight / 2);
                        l.RenderTransform = new MatrixTransform(matrix);
                    }
                }
            }

            // Runs after both branches and after DrawMemori's unscaled value, so it is the
            // thickness that remains; a thickness of 1 at scale 2 becomes 0.5.
            pathMemoriLine.StrokeThickness = RulerStrokeThickness / scale;
        }

        #endregion

        #region Events handlers

        private void UserControlVerticalRuler_Loaded(object sender, RoutedEventArgs e)
        {
            DrawMemori();
            DrawValue();
        }

        #endregion

        #region Private methods

        private void DrawMemori()
        {
            // Height of one tick slot; with a height of 300 and 20 ticks, each slot is 15 high and
            // tick i sits at y = i * 15.
            var ith = ActualHeight / RulerMemoriCount;
            StreamGeometry sg = new StreamGeometry();

            // All tick segments go into one geometry, and each BeginFigure starts a separate
            // unfilled, open figure, so the lines are not joined.
            using (var sgc = sg.Open())
            {
                for (var i = 0; i < RulerMemoriCount; i++)
                    if (i % RulerMemoriInterval == 0)
                    {
                        sgc.BeginFigure(new Point(0, i * ith), false, false);
                        // Main ticks run horizontally from the left edge to half the control's
                        // width.
                        sgc.LineTo(new Point(ActualWidth / 2, i * ith), true, false);
                        if (DetailMode)
                        {
                            var unitDivisionHeight = ith / 10;
                            // Integer division places the extra tick about half an interval lower,
                            // counted in tenths of a slot. Interval 4 gives j = 20, two slots;
                            // interval 1 gives 0, so the extra tick lies on the main one.
                            var j = RulerMemoriInterval / 2 * 10;
                            // The detail tick covers the right half of gridMemori, from half its
                            // width to its full width, while main ticks sit on the left half.
                            sgc.BeginFigure(new Point(gridMemori.ActualWidth / 2, i * ith + j * unitDivisionHeight),
                                false, false);
                            sgc.LineTo(new Point(gridMemori.ActualWidth, i * ith + j * unitDivisionHeight), true,
                                false);
                        }
                    }
            }

            // Resets to the unscaled thickness; ReDrawMemori then divides it by the current scale.
            pathMemoriLine.StrokeThickness = RulerStrokeThickness;
            pathMemoriLine.Data = sg;
        }

        private void DrawValue()
        {
            // Uses scale 1 and a window from -ActualHeight to 2 × ActualHeight, which DrawValue
            // pads by one more height on each side. With a height of 300, positions from -600 to
            // 900 are accepted.
            DrawValue(1, 0 - ActualHeight, ActualHeight * 2);
        }

        private void DrawValue(double scale, double start, double end)
        {
            // Assigned in both branches below and reused for the detail label, so the detail text
            // follows the same numbering as its tick.
            double to;
            string t;
            // The accepted range is start..end padded on both sides by the control height divided
            // by scale; a height of 300, scale 3, start 50 and end 250 give -50..350.
            var scaledTop = start - ActualHeight * (1 / scale);
            var scaledBottom = end + ActualHeight * (1 / scale);

            // Every label is rebuilt, so labels from an earlier scale or mode are removed first.
            canvasValue.Children.Clear();
            var t2 = 1 / scale;
            var ith = ActualHeight / RulerMemoriCount;
            for (double i = 0; i < RulerMemoriCount; i++)
            {
                if (i % RulerMemoriInterval == 0)
                {
                    // Converts the tick position from canvas coordinates to the control's, so any
                    // transform between canvasValue and the control shifts it before the range
                    // test.
                    var i2 = canvasValue.TranslatePoint(new Point(0, i * ith), userControlVerticalRuler).Y;
                    if (i2 < scaledTop || i2 > scaledBottom) continue;
                    if (IsMinus)
                    {
                        // RulerMemoriCount / 2 is integer division done before subtracting the
                        // double index. With 20 ticks, tick 0 reads "+10", tick 10 reads "0" and
                        // tick 15 reads "-5"; only positive values get an explicit plus sign.
                        to = RulerMemoriCount / 2 - i;
                        t = to > 0 ? "+" + to : to.ToString();
                    }
                    else
                    {
                        // Counts down from RulerMemoriCount, so with 20 ticks the top reads 20,
                        // tick 19 reads 1, and 0 never appears.
                        to = RulerMemoriCount - i;
                        t = to.ToString();
                    }

                    Label lb = new Label {Content = t};
                    Canvas.SetTop(lb, i * ith);
                    canvasValue.Children.Add(lb);
                    // Width and Height are unset (NaN), so the label is measured to know its size.
                    lb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    // Moves the label up by half its measured height so that its centre lies on
                    // the tick.
                    Canvas.SetTop(lb, Canvas.GetTop(lb) - lb.DesiredSize.Height / 2);

                    Matrix matrix = new Matrix();
                    // Scales only vertically, by 1/scale about the label's centre; this is the
                    // transform that ReDrawMemori re-applies on its cheap path.
                    matrix.ScaleAt(1, t2, lb.DesiredSize.Width / 2, lb.DesiredSize.Height / 2);
                    lb.RenderTransform = new MatrixTransform(matrix);

                    if (DetailMode)
                    {
                        var unitDivisionHeight = ith / 10;
                        var j = RulerMemoriInterval / 2 * 10;
                        // The detail value is half an interval lower than the tick's value and is
                        // placed half an interval further down. With 20 ticks, interval 4 and
                        // IsMinus, tick 4 reads "+6" and gets a detail label "4", without a plus
                        // sign, two slots below it.
                        t = (to - RulerMemoriInterval / 2).ToString();
                        lb = new Label {Content = t};
                        Canvas.SetTop(lb, i * ith + j * unitDivisionHeight);
                        canvasValue.Children.Add(lb);
                        lb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        Canvas.SetTop(lb, Canvas.GetTop(lb) - lb.DesiredSize.Height / 2);

                        matrix = new Matrix();
                        matrix.ScaleAt(1, t2, lb.DesiredSize.Width / 2, lb.DesiredSize.Height / 2);
                        lb.RenderTransform = new MatrixTransform(matrix);
                    }
                }
            }
        }

        #endregion
    }
}
