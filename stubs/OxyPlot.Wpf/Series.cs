// Stand-in for the OxyPlot WPF renderer (OxyPlot.Wpf), which is not served: series elements over OxyPlot.Core series.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// A series element; ItemsSource can be bound.
    /// </summary>
    public abstract class Series : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(Series), new PropertyMetadata(null));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public abstract OxyPlot.Series.Series CreateModel();
    }

    /// <summary>
    /// Unlike OxyPlot.Wpf, where these are dependency properties, Color, LineStyle and the marker
    /// and stroke settings are plain properties writing into the model, so only ItemsSource can be
    /// bound.
    /// </summary>
    public class LineSeries : Series
    {
        public LineSeries()
            : this(new OxyPlot.Series.LineSeries())
        {
        }

        protected LineSeries(OxyPlot.Series.LineSeries model)
        {
            Model = model;
        }

        protected OxyPlot.Series.LineSeries Model { get; private set; }

        public Color Color
        {
            get { return Model.Color.ToColor(); }
            set { Model.Color = value.ToOxyColor(); }
        }

        public LineStyle LineStyle
        {
            get { return Model.LineStyle; }
            set { Model.LineStyle = value; }
        }

        public MarkerType MarkerType
        {
            get { return Model.MarkerType; }
            set { Model.MarkerType = value; }
        }

        public double MarkerSize
        {
            get { return Model.MarkerSize; }
            set { Model.MarkerSize = value; }
        }

        public double StrokeThickness
        {
            get { return Model.StrokeThickness; }
            set { Model.StrokeThickness = value; }
        }

        public bool CanTrackerInterpolatePoints
        {
            get { return Model.CanTrackerInterpolatePoints; }
            set { Model.CanTrackerInterpolatePoints = value; }
        }

        /// <summary>
        /// Copies the bound items into the series model and returns it.
        /// </summary>
        public override OxyPlot.Series.Series CreateModel()
        {
            Model.ItemsSource = ItemsSource;
            return Model;
        }
    }

    public class AreaSeries : LineSeries
    {
        public AreaSeries()
            : base(new OxyPlot.Series.AreaSeries())
        {
        }
    }

    internal static class ColorExtensions
    {
        public static Color ToColor(this OxyColor color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static OxyColor ToOxyColor(this Color color)
        {
            return OxyColor.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
