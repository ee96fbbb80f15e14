namespace BelriNor.UserControls.RecievedWaveGraph
{
	using System.Windows;
	using System.Windows.Controls;
	using BelriNor.ViewModel.Items;
	using OxyPlot;
	using OxyPlot.Wpf;

	/// <summary>
	/// Interaction logic for HLGMultiRecievedWaveGraph.xaml
	/// </summary>
	public partial class HLGMultiRecievedWaveGraph : UserControl
	{
		/// <summary> Dependency property for IsEnabledForImageOutput </summary>
		public static readonly DependencyProperty IsEnabledForImageOutputProperty = DependencyProperty.Register("IsEnabledForImageOutput", typeof(bool), typeof(HLGMultiRecievedWaveGraph), new FrameworkPropertyMetadata(true));

		/// <summary> Dependency property for Items </summary>
		public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(System.Collections.Generic.List<BelriNor.ViewModel.Items.MultiMonitorItem>), typeof(HLGMultiRecievedWaveGraph), new FrameworkPropertyMetadata(null));

		/// <summary> Dependency property for ImageOutputCommand </summary>
		public static readonly DependencyProperty ImageOutputCommandProperty = DependencyProperty.Register("ImageOutputCommand", typeof(SolveRex.ViewModel.DelegateCommand), typeof(HLGMultiRecievedWaveGraph), new FrameworkPropertyMetadata(null));

		/// <summary> Dependency property for CSVOutputCommand </summary>
		public static readonly DependencyProperty CSVOutputCommandProperty = DependencyProperty.Register("CSVOutputCommand", typeof(SolveRex.ViewModel.DelegateCommand), typeof(HLGMultiRecievedWaveGraph), new FrameworkPropertyMetadata(null));

		/// <summary> Dependency property for IsVisibleZoomLimit. </summary>
		public static readonly DependencyProperty IsVisibleZoomLimitProperty = DependencyProperty.Register("IsVisibleZoomLimit", typeof(bool), typeof(HLGMultiRecievedWaveGraph), new FrameworkPropertyMetadata(false));

		/// <summary> Dependency property for IsImageOutputting </summary>
		public static readonly DependencyProperty IsImageOutputtingProperty = DependencyProperty.Register("IsImageOutputting", typeof(bool), typeof(HLGMultiRecievedWaveGraph), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// This is the plot's ActualModel, captured in the constructor, and the zoom limits read
		/// its axes.
		/// </summary>
		private PlotModel plotModel;

		private OxyPlot.LineStyle lineStyle;

		private OxyPlot.MarkerType markerType;
		private BelriNor.ViewModel.Pages.HLGMultiMonitorTabPageVm vm;

		/// <summary>
		/// Initializes a new instance of the HLGMultiRecievedWaveGraph class.
		/// </summary>
		public HLGMultiRecievedWaveGraph()
		{
			this.InitializeComponent();
			this.mainGrid.DataContext = this;

			// Mouse handler settings
			this.plotModel = this.oxyPlot.ActualModel;
			// A plain wheel zooms at full step; with Control held the step is a tenth, and is then
			// cut further in HandleZoomByWheel.
			var viewCommand1 = new DelegatePlotCommand<OxyMouseWheelEventArgs>(
				(view, controller, args) => this.HandleZoomByWheel(view, args));
			var viewCommand2 = new DelegatePlotCommand<OxyMouseWheelEventArgs>(
				(view, controller, args) => this.HandleZoomByWheel(view, args, 0.1));

			this.oxyPlot.ActualController.BindMouseWheel(viewCommand1);
			this.oxyPlot.ActualController.BindMouseWheel(OxyModifierKeys.Control, viewCommand2); // For fine control
			// Right-button handling is removed and the left button is rebound to panning, which
			// replaces the default left-button action.
			this.oxyPlot.ActualController.UnbindMouseDown(OxyMouseButton.Left);
			this.oxyPlot.ActualController.UnbindMouseDown(OxyMouseButton.Right);
			this.oxyPlot.ActualController.BindMouseDown(OxyMouseButton.Left, PlotCommands.PanAt);
		}

		/// <summary>
		/// Gets or sets a value indicating whether IsVisibleZoomLimit.
		/// </summary>
		public bool IsVisibleZoomLimit
		{
			get { return (bool)this.GetValue(IsVisibleZoomLimitProperty); }
			set { this.SetValue(IsVisibleZoomLimitProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether enables users to output images.
		/// </summary>
		public bool IsEnabledForImageOutput
		{
			get { return (bool)this.GetValue(IsEnabledForImageOutputProperty); }
			set { this.SetValue(IsEnabledForImageOutputProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether is image outputting.
		/// </summary>
		public bool IsImageOutputting
		{
			get { return (bool)this.GetValue(IsImageOutputtingProperty); }
			set { this.SetValue(IsImageOutputtingProperty, value); }
		}

		/// <summary>
		/// Gets or sets items.
		/// </summary>
		public System.Collections.Generic.List<BelriNor.ViewModel.Items.MultiMonitorItem> Items
		{
			get { return (System.Collections.Generic.List<BelriNor.ViewModel.Items.MultiMonitorItem>)this.GetValue(ItemsProperty); }
			set { this.SetValue(ItemsProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating image output command.
		/// </summary>
		public SolveRex.ViewModel.DelegateCommand ImageOutputCommand
		{
			get { return (SolveRex.ViewModel.DelegateCommand)this.GetValue(ImageOutputCommandProperty); }
			set { this.SetValue(ImageOutputCommandProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating CSV output command.
		/// </summary>
		public SolveRex.ViewModel.DelegateCommand CSVOutputCommand
		{
			get { return (SolveRex.ViewModel.DelegateCommand)this.GetValue(CSVOutputCommandProperty); }
			set { this.SetValue(CSVOutputCommandProperty, value); }
		}

		/// <summary>
		/// Gets Y axis title text.
		/// </summary>
		public string YAxisTitle
		{
			get { return BelriNor.Properties.Resources.OtherLightReceivingWaveFormYAxisTitle; }
		}

		/// <summary>
		/// Gets the text on Image Output button.
		/// </summary>
		public string ImageOutputButtonContent
		{
			get { return BelriNor.Properties.Resources.OtherLightReceivingWaveFormButtonContentImageOutput; }
		}

		/// <summary>
		/// Gets the text on CSV Output button.
		/// </summary>
		public string CSVOutputButtonContent
		{
			get { return BelriNor.Properties.Resources.OtherLightReceivingWaveFormButtonContentCSVOutput; }
		}

		/// <summary>
		/// Handles zoom by wheel.
		/// </summary>
		/// <param name="view">View</param>
		/// <param name="args">Mouse event args</param>
		/// <param name="factor">Factor</param>
		private void HandleZoomByWheel(IPlotView view, OxyMouseWheelEventArgs args, double factor = 1)
		{
			// One wheel notch with a Delta of 120 gives a step of 0.12, or 0.012 with the fine
			// factor.
			var step = (args.Delta * 0.001) * factor;
			double xRange = this.plotModel.Axes[0].ActualMaximum - this.plotModel.Axes[0].ActualMinimum;
			double yRange = this.plotModel.Axes[1].ActualMaximum - this.plotModel.Axes[1].ActualMinimum;
			double diff = step;

			if (args.IsControlDown)
			{
				diff *= 3;
			}

			// diff is the range divisor; it is kept at 0.1 or more so a large outward wheel delta
			// cannot give zero or a negative scale.
			diff = 1 + diff;
			if (diff < 0.1)
			{
				diff = 0.1;
			}

			double xNew = xRange / diff;
			double yNew = yRange / diff;

			// _En: Zooming limitation
			// _Jp: Zooming可能な範囲の制限
			if (args.Delta < 0)
			{
				// Out
				if (xNew > 1024 || yNew > 511)
				{
					this.PopupZoomLimit();
				}
			}
			else
			{
				// In
				if (System.Math.Abs(64 - (this.plotModel.Axes[0].ActualMaximum - this.plotModel.Axes[0].ActualMinimum)) < 0.000001
						|| System.Math.Abs(32 - (this.plotModel.Axes[1].ActualMaximum - this.plotModel.Axes[1].ActualMinimum)) < 0.000001)
				{
					this.PopupZoomLimit();
					return;
				}

				int limit = 64;
				// The narrower axis is checked, with the 64 limit on X or 32 on Y, so the step is
				// cut before either one goes below its minimum.
				if (xRange > yRange)
				{
					xNew = yNew;
					xRange = yRange;
					limit = 32;
				}

				if (xNew < limit)
				{
					// This step brings the range exactly to the limit, for example a range of 80
					// with a limit of 64 gives a step of 0.25.
					step = (xRange / limit) - 1;
					if (args.IsControlDown)
					{
						step /= 3;
					}

					this.PopupZoomLimit();
				}
			}

			var zoomStepManipulator = new ZoomStepManipulator(view) { Step = step, FineControl = args.IsControlDown };
			zoomStepManipulator.Started(args);
		}

		/// <summary>
		/// Popups zoom limit pop up.
		/// </summary>
		private void PopupZoomLimit()
		{
			// Setting true then false raises a change both ways, so a bound trigger can show the
			// popup again on every hit.
			this.IsVisibleZoomLimit = true;
			this.IsVisibleZoomLimit = false;
		}

		/// <summary>
		/// Creates a <see cref="LineSeries"/> object.
		/// </summary>
		/// <param name="source">Data points</param>
		/// <param name="color">Line color</param>
		/// <returns>LineSeries object</returns>
		private LineSeries CreateLineSeries(System.Collections.Generic.List<DataPoint> source, System.Windows.Media.Color color)
		{
			var result = new LineSeries()
			{
				ItemsSource = source,
				Foreground = (System.Windows.Media.SolidColorBrush)this.FindResource("ColorFont"),
				Color = color,
				LineStyle = this.lineStyle,
				MarkerType = this.markerType,
				CanTrackerInterpolatePoints = false,
				MarkerSize = 1,
				StrokeThickness = 1,
			};

			return result;
		}

		// {{ Events

		/// <summary>
		/// Occurs when the UserControl gets loaded.
		/// </summary>
		/// <param name="sender">Message's sender</param>
		/// <param name="e">Event argument</param>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// This expects the main window's current page and tab to be the multi-monitor ones;
			// any other kind makes the cast throw.
			this.vm = (BelriNor.ViewModel.Pages.HLGMultiMonitorTabPageVm)((BelriNor.ViewModel.Pages.MainPageVm)((BelriNor.ViewModel.MainWindowVm)Application.Current.MainWindow.DataContext).CurrentPageVm).CurrentTabPageVm;
			vm.RecievedWaveGraphUpdated += new System.EventHandler(this.Updated);
		}

		/// <summary>
		/// Occurs when the UserControl gets unloaded.
		/// </summary>
		/// <param name="sender">Message's sender</param>
		/// <param name="e">Event argument</param>
		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// The unsubscribe works because delegates with the same target and method are equal,
			// even when a new delegate is made.
			vm.RecievedWaveGraphUpdated -= new System.EventHandler(this.Updated);
		}

		/// <summary>
		/// Handles changes on graph.
		/// </summary>
		/// <param name="sender">Message's sender</param>
		/// <param name="e">Event argument</param>
		private void Updated(object sender, System.EventArgs e)
		{
			if (this.Items == null)
			{
				return;
			}

			// All series are rebuilt on every update, and only connected controllers with their
			// graph visible are drawn.
			this.oxyPlot.Series.Clear();
			foreach (var item in this.Items)
			{
				if (item.HlgController != null)
				{
					if (item.IsGraphVisible && item.HlgController.ConnectionState == Solriro.Types.ConetEnums.ConnectionStatus.Connected)
					{
						var series = this.CreateLineSeries(item.HlgController.ReceivedWave, item.GraphColor);
						this.oxyPlot.Series.Add(series);
					}
				}
			}

			this.oxyPlot.InvalidatePlot();
		}

		// }} Events
	}
}
