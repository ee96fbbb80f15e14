/*
 * On load, sets the hosting DialogWindow's title from the page, gives the window a minimum size of
 * 660 by 416, and then calls SetNoResize on it.
 */
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// SpanAdjustmentDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class SpanAdjustmentDialog : Page
	{
		public SpanAdjustmentDialog()
		{
			InitializeComponent();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// 親(window)にタイトルの設定
			var theWindow = TreeHelper.FindVisualParent<DialogWindow>(this);
			theWindow.Title = Title;
			theWindow.MinWidth = 660.0d;
			theWindow.MinHeight = 416.0d;
			theWindow.SetNoResize();
		}
	}
}
