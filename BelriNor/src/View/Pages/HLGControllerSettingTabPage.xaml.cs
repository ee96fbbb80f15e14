/*
 * Settings tab page for HL-G controllers. Mouse and key previews on the two-point tuning control
 * go unchanged, with sender and event args, to the page's view model.
 */
using System.Windows.Controls;
using System.Windows.Input;
using BelriNor.ViewModel.Pages;

namespace BelriNor.View.Pages
{
	/// <summary>
	/// HLGControllerSettingTabPage.xaml の相互作用ロジック
	/// </summary>
	public partial class HLGControllerSettingTabPage : Page
	{
		public HLGControllerSettingTabPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 2点チューニングモードのチェック操作をビューモデルに渡す
		/// </summary>
		private void TwoTuningMode_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			((HLGControllerSettingTabPageVm)DataContext).TwoTuningModePreviewMouseLeftButtonDown(sender, e);
		}

		/// <summary>
		/// Because sender and args are passed on as they are, any Handled flag set by the view
		/// model applies to this routed key event.
		/// </summary>
		private void TwoTuningMode_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			((HLGControllerSettingTabPageVm)DataContext).IsTwoTuningModePreviewKeyDown(sender, e);
		}
	}
}
