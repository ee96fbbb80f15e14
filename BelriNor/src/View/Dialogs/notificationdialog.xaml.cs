using SolveRex.Utilities.Helpers;
using BelriNor.ViewModel.Dialogs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// NotificationDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class NotificationDialog : Page
	{
		public NotificationDialog()
		{
			InitializeComponent();
		}

		#region エラー・アラーム一覧ページのイベント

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
			// SizeToContent is switched to Manual after the minimums are set so the explicit 800
			// by 500 size below takes effect instead of the content size.
			theWindow.SetNoResize();
			theWindow.MinWidth = 480.0d;
			theWindow.MinHeight = 320.0d;
			theWindow.SizeToContent = SizeToContent.Manual;
			theWindow.Width = 800.0d;
			theWindow.Height = 500.0d;
		}

		/// <summary>
		/// サイズ変更
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}

		/// <summary>
		/// マウス右クリック無効
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void GridListBoxPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			//右クリックを無効
			if (e.Source is Control)
				e.Handled = true;
		}
		#endregion
	}
}
