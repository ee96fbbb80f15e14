/*
 * Draws a zone-set graph on a canvas from three dependency properties: the warning areas, the
 * selected area's vertices and the distance that maps to the graph's radius. All three properties
 * share one change callback, and a canvas resize takes the same path, so every change ends in a
 * full call to PXLoggingGraph.Draw. That call is given the canvas and the current values of all
 * three properties together.
 */
using BelriNor.Model;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.UserControls.PXViewGraph
{
    /// <summary>
    /// 設定中のゾーンセットの警告区域と、選択中の警告区域の頂点を描くグラフ
    /// </summary>
    public partial class PXViewGraph : UserControl
    {
        public PXViewGraph()
        {
            InitializeComponent();
        }

        #region Areas
        /// <summary>
        /// 警告区域ごとの描写用データポイント
        /// </summary>
        public IEnumerable Areas
        {
            get { return (IEnumerable)GetValue(AreasProperty); }
            set { SetValue(AreasProperty, value); }
        }

        /// <summary>
        /// Areas is registered as plain IEnumerable, so the property system accepts any collection
        /// here; Vertices is typed as a sequence of PXPoint.
        /// </summary>
        public static readonly DependencyProperty AreasProperty = DependencyProperty.Register(
            nameof(Areas), typeof(IEnumerable), typeof(PXViewGraph), new FrameworkPropertyMetadata(null, GraphChanged));
        #endregion

        #region Vertices
        /// <summary>
        /// 選択中の警告区域の頂点
        /// </summary>
        public IEnumerable<PXPoint> Vertices
        {
            get { return (IEnumerable<PXPoint>)GetValue(VerticesProperty); }
            set { SetValue(VerticesProperty, value); }
        }

        public static readonly DependencyProperty VerticesProperty = DependencyProperty.Register(
            nameof(Vertices), typeof(IEnumerable<PXPoint>), typeof(PXViewGraph), new FrameworkPropertyMetadata(null, GraphChanged));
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
        /// The default of 4000 is the largest radius a zone point may have.
        /// </summary>
        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register(
            nameof(Range), typeof(double), typeof(PXViewGraph), new FrameworkPropertyMetadata(4000d, GraphChanged));
        #endregion

        /// <summary>
        /// Shared by Areas, Vertices and Range. WPF calls it only when a value actually changes, so
        /// the defaults alone never trigger a draw.
        /// </summary>
        private static void GraphChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PXViewGraph)d).Redraw();
        }

        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Draw receives the canvas itself, so this redraw picks up the new size.
            Redraw();
        }

        private void Redraw()
        {
            // Every redraw passes all three current values at once, whichever of them changed.
            PXLoggingGraph.PXLoggingGraph.Draw(canvas, Range, Areas, Vertices);
        }
    }
}
