using BelriNor.ViewModel.Dialogs;
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// UnitSearchDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class UnitSearchDialog : Page
	{
		public UnitSearchDialog()
		{
			InitializeComponent();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// 親(window)にタイトルの設定
			var theWindow = TreeHelper.FindVisualParent<DialogWindow>(this);
			theWindow.Title = Title;
			theWindow.SetNoResize();
		}

		// A click has already moved the box to its new state; the check or uncheck command of the
		// view model follows that state.
		private void AllAddressCheckBoxClick(object sender, RoutedEventArgs e)
		{
			var vm = (UnitSearchDialogVm)DataContext;
			(((CheckBox)sender).IsChecked == true ? vm.DeviceAddressAllCheckCommand : vm.DeviceAddressAllUnCheckCommand).Execute(null);
		}

		private void AddressCheckBoxClick(object sender, RoutedEventArgs e)
		{
			var vm = (UnitSearchDialogVm)DataContext;
			(((CheckBox)sender).IsChecked == true ? vm.DeviceAddressCheckCommand : vm.DeviceAddressUnCheckCommand).Execute(null);
		}
	}
}
