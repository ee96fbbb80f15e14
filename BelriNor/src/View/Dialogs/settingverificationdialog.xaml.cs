/*
 * On load, sets the hosting DialogWindow's title from the page, calls SetNoResize and sets a
 * minimum size of 520 by 400. It then switches SizeToContent to Manual and sets an explicit
 * starting size of 520 by 700, so the window opens at that size rather than sizing to its content.
 */
using BelriNor.ViewModel.Dialogs;
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// SettingVerificationDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class SettingVerificationDialog : Page
	{
		public SettingVerificationDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Pageにイベント追加
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// 親(window)にタイトルの設定
			var theWindow = TreeHelper.FindVisualParent<DialogWindow>(this);
			theWindow.Title = Title;
			theWindow.SetNoResize();
			theWindow.MinWidth = 520.0d;
			theWindow.MinHeight = 400.0d;
			theWindow.SizeToContent = SizeToContent.Manual;
			theWindow.Width = 520.0d;
			theWindow.Height = 700.0d;
		}
	}
}
