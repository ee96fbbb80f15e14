/*
 * Hosts an OxyPlot view of measured values and paints coloured background bands behind it from an
 * HGController's events. On load the control subscribes to the controller's measured-value
 * collection and its background event, and it unsubscribes on unload. The background handler adds
 * or stretches rectangle annotations, and a Reset of the collection removes them all. Mouse input
 * is rebound so that left drag pans and right click does nothing. Slider drags are forwarded to
 * DelegateCommand dependency properties. AnnotationEventArgs carries each segment's X start,
 * width, current state and previous state.
 */
using BelriNor.Model;
using BelriNor.Properties;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LinearAxis = OxyPlot.Wpf.LinearAxis;
using LineSeries = OxyPlot.Wpf.LineSeries;
using Plot = OxyPlot.Wpf.Plot;
using RectangleAnnotation = OxyPlot.Wpf.RectangleAnnotation;
using AldaTia;
using SolveRex.ViewModel;
using System.Windows.Controls.Primitives;
using SolveRex.CustomControls;

namespace BelriNor.UserControls.MeasuredValueGraph
{
	/// <summary>
	/// MeasuredValueGraph.xaml の相互作用ロジック
	/// </summary>
	public partial class MeasuredValueGraph : UserControl
	{
		/// <summary>
		/// Each colour is made translucent in the constructor and used by the background handler as
		/// the band fill for its state.
		/// </summary>
		private readonly Color errorOrAlarmBackgroundColor = ( Color )Application.Current.FindResource( "ColorError900" );
		private readonly Color notAquiredBackgroundColor = ( Color )Application.Current.FindResource( "ColorPrimary900" );

		public MeasuredValueGraph()
		{
			InitializeComponent();
			mainGrid.DataContext = this;
			// Attached in code so the subscriptions made in UserControl_Loaded are removed when
			// the control leaves the visual tree.
			Unloaded += UserControl_Unloaded;
			errorOrAlarmBackgroundColor.A = 100;
			notAquiredBackgroundColor.A = 100;

			// 左クリックはパン操作、右クリックは無効
			PlotController.UnbindMouseDown( OxyMouseButton.Left );
			PlotController.UnbindMouseDown( OxyMouseButton.Right );
			// Left was unbound first, so PanAt becomes its only mouse-down action; right
			// mouse-down keeps no binding.
			PlotController.BindMouseDown( OxyMouseButton.Left, PlotCommands.PanAt );
		}

		public IPlotController PlotController
		{
			// The controller in effect for oxyPlot, so rebinding through it changes the plot's own
			// mouse handling.
			get { return oxyPlot.ActualController; }
		}

		public HGController HgController
		{
			get { return ( HGController )GetValue( HgControllerProperty ); }
			set { SetValue( HgControllerProperty, value ); }
		}

		/// <summary>
		/// No change callback: assigning another controller after load does not move the
		/// subscriptions. Loaded and Unloaded each use whichever instance is current at that
		/// moment.
		/// </summary>
		public static readonly DependencyProperty HgControllerProperty =
			DependencyProperty.Register(
				"HgController",
				typeof( HGController ),
				typeof( MeasuredValueGraph ),
				new FrameworkPropertyMetadata( null )
				);

		public DelegateCommand ImageOutputCommand
		{
			get { return ( DelegateCommand )GetValue( ImageOutputCommandProperty ); }
			set { SetValue( ImageOutputCommandProperty, value ); }
		}

		public static readonly DependencyProperty ImageOutputCommandProperty =
			DependencyProperty.Register(
				"ImageOutputCommand",
				typeof( DelegateCommand ),
				typeof( MeasuredValueGraph ),
				new FrameworkPropertyMetadata( null )
				);

		public DelegateCommand CSVOutputCommand
		{
			get { return ( DelegateCommand )GetValue( CSVOutputCommandProperty ); }
			set { SetValue( CSVOutputCommandProperty, value ); }
		}

		public static readonly DependencyProperty CSVOutputCommandProperty =
			DependencyProperty.Register(
				"CSVOutputCommand",
				typeof( DelegateCommand ),
				typeof( MeasuredValueGraph ),
				new FrameworkPropertyMetadata( null )
				);

		public DelegateCommand StartSliderDragCommand
		{
			get { return ( DelegateCommand )GetValue( StartSliderDragCommandProperty ); }
			set { SetValue( StartSliderDragCommandProperty, value ); }
		}

		public static readonly DependencyProperty StartSliderDragCommandProperty =
			DependencyProperty.Register(
				"StartSliderDragCommand",
				typeof( DelegateCommand ),
				typeof( MeasuredValueGraph ),
				new FrameworkPropertyMetadata( null )
				);

		public DelegateCommand CompletedSliderDragCommand
		{
			get { return ( DelegateCommand )GetValue( CompletedSliderDragCommandProperty ); }
			set { SetValue( CompletedSliderDragCommandProperty, value ); }
		}

		public static readonly DependencyProperty CompletedSliderDragCommandProperty =
			DependencyProperty.Register(
				"CompletedSliderDragCommand",
				typeof( DelegateCommand ),
				typeof( MeasuredValueGraph ),
				new FrameworkPropertyMetadata( null )
				);

		public DelegateCommand StartCommand
		{
			get { return ( DelegateCommand )GetValue( StartCommandProperty ); }
			set { SetValue( StartCommandProperty, value ); }
		}

		public static readonly DependencyProperty StartCommandProperty =
			DependencyProperty.Register(
				"StartCommand",
				typeof( DelegateCommand ),
				typeof( MeasuredValueGraph ),
				new FrameworkPropertyMetadata( null )
				);


		public DelegateCommand StopCommand
		{
			get { return ( DelegateCommand )GetValue( StopCommandProperty ); }
			set { SetValue( StopCommandProperty, value ); }
		}

		public static readonly DependencyProperty StopCommandProperty =
			DependencyProperty.Register(
				"StopCommand",
				typeof( DelegateCommand ),
				typeof( MeasuredValueGraph ),
				new FrameworkPropertyMetadata( null )
				);


		public DelegateCommand PauseCommand
		{
			get { return ( DelegateCommand )GetValue( PauseCommandProperty ); }
			set { SetValue( PauseCommandProperty, value ); }
		}

		public static readonly DependencyProperty PauseCommandProperty =
			DependencyProperty.Register(
				"PauseCommand",
				typeof( DelegateCommand ),
				typeof( MeasuredValueGraph ),
				new FrameworkPropertyMetadata( null )
				);

		public int SamplingCycle
		{
			get { return ( int )GetValue( SamplingCycleProperty ); }
			set { SetValue( SamplingCycleProperty, value ); }
		}

		public string SamplingCycleLabel
		{
			get { return Properties.Resources.OtherMeasuredValueTimeLineSamplingCycle; }
		}

		/// <summary>
		/// Binds two-way by default, so a binding with no Mode writes the control's value back to
		/// its source.
		/// </summary>
		public static readonly DependencyProperty SamplingCycleProperty =
			DependencyProperty.Register(
				"SamplingCycle",
				typeof( int ),
				typeof( MeasuredValueGraph ),
				new FrameworkPropertyMetadata( 0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault )
				);

		public string ImageOutputButtonContent
		{
			get
			{
				return Properties.Resources.OtherLightReceivingWaveFormButtonContentImageOutput;
			}
		}

		public string CSVOutputButtonContent
		{
			get
			{
				return Properties.Resources.OtherLightReceivingWaveFormButtonContentCSVOutput;
			}
		}


		private void Slider_DragStarted( object sender, DragStartedEventArgs e )
		{
			// The command is invoked directly, so StartSliderDragCommand must be set before a drag
			// starts; the same holds for CompletedSliderDragCommand.
			if( e != null ) StartSliderDragCommand.Execute( e );
		}

		private void Slider_DragCompleted( object sender, DragCompletedEventArgs e )
		{
			if( e != null ) CompletedSliderDragCommand.Execute( e );
		}

		/// <summary>
		/// コントロール読み込み完了時処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UserControl_Loaded( object sender, RoutedEventArgs e )
		{
			// Subscribes only if a controller is already assigned when the control loads; a
			// controller set later gets no handlers.
			if( HgController != null )
			{
				HgController.MeasuredValues.CollectionChanged += MeasuredValues_CollectionChanged;
				HgController.EventMeasuredValueGraphBackgroundUpdated += HgController_EventMeasuredValueGraphBackgroundUpdated;
			}
		}

		private void UserControl_Unloaded( object sender, RoutedEventArgs e )
		{
			if( HgController != null )
			{
				// Removes the same two handlers from the current controller, which must be the one
				// subscribed in Loaded for this to detach them.
				HgController.MeasuredValues.CollectionChanged -= MeasuredValues_CollectionChanged;
				HgController.EventMeasuredValueGraphBackgroundUpdated -= HgController_EventMeasuredValueGraphBackgroundUpdated;
			}
		}

		/// <summary>
		/// 背景部分の更新
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HgController_EventMeasuredValueGraphBackgroundUpdated( object sender, AnnotationEventArgs e )
		{
			Color color;

			// Normal and any unlisted value return early, so normal stretches add no band and
			// later bands start fresh.
			switch( e.BackgroundColorType )
			{
				case AnnotationEventArgs.ColorType.Normal:
				default:
					return;

				case AnnotationEventArgs.ColorType.ErrorOrAlarm:
					color = errorOrAlarmBackgroundColor;
					break;

				case AnnotationEventArgs.ColorType.NotAcquired:
					color = notAquiredBackgroundColor;
					break;
			}

			// 最後の背景色と違う場合は
			if( e.LastBackgroundColorType != e.BackgroundColorType )
			{
				RectangleAnnotation ra = new RectangleAnnotation { MinimumX = e.XPoint, MaximumX = e.XPoint + e.Width, Fill = color };
				oxyPlot.Annotations.Add( ra );
			}
			// 同じ色の場合は
			else
			{
				// Same state as before: the last annotation is widened instead, so a following
				// event of width 2 turns 10–12 into 10–14. Nothing is drawn if there is no
				// annotation or the last one is not a rectangle.
				if( oxyPlot.Annotations.Count > 0 )
				{
					RectangleAnnotation ra = oxyPlot.Annotations[oxyPlot.Annotations.Count - 1] as RectangleAnnotation;
					if( ra != null )
					{
						ra.MaximumX = ra.MaximumX + e.Width;
					}
				}
			}
		}
		/// <summary>
		/// 計測結果コレクションの変更に応じて背景の再描画を行う
		/// (複数スキャンの対応は考慮しない)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MeasuredValues_CollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e )
		{
			// 値がClearされたら
			if( e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset )
			{
				// 注釈をクリアしてグラフ再描画
				oxyPlot.Annotations.Clear();
				// Only Reset clears the bands and redraws; Add, Remove and other actions leave the
				// annotations untouched.
				oxyPlot.InvalidatePlot();
			}
		}
	}

	/// <summary>
	/// Event data for one background segment along X, from XPoint to XPoint + Width. The handler
	/// compares LastBackgroundColorType with BackgroundColorType to decide between starting a new
	/// band and widening the last one.
	/// </summary>
	public class AnnotationEventArgs : EventArgs
	{
		public double XPoint { get; set; }
		public double Width { get; set; }
		public ColorType BackgroundColorType { get; set; }
		public ColorType LastBackgroundColorType { get; set; }
		/// <summary>
		/// Normal draws no band; ErrorOrAlarm and NotAcquired each map to one of the graph's
		/// translucent colours.
		/// </summary>
		public enum ColorType
		{
			Normal,
			ErrorOrAlarm,
			NotAcquired,
		}
	}
}
