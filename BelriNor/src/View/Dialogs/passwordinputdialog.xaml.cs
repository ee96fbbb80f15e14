using BelriNor.ViewModel.Dialogs;
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// PasswordInputDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class PasswordInputDialog : Page
	{
		public PasswordInputDialog()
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

		// PasswordBox.Password cannot be bound, so the box hands its text to the view model.
		private void PasswordChanged(object sender, RoutedEventArgs e)
		{
			((PasswordInputDialogVm)DataContext).Password = ((PasswordBox)sender).Password;
		}
	}
}
