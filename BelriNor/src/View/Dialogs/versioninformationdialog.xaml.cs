/*
 * Dialog page code-behind. Once the page has loaded, it finds the DialogWindow around it, sets the
 * title from the page Title and prevents resizing, so the page needs a DialogWindow host.
 */
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// VersionInformationDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class VersionInformationDialog : Page
	{
		public VersionInformationDialog()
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
