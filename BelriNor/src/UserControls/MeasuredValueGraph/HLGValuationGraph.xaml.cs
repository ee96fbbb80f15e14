/*
 * Draws a selected-range overlay on an OxyPlot view from a set of dependency properties. The axis
 * limits, full-range bounds, selected start and end, and the measured values all share one change
 * callback. Changing any of them rebuilds the point collections this control exposes: the filled
 * rectangle, its four border lines and a zero line. It then resets the zoomed plot's axes. Step,
 * digit and enable properties carry no callback, so setting them never triggers a rebuild. The
 * control makes itself the data context of mainGrid, so bindings there resolve against these
 * members.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Wpf;

namespace BelriNor.UserControls.MeasuredValueGraph
{
	/// <summary>
	/// HLGValuationGraph.xaml の相互作用ロジック
	/// </summary>
	public partial class HLGValuationGraph : UserControl
	{
		/// <summary>
		/// Looked up from the application resources when the instance is built; FindResource throws
		/// if the key is absent, and the cast needs the resource to be a Color rather than a brush.
		/// </summary>
		private readonly Color errorOrAlarmBackgroundColor = ( Color )Application.Current.FindResource( "ColorError900" );
		private readonly Color notAquiredBackgroundColor = ( Color )Application.Current.FindResource( "ColorPrimary900" );

		/// <summary>
		/// A plain List rebuilt in place on every range update with two points at y = 0 spanning
		/// the selected range; the instance itself is never replaced.
		/// </summary>
		public List<DataPoint> ZeroLinesForGraph { get; private set; } = new List<DataPoint>();
		/// <summary>
		/// Closed five-point outline of the selected rectangle; it is cleared and refilled rather
		/// than replaced, so anything holding this instance sees the changes as collection
		/// notifications.
		/// </summary>
		public ObservableCollection<DataPoint> SelectedRangeItems { get; private set; } = new ObservableCollection<DataPoint>();
		/// <summary>
		/// Two-point vertical line at the selected start, from AxisYMin to AxisYMax; YEnd is the
		/// same line at the selected end.
		/// </summary>
		public ObservableCollection<DataPoint> SelectedRangeBorderYStart { get; private set; } = new ObservableCollection<DataPoint>();
		public ObservableCollection<DataPoint> SelectedRangeBorderYEnd { get; private set; } = new ObservableCollection<DataPoint>();
		/// <summary>
		/// Two-point horizontal edge at AxisYMax; XBottom is the matching edge at AxisYMin.
		/// </summary>
		public ObservableCollection<DataPoint> SelectedRangeBorderXTop { get; private set; } = new ObservableCollection<DataPoint>();
		public ObservableCollection<DataPoint> SelectedRangeBorderXBottom { get; private set; } = new ObservableCollection<DataPoint>();

		public HLGValuationGraph()
		{
			InitializeComponent();
			// Set after InitializeComponent because mainGrid only exists once the XAML has been
			// loaded.
			mainGrid.DataContext = this;
			// Color is a struct, so the cast made a copy; setting alpha to 100 of 255 changes only
			// this field's copy, and assigning it is allowed only inside the constructor.
			errorOrAlarmBackgroundColor.A = 100;
			notAquiredBackgroundColor.A = 100;
		}

		public double AxisXMax
		{
			get { return ( double )GetValue( AxisXMaxProperty ); }
			set { SetValue( AxisXMaxProperty, value ); }
		}

		/// <summary>
		/// Shares the rebuild callback, so changing an X-axis limit also rebuilds the overlay, even
		/// though the outline reads only the Y limits and the selected start and end.
		/// </summary>
		public static readonly DependencyProperty AxisXMaxProperty =
			DependencyProperty.Register( "AxisXMax",
													typeof( double ),
													typeof( HLGValuationGraph ),
													new FrameworkPropertyMetadata( ( double ) 0.0,
																						new PropertyChangedCallback( SelectedRangeUpdateNeeded ) ) );

		public double AxisXMin
		{
			get { return ( double )GetValue( AxisXMinProperty ); }
			set { SetValue( AxisXMinProperty, value ); }
		}

		public static readonly DependencyProperty AxisXMinProperty =
			DependencyProperty.Register( "AxisXMin",
													typeof( double ),
													typeof( HLGValuationGraph ),
													new FrameworkPropertyMetadata( ( double ) 0.0,
																						new PropertyChangedCallback( SelectedRangeUpdateNeeded ) ) );

		public double AllRangeEnd
		{
			get { return ( double )GetValue( AllRangeEndProperty ); }
			set { SetValue( AllRangeEndProperty, value ); }
		}

		/// <summary>
		/// Also wired to the rebuild callback, although SelectedRangeUpdate does not read the
		/// full-range bounds.
		/// </summary>
		public static readonly DependencyProperty AllRangeEndProperty =
			DependencyProperty.Register( "AllRangeEnd",
													typeof( double ),
													typeof( HLGValuationGraph ),
													new FrameworkPropertyMetadata( ( double ) 0.0,
																						new PropertyChangedCallback( SelectedRangeUpdateNeeded ) ) );

		public double AllRangeStart
		{
			get { return ( double )GetValue( AllRangeStartProperty ); }
			set { SetValue( AllRangeStartProperty, value ); }
		}

		public static readonly DependencyProperty AllRangeStartProperty =
			DependencyProperty.Register( "AllRangeStart",
													typeof( double ),
													typeof( HLGValuationGraph ),
													new FrameworkPropertyMetadata( ( double ) 0.0,
																						new PropertyChangedCallback( SelectedRangeUpdateNeeded ) ) );

		public double AxisYMax
		{
			get { return ( double )GetValue( AxisYMaxProperty ); }
			set { SetValue( AxisYMaxProperty, value ); }
		}

		/// <summary>
		/// AxisYMax and AxisYMin give the top and bottom of every outline, so the band always fills
		/// the current Y axis height.
		/// </summary>
		public static readonly DependencyProperty AxisYMaxProperty =
			DependencyProperty.Register( "AxisYMax",
													typeof( double ),
													typeof( HLGValuationGraph ),
													new FrameworkPropertyMetadata( ( double ) 0.0,
																						new PropertyChangedCallback( SelectedRangeUpdateNeeded ) ) );

		public double AxisYMin
		{
			get { return ( double )GetValue( AxisYMinProperty ); }
			set { SetValue( AxisYMinProperty, value ); }
		}

		public static readonly DependencyProperty AxisYMinProperty =
			DependencyProperty.Register( "AxisYMin",
													typeof( double ),
													typeof( HLGValuationGraph ),
													new FrameworkPropertyMetadata( ( double ) 0.0,
																						new PropertyChangedCallback( SelectedRangeUpdateNeeded ) ) );

		public List<DataPoint> MeasuredValues
		{
			get { return ( List<DataPoint> )GetValue( MeasuredValuesProperty ); }
			set { SetValue( MeasuredValuesProperty, value ); }
		}

		/// <summary>
		/// The callback fires only when a different list is assigned; adding items to the same List
		/// raises no change, so the overlay is not rebuilt until some property is set.
		/// </summary>
		public static readonly DependencyProperty MeasuredValuesProperty =
			DependencyProperty.Register( "MeasuredValues",
													typeof( List<DataPoint> ),
													typeof( HLGValuationGraph ),
													new FrameworkPropertyMetadata( null,
																						new PropertyChangedCallback( SelectedRangeUpdateNeeded ) ) );

		public double SelectedRangeStart
		{
			get { return ( double )GetValue( SelectedRangeStartProperty ); }
			set { SetValue( SelectedRangeStartProperty, value ); }
		}

		/// <summary>
		/// SelectedRangeStart and SelectedRangeEnd are not checked against each other; if start
		/// exceeds end, the points swap sides but cover the same area.
		/// </summary>
		public static readonly DependencyProperty SelectedRangeStartProperty =
			DependencyProperty.Register( "SelectedRangeStart",
													typeof( double ),
													typeof( HLGValuationGraph ),
													new FrameworkPropertyMetadata( ( double ) 0.0,
																						new PropertyChangedCallback( SelectedRangeUpdateNeeded ) ) );

		public double SelectedRangeEnd
		{
			get { return ( double )GetValue( SelectedRangeEndProperty ); }
			set { SetValue( SelectedRangeEndProperty, value ); }
		}

		public static readonly DependencyProperty SelectedRangeEndProperty =
			DependencyProperty.Register( "SelectedRangeEnd",
													typeof( double ),
													typeof( HLGValuationGraph ),
													new FrameworkPropertyMetadata( ( double ) 0.0,
																						new PropertyChangedCallback( SelectedRangeUpdateNeeded ) ) );

		public double SelectedRangeAxisYMax
		{
			get { return ( double )GetValue( SelectedRangeAxisYMaxProperty ); }
			set { SetValue( SelectedRangeAxisYMaxProperty, value ); }
		}

		/// <summary>
		/// The null literal picks the PropertyChangedCallback overload, so the default is the
		/// type's default (0.0 here, false for the bool properties) and no callback runs on change.
		/// </summary>
		public static readonly DependencyProperty SelectedRangeAxisYMaxProperty =
			DependencyProperty.Register( "SelectedRangeAxisYMax",
													typeof( double ),
													typeof( HLGValuationGraph ),
													new FrameworkPropertyMetadata( null ) );

		public double SelectedRangeAxisYMin
		{
			get { return ( double )GetValue( SelectedRangeAxisYMinProperty ); }
			set { SetValue( SelectedRangeAxisYMinProperty, value ); }
		}

		public static readonly DependencyProperty SelectedRangeAxisYMinProperty =
			DependencyProperty.Register( "SelectedRangeAxisYMin",
													typeof( double ),
													typeof( HLGValuationGraph ),
													new FrameworkPropertyMetadata( null ) );

		public double SelectedRangeAxisYMajorStep
		{
			get { return ( double )GetValue( SelectedRangeAxisYMajorStepProperty ); }
			set { SetValue( SelectedRangeAxisYMajorStepProperty, value ); }
		}

		public static readonly DependencyProperty SelectedRangeAxisYMajorStepProperty =
			DependencyProperty.Register( "SelectedRangeAxisYMajorStep",
													typeof( double ),
													typeof( HLGValuationGraph ),
													new FrameworkPropertyMetadata( null ) );

		public double SelectedRangeAxisXMajorStep
		{
			get { return ( double )GetValue( SelectedRangeAxisXMajorStepProperty ); }
			set { SetValue( SelectedRangeAxisXMajorStepProperty, value ); }
		}

		public static readonly DependencyProperty SelectedRangeAxisXMajorStepProperty =
			DependencyProperty.Register( "SelectedRangeAxisXMajorStep",
													typeof( double ),
													typeof( HLGValuationGraph ),
													new FrameworkPropertyMetadata( null ) );

		public double AllRangeAxisXMajorStep
		{
			get { return ( double )GetValue( AllRangeAxisXMajorStepProperty ); }
			set { SetValue( AllRangeAxisXMajorStepProperty, value ); }
		}

		public static readonly DependencyProperty AllRangeAxisXMajorStepProperty =
			DependencyProperty.Register( "AllRangeAxisXMajorStep",
													typeof( double ),
													typeof( HLGValuationGraph ),
													new FrameworkPropertyMetadata( null ) );

		public string DigitByTypes
		{
			get { return ( string )GetValue( DigitByTypesProperty ); }
			set { SetValue( DigitByTypesProperty, value ); }
		}

		public static readonly DependencyProperty DigitByTypesProperty =
			DependencyProperty.Register( "DigitByTypes",
													typeof( string ),
													typeof( HLGValuationGraph ),
													new FrameworkPropertyMetadata( null ) );

		/// <summary>
		/// Built fresh on each read as blue with alpha 0x26, about 15% opacity; it is not a
		/// dependency property and raises no change notification.
		/// </summary>
		public Color RangeFillColor
		{
			get { return Color.FromArgb( ( byte )0x26, 0x00, 0x00, 0xFF ); }
		}

		/// <summary>
		/// 正常時の選択範囲内のバックグラウンドカラーの開始スライダーを有効化するか
		/// </summary>
		public bool IsEnabledForSelectedRangeStart
		{
			get { return ( bool )GetValue( IsEnabledForSelectedRangeStartProperty ); }
			set { SetValue( IsEnabledForSelectedRangeStartProperty, value ); }
		}

		public static readonly DependencyProperty IsEnabledForSelectedRangeStartProperty =
			DependencyProperty.Register(
				"IsEnabledForSelectedRangeStart",
				typeof( bool ),
				typeof( HLGValuationGraph ),
				new FrameworkPropertyMetadata( null ) );

		public bool IsEnabledForSelectedRangeEnd
		{
			get { return ( bool )GetValue( IsEnabledForSelectedRangeEndProperty ); }
			set { SetValue( IsEnabledForSelectedRangeEndProperty, value ); }
		}

		public static readonly DependencyProperty IsEnabledForSelectedRangeEndProperty =
			DependencyProperty.Register(
				"IsEnabledForSelectedRangeEnd",
				typeof( bool ),
				typeof( HLGValuationGraph ),
				new FrameworkPropertyMetadata( null ) );

		/// <summary>
		/// 選択範囲の更新が必要か
		/// </summary>
		/// <param name="s"></param>
		/// <param name="e"></param>
		private static void SelectedRangeUpdateNeeded( DependencyObject s, DependencyPropertyChangedEventArgs e )
		{
			// One static callback serves every instance; s is the instance whose property changed,
			// and the type check keeps it from acting on any other object.
			if( s is HLGValuationGraph )
			{
				HLGValuationGraph hLGValuationGraph = ( HLGValuationGraph )s;
				hLGValuationGraph.SelectedRangeUpdate();
			}
		}

		private void UserControl_Loaded( object sender, RoutedEventArgs e )
		{
		}

		/// <summary>
		/// 選択範囲の更新
		/// </summary>
		private void SelectedRangeUpdate()
		{
			// Cleared first so the collections end up empty when there is no data; each Clear on
			// an ObservableCollection raises a Reset notification.
			SelectedRangeItems.Clear();
			SelectedRangeBorderYStart.Clear();
			SelectedRangeBorderYEnd.Clear();
			SelectedRangeBorderXTop.Clear();
			SelectedRangeBorderXBottom.Clear();

			// The rectangle and borders are drawn only when measured values exist; a null or empty
			// list leaves just the zero line.
			if( MeasuredValues != null && MeasuredValues.Count != 0 )
			{
				// Traced with start 2, end 5, AxisYMin -1 and AxisYMax 3, this yields (2,-1),
				// (2,3), (5,3), (5,-1), (2,-1). The repeated first point closes the shape.
				SelectedRangeItems.Add( new DataPoint( SelectedRangeStart, AxisYMin ) );
				SelectedRangeItems.Add( new DataPoint( SelectedRangeStart, AxisYMax ) );
				SelectedRangeItems.Add( new DataPoint( SelectedRangeEnd, AxisYMax ) );
				SelectedRangeItems.Add( new DataPoint( SelectedRangeEnd, AxisYMin ) );
				SelectedRangeItems.Add( new DataPoint( SelectedRangeStart, AxisYMin ) );

				// Each edge is kept as its own two-point collection, so every side can be styled
				// or shown on its own.
				SelectedRangeBorderYStart.Add( new DataPoint( SelectedRangeStart, AxisYMin ) );
				SelectedRangeBorderYStart.Add( new DataPoint( SelectedRangeStart, AxisYMax ) );

				SelectedRangeBorderYEnd.Add( new DataPoint( SelectedRangeEnd, AxisYMin ) );
				SelectedRangeBorderYEnd.Add( new DataPoint( SelectedRangeEnd, AxisYMax ) );

				SelectedRangeBorderXTop.Add( new DataPoint( SelectedRangeStart, AxisYMax ) );
				SelectedRangeBorderXTop.Add( new DataPoint( SelectedRangeEnd, AxisYMax ) );

				SelectedRangeBorderXBottom.Add( new DataPoint( SelectedRangeStart, AxisYMin ) );
				SelectedRangeBorderXBottom.Add( new DataPoint( SelectedRangeEnd, AxisYMin ) );
			}

			// Rebuilt even when there is no data, and always at y = 0, even if 0 lies outside
			// AxisYMin to AxisYMax.
			ZeroLinesForGraph.Clear();
			ZeroLinesForGraph.Add( new DataPoint( SelectedRangeStart, 0.0 ) );
			ZeroLinesForGraph.Add( new DataPoint( SelectedRangeEnd, 0.0 ) );

			// Runs on every callback, so setting several of these properties in a row resets the
			// zoomed plot's axes once per set.
			ZoomedPlot.ResetAllAxes();
		}
	}
}
