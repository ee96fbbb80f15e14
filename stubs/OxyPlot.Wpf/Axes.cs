// Stand-in for the OxyPlot WPF renderer (OxyPlot.Wpf), which is not served: axis elements over OxyPlot.Core axes.
using System.Windows;
using OxyPlot.Axes;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// An axis element; Minimum, Maximum and Title can be bound.
    /// </summary>
    public abstract class Axis : FrameworkElement
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(Axis), new PropertyMetadata(null));

        protected Axis(OxyPlot.Axes.Axis model)
        {
            Model = model;
        }

        protected OxyPlot.Axes.Axis Model { get; private set; }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public AxisPosition Position
        {
            get { return Model.Position; }
            set { Model.Position = value; }
        }

        /// <summary>
        /// Copies the bound values into the axis model and returns it.
        /// </summary>
        public OxyPlot.Axes.Axis CreateModel()
        {
            Model.Minimum = Minimum;
            Model.Maximum = Maximum;
            Model.Title = Title;
            return Model;
        }
    }

    public class LinearAxis : Axis
    {
        public LinearAxis()
            : base(new OxyPlot.Axes.LinearAxis())
        {
        }
    }
}
