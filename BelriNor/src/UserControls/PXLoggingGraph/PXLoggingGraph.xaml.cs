/*
 * Plots ranging data and warning-area outlines on a canvas centred on the sensor. Changing Points,
 * Areas or Range, or resizing the canvas, calls Redraw. Redraw does nothing while the static
 * MoveFlag is set; otherwise it rebuilds the whole canvas through Draw. Draw fits Range to the
 * smaller half-dimension of the canvas, then draws a gray range circle, one coloured polyline per
 * area and a small dot per point. MoveFlag is shared by every instance, and changes skipped while
 * it is set are only drawn on the next property change or resize.
 */
using BelriNor.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BelriNor.UserControls.PXLoggingGraph
{
    /// <summary>
    /// PXの測距データと警告区域を描くグラフ
    /// </summary>
    public partial class PXLoggingGraph : UserControl
    {
        /// <summary>
        /// 警告区域1～3の線色
        /// </summary>
        private static readonly Brush[] AreaBrushes = { Brushes.Red, Brushes.Orange, Brushes.Gold };

        public PXLoggingGraph()
        {
            // Builds the XAML-defined content, including the canvas field that Redraw draws on.
            InitializeComponent();
        }

        /// <summary>
        /// ガイドを移動中かどうか。移動中はどのグラフも描き直さない。
        /// </summary>
        public static bool MoveFlag { get; set; }

        #region Points
        /// <summary>
        /// 測距データ（点で描く）
        /// </summary>
        public IEnumerable<PXPoint> Points
        {
            get { return (IEnumerable<PXPoint>)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        /// <summary>
        /// The callback fires only when a different collection is assigned, so adding items to the
        /// same instance does not redraw.
        /// </summary>
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(
            nameof(Points), typeof(IEnumerable<PXPoint>), typeof(PXLoggingGraph), new FrameworkPropertyMetadata(null, GraphChanged));
        #endregion

        #region Areas
        /// <summary>
        /// 警告区域ごとの描写用データポイント（線で描く）
        /// </summary>
        public IEnumerable Areas
        {
            get { return (IEnumerable)GetValue(AreasProperty); }
            set { SetValue(AreasProperty, value); }
        }

        /// <summary>
        /// Each element must be an IEnumerable&lt;PXPoint&gt; or null, because the foreach in Draw
        /// casts every element to that type.
        /// </summary>
        public static readonly DependencyProperty AreasProperty = DependencyProperty.Register(
            nameof(Areas), typeof(IEnumerable), typeof(PXLoggingGraph), new FrameworkPropertyMetadata(null, GraphChanged));
        #endregion

        #region Range
        /// <summary>
        /// グラフの半径に当たる距離
        /// </summary>
        public double Range
        {
            get { return (double)GetValue(RangeProperty); }
            set { SetValue(RangeProperty, value); }
        }

        /// <summary>
        /// The default of 6000 is the distance the ranging data is capped to for plotting.
        /// </summary>
        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register(
            nameof(Range), typeof(double), typeof(PXLoggingGraph), new FrameworkPropertyMetadata(6000d, GraphChanged));
        #endregion

        /// <summary>
        /// センサーを中心に、距離の円と警告区域の線と測距データの点を描く
        /// </summary>
        /// <param name="canvas">描画先</param>
        /// <param name="range">半径に当たる距離</param>
        /// <param name="areas">警告区域ごとのデータポイント</param>
        /// <param name="points">測距データ</param>
        internal static void Draw(Canvas canvas, double range, IEnumerable areas, IEnumerable<PXPoint> points)
        {
            // Every draw starts from an empty canvas, so a zero-size canvas that returns early is
            // left blank.
            canvas.Children.Clear();
            double centerX = canvas.ActualWidth / 2;
            double centerY = canvas.ActualHeight / 2;
            // For a 400x300 canvas the centre is (200,150) and the radius is 150, so the circle
            // fits the shorter side.
            double radius = Math.Min(centerX, centerY);
            // ActualWidth and ActualHeight are zero before layout, which would give a zero scale.
            if (radius <= 0)
            {
                return;
            }
            // PXPoint X and Y are in mm with Y upwards; the canvas Y runs downwards.
            double scale = radius / range;
            // With radius 150 and Range 6000 the scale is 0.025, so point (2000,1000) maps to
            // (250,125). Points beyond Range are not clipped and fall outside the circle.
            Point ToCanvas(PXPoint point) => new Point(centerX + point.X * scale, centerY - point.Y * scale);

            // The circle's radius equals the Range distance.
            var rangeCircle = new Ellipse { Width = radius * 2, Height = radius * 2, Stroke = Brushes.Gray };
            Canvas.SetLeft(rangeCircle, centerX - radius);
            Canvas.SetTop(rangeCircle, centerY - radius);
            canvas.Children.Add(rangeCircle);

            if (areas != null)
            {
                int i = 0;
                foreach (IEnumerable<PXPoint> area in areas)
                {
                    // The colours cycle, so the fourth area is red again. Null areas also advance
                    // the counter.
                    var line = new Polyline { Stroke = AreaBrushes[i++ % AreaBrushes.Length], StrokeThickness = 2 };
                    // A null area still adds an empty polyline.
                    foreach (var point in area ?? new PXPoint[0])
                    {
                        line.Points.Add(ToCanvas(point));
                    }
                    canvas.Children.Add(line);
                }
            }

            if (points != null)
            {
                foreach (var point in points)
                {
                    var position = ToCanvas(point);
                    var dot = new Ellipse { Width = 4, Height = 4, Fill = Brushes.DodgerBlue };
                    // Subtracting half the 4-pixel size centres the dot on the point.
                    Canvas.SetLeft(dot, position.X - 2);
                    Canvas.SetTop(dot, position.Y - 2);
                    canvas.Children.Add(dot);
                }
            }
        }

        private static void GraphChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PXLoggingGraph)d).Redraw();
        }

        /// <summary>
        /// The scale depends on the canvas size, so a resize must redraw.
        /// </summary>
        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Redraw();
        }

        private void Redraw()
        {
            // Changes arriving while the flag is set are dropped, not queued.
            if (MoveFlag)
            {
                return;
            }
            Draw(canvas, Range, Areas, Points);
        }
    }
}
