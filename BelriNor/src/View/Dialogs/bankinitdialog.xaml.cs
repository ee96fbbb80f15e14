/*
 * Dialog page code-behind. When loaded, it looks up the DialogWindow that contains it, gives that
 * window the page Title and turns off resizing, so it needs a DialogWindow parent.
 */
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// BankInitDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class BankInitDialog : Page
	{
		public BankInitDialog()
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
