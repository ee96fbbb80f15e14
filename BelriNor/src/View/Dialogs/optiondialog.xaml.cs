/*
 * Option dialog page. On load it titles its DialogWindow and fixes the window size. Each of its
 * three password boxes copies its text into the OptionDialogVm on every change, so the view model
 * always holds the boxes' current contents.
 */
using BelriNor.ViewModel.Dialogs;
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// OptionDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class OptionDialog : Page
	{
		public OptionDialog()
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

		// PasswordBox.Password cannot be bound, so each box hands its text to the view model.
		private void CurrentPasswordChanged(object sender, RoutedEventArgs e)
		{
			((OptionDialogVm)DataContext).CurrentPassword = ((PasswordBox)sender).Password;
		}

		/// <summary>
		/// The first new-password entry goes to NewPassword.
		/// </summary>
		private void NewPasswordChanged(object sender, RoutedEventArgs e)
		{
			((OptionDialogVm)DataContext).NewPassword = ((PasswordBox)sender).Password;
		}

		/// <summary>
		/// The second new-password box fills NewPassword2, a property separate from NewPassword, so
		/// the view model holds both entries independently.
		/// </summary>
		private void NewPassword2Changed(object sender, RoutedEventArgs e)
		{
			((OptionDialogVm)DataContext).NewPassword2 = ((PasswordBox)sender).Password;
		}
	}
}
