/*
 * Teaching dialog page. On load it copies its Title to the nearest Window of any type above it,
 * without changing size or resize mode. It passes every teaching-mode selection change to the view
 * model's command.
 */
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;
using BelriNor.ViewModel.Dialogs;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// TeachingDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class TeachingDialog : Page
	{
		public TeachingDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Any Window ancestor is accepted here, not only a DialogWindow, and no size limits are
		/// set.
		/// </summary>
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// 親(window)にタイトルの設定
			var theWindow = TreeHelper.FindVisualParent<Window>(this);
			theWindow.Title = Title;
		}

		/// <summary>
		/// 教示モードを変えたら、しきい値・測定値・固定状態をクリアする。
		/// </summary>
		private void TeachingMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			(DataContext as TeachingDialogVm)?.ChahgedTeachingModeCommand.Execute(null);
		}
	}
}
