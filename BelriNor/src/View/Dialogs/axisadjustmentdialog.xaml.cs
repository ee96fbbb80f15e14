/*
 * Sets up the page inside its host window. On load it copies the page title to the Window that
 * TreeHelper.FindVisualParent returns and sets that window's minimum size. When the page's size
 * changes, gridGraph is resized to the page's current size minus fixed margins.
 */
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// AxisAdjustmentDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class AxisAdjustmentDialog : Page
	{
		public AxisAdjustmentDialog()
		{
			InitializeComponent();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// 親(window)にタイトルの設定
			var theWindow = TreeHelper.FindVisualParent<Window>(this);
			theWindow.Title = Title;
			theWindow.MinWidth = 760.0d;
			theWindow.MinHeight = 296.0d;
		}


		/// <summary>
		/// 画面サイズに合わせてグラフ描画サイズを変更
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Example: an 800 by 400 page gives gridGraph 768 by 326.
			this.gridGraph.Width = this.ActualWidth - 32.0d;
			this.gridGraph.Height = this.ActualHeight - 74.0d;
		}
	}
}
