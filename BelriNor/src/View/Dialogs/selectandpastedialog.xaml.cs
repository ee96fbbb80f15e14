/*
 * Select-and-paste page. On load it titles its DialogWindow and sets a 560 by 400 minimum size.
 * Four check-box click handlers turn the box's new state into one of eight view model commands
 * through ExecuteCheckCommand, covering an all box and per-item boxes for both copiable items and
 * controllers.
 */
using BelriNor.ViewModel.Dialogs;
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// SelectAndPasteDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class SelectAndPasteDialog : Page
	{
		public SelectAndPasteDialog()
		{
			InitializeComponent();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// 親(window)にタイトルの設定
			var theWindow = TreeHelper.FindVisualParent<DialogWindow>(this);
			theWindow.Title = Title;
			theWindow.MinWidth = 560.0d;
			theWindow.MinHeight = 400.0d;
		}

		/// <summary>
		/// Evaluated on each use, so it always casts the current DataContext rather than a stored
		/// one.
		/// </summary>
		private SelectAndPasteDialogVm Vm => (SelectAndPasteDialogVm)DataContext;

		/// <summary>
		/// Every handler passes its check command first and its uncheck command second;
		/// ExecuteCheckCommand relies on that order.
		/// </summary>
		private void AllItemCheckBoxClick(object sender, RoutedEventArgs e)
		{
			ExecuteCheckCommand(sender, Vm.CopiableAllCheckCommand, Vm.CopiableAllUnCheckCommand);
		}

		/// <summary>
		/// This handler is for a single copiable item. The all-items handler above uses the bulk
		/// commands instead.
		/// </summary>
		private void ItemCheckBoxClick(object sender, RoutedEventArgs e)
		{
			ExecuteCheckCommand(sender, Vm.CopiableItemCheckCommand, Vm.CopiableItemUnCheckCommand);
		}

		private void AllControllerCheckBoxClick(object sender, RoutedEventArgs e)
		{
			ExecuteCheckCommand(sender, Vm.ControllerAllCheckCommand, Vm.ControllerAllUnCheckCommand);
		}

		private void ControllerCheckBoxClick(object sender, RoutedEventArgs e)
		{
			// A three-state box whose IsChecked is null counts as unchecked here, because only
			// true selects the check command.
			ExecuteCheckCommand(sender, Vm.ControllerItemCheckCommand, Vm.ControllerItemUnCheckCommand);
		}

		/// <summary>
		/// A click has already moved the box to its new state; the check or uncheck command of the
		/// view model follows that state.
		/// </summary>
		private static void ExecuteCheckCommand(object sender, ICommand checkCommand, ICommand unCheckCommand)
		{
			(((CheckBox)sender).IsChecked == true ? checkCommand : unCheckCommand).Execute(null);
		}
	}
}
