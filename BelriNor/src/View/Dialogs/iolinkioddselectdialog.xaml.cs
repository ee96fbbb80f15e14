/*
 * On load, copies the page title to the Window found above this page and sets that window's
 * minimum size to 532 by 308. The size-change handler does nothing, so no child control is resized
 * with the page.
 */
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// IOLinkIODDSelectDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class IOLinkIODDSelectDialog : Page
	{
		public IOLinkIODDSelectDialog()
		{
			InitializeComponent();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// 親(window)にタイトルの設定
			var theWindow = TreeHelper.FindVisualParent<Window>(this);
			theWindow.Title = Title;
			theWindow.MinWidth = 532.0d;
			theWindow.MinHeight = 308.0d;
		}

		private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// サイズ変更は無し
		}
	}
}
