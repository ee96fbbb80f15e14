// Stand-in for the OxyPlot WPF renderer (OxyPlot.Wpf), which is not served: the Plot element with its
// Axes, Series and Annotations, kept in an OxyPlot.Core PlotModel. It draws nothing and routes no input.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    /// <summary>
    /// A plot whose axes, series and annotations are WPF elements; their models make up ActualModel.
    /// </summary>
    public class Plot : Control, IPlotView
    {
        private List<object> logicalChildren = new List<object>();

        public Plot()
        {
            ActualModel = new PlotModel();
            ((IPlotModel)ActualModel).AttachPlotView(this);
            ActualController = new PlotController();
            Axes.CollectionChanged += OnElementsChanged;
            Series.CollectionChanged += OnElementsChanged;
            Annotations.CollectionChanged += OnElementsChanged;
        }

        public ObservableCollection<Axis> Axes { get; } = new ObservableCollection<Axis>();

        public ObservableCollection<Series> Series { get; } = new ObservableCollection<Series>();

        public ObservableCollection<Annotation> Annotations { get; } = new ObservableCollection<Annotation>();

        /// <summary>
        /// The model built from the elements (rebuilt by InvalidatePlot).
        /// </summary>
        public PlotModel ActualModel { get; private set; }

        public IPlotController ActualController { get; private set; }

        Model IView.ActualModel
        {
            get { return ActualModel; }
        }

        IController IView.ActualController
        {
            get { return ActualController; }
        }

        public OxyRect ClientArea
        {
            get { return new OxyRect(0, 0, ActualWidth, ActualHeight); }
        }

        /// <summary>
        /// Rebuilds the model from the elements and updates it (nothing is drawn).
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            ActualModel.Axes.Clear();
            foreach (var axis in Axes)
            {
                ActualModel.Axes.Add(axis.CreateModel());
            }
            ActualModel.Series.Clear();
            foreach (var series in Series)
            {
                ActualModel.Series.Add(series.CreateModel());
            }
            ActualModel.Annotations.Clear();
            foreach (var annotation in Annotations)
            {
                ActualModel.Annotations.Add(annotation.CreateModel());
            }
            ((IPlotModel)ActualModel).Update(updateData);
        }

        public void ResetAllAxes()
        {
            ActualModel.ResetAllAxes();
        }

        public void HideTracker()
        {
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        public void SetClipboardText(string text)
        {
        }

        public void SetCursorType(CursorType cursorType)
        {
        }

        public void HideZoomRectangle()
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }

        protected override IEnumerator LogicalChildren
        {
            get { return logicalChildren.GetEnumerator(); }
        }

        /// <summary>
        /// Keeps the elements logical children, so they inherit the DataContext for their bindings.
        /// </summary>
        private void OnElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var child in logicalChildren)
            {
                RemoveLogicalChild(child);
            }
            logicalChildren = Axes.Cast<object>().Concat(Series).Concat(Annotations).ToList();
            foreach (var child in logicalChildren)
            {
                AddLogicalChild(child);
            }
        }
    }
}
