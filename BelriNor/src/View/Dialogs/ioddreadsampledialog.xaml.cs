/*
 * On load, copies the page title to the host window and sets a minimum size of 532 by 308. When
 * the page's size changes, listIodd is set to the page width minus 32.
 */
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// IODDReadSampleDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class IODDReadSampleDialog : Page
	{
		public IODDReadSampleDialog()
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
			// Example: a page 600 wide gives listIodd a width of 568.
			this.listIodd.Width = this.ActualWidth - 32;
		}
	}
}
