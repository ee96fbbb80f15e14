/*
 * A WPF user control that takes a unit, an observable collection of controller product items, and
 * drop and delete commands from its parent through four dependency properties. The constructor
 * makes the control itself the data source of its inner grid, so the control's XAML binds to these
 * properties.
 */
namespace BelriNor.UserControls.ControllerConfiguration
{
	using System.Collections.ObjectModel;
	using System.Windows;
	using System.Windows.Controls;
	using BelriNor.Model;
	using BelriNor.ViewModel.Items;

	/// <summary>
	/// Interaction logic for ControllerConfiguration.xaml
	/// </summary>
	public partial class ControllerConfiguration : UserControl
	{
		/// <summary>
		/// Every property here is registered with a null default, so each getter returns null until
		/// a parent sets or binds a value.
		/// </summary>
		public static readonly DependencyProperty HgUnitProperty = DependencyProperty.Register("HgUnit", typeof(HGUnit), typeof(ControllerConfiguration), new FrameworkPropertyMetadata(null));
		public static readonly DependencyProperty ConfigurationsProperty = DependencyProperty.Register("Configurations", typeof(ObservableCollection<HGControllerProductItem>), typeof(ControllerConfiguration), new FrameworkPropertyMetadata(null));
		public static readonly DependencyProperty DropItemCommandProperty = DependencyProperty.Register("DropItemCommand", typeof(SolveRex.ViewModel.DelegateCommand), typeof(ControllerConfiguration), new FrameworkPropertyMetadata(null));
		public static readonly DependencyProperty DeleteItemCommandProperty = DependencyProperty.Register("DeleteItemCommand", typeof(SolveRex.ViewModel.DelegateCommand), typeof(ControllerConfiguration), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// _En: Initializes a new instance of the "ControllerConfiguration" class.
		/// _Jp: "ControllerConfiguration"クラスの新しいインスタンスを初期化します
		/// </summary>
		public ControllerConfiguration()
		{
			// Must come before the next line, because mainGrid is assigned only when the XAML is
			// loaded.
			this.InitializeComponent();

			// Binding the inner grid rather than the whole control leaves the control's own
			// DataContext inherited, so a parent's bindings on these properties still resolve
			// against the parent's data.
			this.mainGrid.DataContext = this;
		}

		public HGUnit HgUnit
		{
			get
			{
				// GetValue returns the bound or set value, and the cast on a null value gives
				// null.
				return (HGUnit)this.GetValue(HgUnitProperty);
			}

			set
			{
				this.SetValue(HgUnitProperty, value);
			}
		}

		public ObservableCollection<HGControllerProductItem> Configurations
		{
			get
			{
				return (ObservableCollection<HGControllerProductItem>)this.GetValue(ConfigurationsProperty);
			}

			set
			{
				this.SetValue(ConfigurationsProperty, value);
			}
		}

		public SolveRex.ViewModel.DelegateCommand DropItemCommand
		{
			get
			{
				return (SolveRex.ViewModel.DelegateCommand)this.GetValue(DropItemCommandProperty);
			}

			set
			{
				this.SetValue(DropItemCommandProperty, value);
			}
		}

		public SolveRex.ViewModel.DelegateCommand DeleteItemCommand
		{
			get
			{
				return (SolveRex.ViewModel.DelegateCommand)this.GetValue(DeleteItemCommandProperty);
			}

			set
			{
				this.SetValue(DeleteItemCommandProperty, value);
			}
		}
	}
}
