/*
 * Code behind for a page hosted in a DialogWindow. On load it sets the window title and calls
 * SetNoResize. Preview handlers on the search master selector block right clicks and send Space or
 * Enter presses to GoOnlineDialogVm.
 */
using BelriNor.ViewModel.Dialogs;
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// GoOnlineDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class GoOnlineDialog : Page
	{
		public GoOnlineDialog()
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

		private void SearchMasterSelectorPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			//右クリックを無効
			if (e.Source is Control)
				e.Handled = true;
		}

		private void SearchMasterSelectorPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Space || e.Key == Key.Return)
			{
				// Only a focused ListBoxItem counts, and the view model receives its DataContext,
				// the bound entry.
				var focusedItem = e.KeyboardDevice.FocusedElement as ListBoxItem;
				if (focusedItem != null)
				{
					var vm = (GoOnlineDialogVm)DataContext;
					vm.SearchMasterSelectorPreviewKeyDown(focusedItem.DataContext);
				}
			}
		}
	}
}
