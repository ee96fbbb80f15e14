/*
 * On load, copies the page title to the Window found above this page and sets that window's
 * minimum size to 640 by 400, leaving its other settings as they are.
 */
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// PXTeachingDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class PXTeachingDialog : Page
	{
		public PXTeachingDialog()
		{
			InitializeComponent();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// 親(window)にタイトルの設定
			var theWindow = TreeHelper.FindVisualParent<Window>(this);
			theWindow.Title = Title;
			theWindow.MinWidth = 640.0d;
			theWindow.MinHeight = 400.0d;
		}
	}
}
