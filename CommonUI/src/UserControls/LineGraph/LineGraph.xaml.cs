/*
 * Draws the background grid of a line graph and exposes bindable axis maxima, axis intervals, a
 * background brush and a font brush. Both the load handler and the size-change handler call
 * DrawGridLine. DrawGridLine turns the canvas's current render size and the four scale properties
 * into one frozen geometry of horizontal lines and one of vertical lines, then assigns them to the
 * two grid path elements. Nothing else redraws, so the grid shows the scale values read at the
 * last load or resize.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CommonUI.UserControls.LineGraph
{
    /// <summary>
    /// Control of line graph.
    /// </summary>
    public partial class LineGraph : UserControl
    {
        #region Binding property

        /// <summary>
        /// Reuses the inherited Control.BackgroundProperty through AddOwner with a white default;
        /// the new keyword hides the base member so the Background wrapper below reads this
        /// registration.
        /// </summary>
        public static readonly new DependencyProperty BackgroundProperty = Control.BackgroundProperty.AddOwner(
            typeof(LineGraph),
            new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White))
        );

        public static readonly DependencyProperty FontColorProperty = DependencyProperty.Register(
            "FontColor",
            typeof(Brush),
            typeof(LineGraph),
            new PropertyMetadata(new SolidColorBrush(Colors.Black))
        );

        /// <summary>
        /// With this default of 128 units and the default X interval of 10, a vertical grid line
        /// falls every 10 units of the axis.
        /// </summary>
        public static readonly DependencyProperty MaxScaleXPropertery = DependencyProperty.Register(
            "MaxScaleX",
            typeof(double),
            typeof(LineGraph),
            new PropertyMetadata(128.0)
        );

        public static readonly DependencyProperty ScaleIntervalXProperty = DependencyProperty.Register(
            "ScaleIntervalX",
            typeof(double),
            typeof(LineGraph),
            new PropertyMetadata(10.0)
        );

        public static readonly DependencyProperty MaxScaleYProperty = DependencyProperty.Register(
            "MaxScaleY",
            typeof(double),
            typeof(LineGraph),
            new PropertyMetadata(128.0)
        );

        public static readonly DependencyProperty ScaleIntervalYProperty = DependencyProperty.Register(
            "ScaleIntervalY",
            typeof(double),
            typeof(LineGraph),
            new PropertyMetadata(10.0)
        );

        #endregion

        #region Constractor

        public LineGraph()
        {
            // Builds the XAML tree, which creates gridRootCanvas and the two grid path elements
            // that DrawGridLine reads and writes.
            InitializeComponent();
        }

        #endregion

        #region Property

        public new Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush FontColor
        {
            get { return (Brush)GetValue(FontColorProperty); }
            set { SetValue(FontColorProperty, value); }
        }

        /// <summary>
        /// Get or set Maximum value of X axis.
        /// </summary>
        public double MaxScaleX
        {
            get { return (double)GetValue(MaxScaleXPropertery); }
            set { SetValue(MaxScaleXPropertery, value); }
        }
        /// <summary>
        /// Get or set intarval value of X axis.
        /// </summary>
        public double ScaleIntervalX
        {
            get { return (double)GetValue(ScaleIntervalXProperty); }
            set { SetValue(ScaleIntervalXProperty, value); }
        }

        /// <summary>
        /// Get or set Maximum value of Y axis.
        /// </summary>
        public double MaxScaleY
        {
            get { return (double)GetValue(MaxScaleYProperty); }
            set { SetValue(MaxScaleYProperty, value); }
        }
        /// <summary>
        /// Get or set intarval value of Y axis.
        /// </summary>
        public double ScaleIntervalY
        {
            get { return (double)GetValue(ScaleIntervalYProperty); }
            set { SetValue(ScaleIntervalYProperty, value); }
        }
        #endregion

        #region Private method

        /// <summary>
        /// The canvas has a real RenderSize only after layout, so the first draw waits for Loaded.
        /// </summary>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // Draw grid line.
            DrawGridLine();
        }

        private void Control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Re-draw grid line each time control size changed.
            DrawGridLine();
        }

        /// <summary>
        /// Draw grid line.
        /// </summary>
        private void DrawGridLine()
        {
            // Draw horizontal(Y) line.
            StreamGeometry verticalLine = new StreamGeometry();

            using (StreamGeometryContext ctx = verticalLine.Open())
            {
                // Draw from upper to bottom
                var currentScale = gridRootCanvas.RenderSize.Height / MaxScaleY * ScaleIntervalY;
                // Starting one step above the bottom edge keeps the grid from drawing a line on
                // the bottom border.
                var maxHight = gridRootCanvas.RenderSize.Height - currentScale;

                // With Height 256, MaxScaleY 128 and ScaleIntervalY 10, the step is 256 / 128 * 10
                // = 20 px, giving lines at y = 236, 216, …, 16; the loop stops before y = 0, so
                // the top edge gets no line either.
                for (double drawPoint = maxHight; drawPoint > 0; drawPoint -= currentScale)
                {
                    // Each grid line is its own unfilled figure, so the lines stay unconnected
                    // within one geometry.
                    ctx.BeginFigure(new Point(0, drawPoint), false, true);
                    ctx.LineTo(new Point(gridRootCanvas.RenderSize.Width, drawPoint), true, true);
                }
            }
            // Freezing makes the geometry read-only before it is handed to the path.
            verticalLine.Freeze();
            // This geometry holds the horizontal lines, so it goes to gridHorizontalLine even
            // though the local is named verticalLine.
            gridHorizontalLine.Data = verticalLine;

            // Draw vertical(X) line.
            StreamGeometry horizontalLine = new StreamGeometry();

            using (StreamGeometryContext ctx = horizontalLine.Open())
            {
                // Draw from left to right
                var currentScale = gridRootCanvas.RenderSize.Width / MaxScaleX * ScaleIntervalX;

                // With Width 512, MaxScaleX 128 and ScaleIntervalX 10, the step is 40 px, giving
                // lines at x = 40, 80, …, 480; neither x = 0 nor the right edge is drawn.
                for (double drawPoint = currentScale; drawPoint < gridRootCanvas.RenderSize.Width; drawPoint += currentScale)
                {
                    ctx.BeginFigure(new Point(drawPoint, 0), false, true);
                    ctx.LineTo(new Point(drawPoint, gridRootCanvas.RenderSize.Height), true, true);
                }
            }
            horizontalLine.Freeze();
            // The vertical lines, held in the local named horizontalLine, go to gridVerticalLine.
            gridVerticalLine.Data = horizontalLine;
        }

        #endregion
    }
}
