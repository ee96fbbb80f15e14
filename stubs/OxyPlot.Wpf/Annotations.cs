// Stand-in for the OxyPlot WPF renderer (OxyPlot.Wpf), which is not served: annotation elements over OxyPlot.Core annotations.
using System.Windows;
using System.Windows.Media;
using OxyPlot.Annotations;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// An annotation element; CreateModel returns its OxyPlot.Core annotation.
    /// </summary>
    public abstract class Annotation : FrameworkElement
    {
        public abstract OxyPlot.Annotations.Annotation CreateModel();
    }

    /// <summary>
    /// An arrow from StartPoint to EndPoint with a Text; all three can be bound.
    /// </summary>
    public class ArrowAnnotation : Annotation
    {
        public static readonly DependencyProperty StartPointProperty =
            DependencyProperty.Register("StartPoint", typeof(DataPoint), typeof(ArrowAnnotation), new PropertyMetadata(default(DataPoint)));

        public static readonly DependencyProperty EndPointProperty =
            DependencyProperty.Register("EndPoint", typeof(DataPoint), typeof(ArrowAnnotation), new PropertyMetadata(default(DataPoint)));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ArrowAnnotation), new PropertyMetadata(null));

        private readonly OxyPlot.Annotations.ArrowAnnotation model = new OxyPlot.Annotations.ArrowAnnotation();

        public DataPoint StartPoint
        {
            get { return (DataPoint)GetValue(StartPointProperty); }
            set { SetValue(StartPointProperty, value); }
        }

        public DataPoint EndPoint
        {
            get { return (DataPoint)GetValue(EndPointProperty); }
            set { SetValue(EndPointProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Only StartPoint, EndPoint and Text are copied into the model; the OxyPlot.Wpf element
        /// also carries and copies colour, stroke and arrow-head settings, which this stub does not
        /// expose.
        /// </summary>
        public override OxyPlot.Annotations.Annotation CreateModel()
        {
            model.StartPoint = StartPoint;
            model.EndPoint = EndPoint;
            model.Text = Text;
            return model;
        }
    }

    /// <summary>
    /// Unlike OxyPlot.Wpf, where these are dependency properties, MinimumX, MaximumX and Fill here
    /// are plain properties that write straight into the model, so they cannot be targets of a XAML
    /// binding.
    /// </summary>
    public class RectangleAnnotation : Annotation
    {
        private readonly OxyPlot.Annotations.RectangleAnnotation model = new OxyPlot.Annotations.RectangleAnnotation();

        public double MinimumX
        {
            get { return model.MinimumX; }
            set { model.MinimumX = value; }
        }

        public double MaximumX
        {
            get { return model.MaximumX; }
            set { model.MaximumX = value; }
        }

        public Color Fill
        {
            get { return model.Fill.ToColor(); }
            set { model.Fill = value.ToOxyColor(); }
        }

        public override OxyPlot.Annotations.Annotation CreateModel()
        {
            return model;
        }
    }

    public class TextAnnotation : Annotation
    {
        private readonly OxyPlot.Annotations.TextAnnotation model = new OxyPlot.Annotations.TextAnnotation();

        public DataPoint TextPosition
        {
            get { return model.TextPosition; }
            set { model.TextPosition = value; }
        }

        public string Text
        {
            get { return model.Text; }
            set { model.Text = value; }
        }

        public double FontSize
        {
            get { return model.FontSize; }
            set { model.FontSize = value; }
        }

        public Color TextColor
        {
            get { return model.TextColor.ToColor(); }
            set { model.TextColor = value.ToOxyColor(); }
        }

        public double StrokeThickness
        {
            get { return model.StrokeThickness; }
            set { model.StrokeThickness = value; }
        }

        public override OxyPlot.Annotations.Annotation CreateModel()
        {
            return model;
        }
    }

    /// <summary>
    /// Type, X, Color and the other settings are likewise plain properties here rather than
    /// bindable dependency properties.
    /// </summary>
    public class LineAnnotation : Annotation
    {
        private readonly OxyPlot.Annotations.LineAnnotation model = new OxyPlot.Annotations.LineAnnotation();

        public LineAnnotationType Type
        {
            get { return model.Type; }
            set { model.Type = value; }
        }

        public double X
        {
            get { return model.X; }
            set { model.X = value; }
        }

        public Color Color
        {
            get { return model.Color.ToColor(); }
            set { model.Color = value.ToOxyColor(); }
        }

        public LineStyle LineStyle
        {
            get { return model.LineStyle; }
            set { model.LineStyle = value; }
        }

        public double StrokeThickness
        {
            get { return model.StrokeThickness; }
            set { model.StrokeThickness = value; }
        }

        public override OxyPlot.Annotations.Annotation CreateModel()
        {
            return model;
        }
    }
}
