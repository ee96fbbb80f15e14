/*
 * Dialog page code-behind. Once loaded, it finds its hosting DialogWindow, copies the page Title
 * to it and makes it non-resizable, so the page must be shown inside a DialogWindow.
 */
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// BankDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class BankDialog : Page
	{
		public BankDialog()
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
	}
}
