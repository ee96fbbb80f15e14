/*
 * A WPF user control for choosing a zone set. It exposes zone-set settings, the selected index,
 * start and end positions, a series of undetect-area points and a filtered flag as dependency
 * properties for its markup to bind to. The constructor points the inner grid's DataContext at the
 * control and fills MemoryLineSeries with a fixed set of points. A SelectedIndex change goes
 * through the static IndexChanged callback to SelectedIndexChanged, which moves the list box and
 * scrolls it only when IsFiltered is true. Outside code can call ScrollIntoView to bring the
 * current list box selection into view.
 */
using BelriNor.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BelriNor.UserControls.PXZoneSelector
{
    /// <summary>
    /// PXZoneSelector.xaml の相互作用ロジック
    /// </summary>
    public partial class PXZoneSelector : UserControl
    {
        /// <summary>
        /// A plain property, not a dependency property, so assigning a new list raises no change
        /// notification; the constructor fills it.
        /// </summary>
        public List<PXPoint> MemoryLineSeries { get; set; } = new List<PXPoint>();

        public PXZoneSelector()
        {
            InitializeComponent();

            // The DataContext is set on the inner grid rather than on the control, so a
            // DataContext that a host gives the control stays in effect for bindings on the
            // control's own properties.
            mainGrid.DataContext = this;

            // Adds 360 points, one for each i from 0 to 359; i is the fifth constructor argument
            // and the other arguments are the same for every point.
            for(var i=0; i < 360; i++)
            {
                MemoryLineSeries.Add(new PXPoint(0.0, 0.0, 0, 4000.0, i, 0));
            }
        }

        #region Items

        public PXZoneSetSetting[] Items
        {
            get { return (PXZoneSetSetting[])GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// Defaults to null, so the list is empty until a host assigns an array.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            nameof(Items), typeof(PXZoneSetSetting[]), typeof(PXZoneSelector), new FrameworkPropertyMetadata((PXZoneSetSetting[])null));

        #endregion

        #region SelectedIndex

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// WPF calls IndexChanged only when the effective value changes, so the default 0 alone
        /// never triggers it.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            nameof(SelectedIndex), typeof(int), typeof(PXZoneSelector), new FrameworkPropertyMetadata(0, IndexChanged));

        #endregion

        #region StartPosition

        public int StartPosition
        {
            get { return (int)GetValue(StartPositionProperty); }
            set { SetValue(StartPositionProperty, value); }
        }

        /// <summary>
        /// No callback and no check against EndPosition; a start after the end is accepted as
        /// given.
        /// </summary>
        public static readonly DependencyProperty StartPositionProperty = DependencyProperty.Register(
            nameof(StartPosition), typeof(int), typeof(PXZoneSelector), new FrameworkPropertyMetadata(0));

        #endregion

        #region EndPosition

        public int EndPosition
        {
            get { return (int)GetValue(EndPositionProperty); }
            set { SetValue(EndPositionProperty, value); }
        }

        public static readonly DependencyProperty EndPositionProperty = DependencyProperty.Register(
            nameof(EndPosition), typeof(int), typeof(PXZoneSelector), new FrameworkPropertyMetadata(1));

        #endregion

        #region UndetectAreaSeries

        public ObservableCollection<PXPoint> UndetectAreaSeries
        {
            get { return (ObservableCollection<PXPoint>)GetValue(UndetectAreaSeriesProperty); }
            set { SetValue(UndetectAreaSeriesProperty, value); }
        }

        /// <summary>
        /// Defaults to null rather than a shared collection instance, so a host must supply its own
        /// collection.
        /// </summary>
        public static readonly DependencyProperty UndetectAreaSeriesProperty = DependencyProperty.Register(
            nameof(UndetectAreaSeries), typeof(ObservableCollection<PXPoint>), typeof(PXZoneSelector), 
            new FrameworkPropertyMetadata((ObservableCollection<PXPoint>)null));

        #endregion

        #region IsFiltered

        public bool IsFiltered
        {
            get { return (bool)GetValue(IsFilteredProperty); }
            set { SetValue(IsFilteredProperty, value); }
        }

        /// <summary>
        /// Read only when SelectedIndex changes; toggling this flag by itself moves no selection.
        /// </summary>
        public static readonly DependencyProperty IsFilteredProperty = DependencyProperty.Register(
            nameof(IsFiltered), typeof(bool), typeof(PXZoneSelector), new FrameworkPropertyMetadata(false));

        #endregion


        /// <summary>
        /// Does nothing when the list box has no selected item.
        /// </summary>
        public void ScrollIntoView()
        {
            if(listBox.SelectedItem != null)
            {
                listBox.ScrollIntoView(listBox.SelectedItem);
            }
        }

        /// <summary>
        /// Metadata callbacks are static, so this one casts the sender back to the control before
        /// forwarding; any other sender is ignored.
        /// </summary>
        private static void IndexChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            if(s is PXZoneSelector)
            {
                ((PXZoneSelector)s).SelectedIndexChanged();
            }
        }

        /// <summary>
        /// The list box follows SelectedIndex through its two-way binding; only when IsFiltered is
        /// true is it also set here and scrolled into view. An index outside the list leaves
        /// SelectedItem null when ScrollIntoView is called.
        /// </summary>
        private void SelectedIndexChanged()
        {
            if(IsFiltered)
            {
                listBox.SelectedIndex = SelectedIndex;
                listBox.ScrollIntoView(listBox.SelectedItem);
            }
        }
    }
}
