/*
 * On load, sets the hosting DialogWindow's title from the page and calls SetNoResize. Each time
 * the page becomes visible, focus goes to IpAddressInput through its SetFocus method.
 */
using BelriNor.ViewModel.Dialogs;
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// SLMPSettingDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class SLMPSettingDialog : Page
	{
		public SLMPSettingDialog()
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

		private void SLMPSettingPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// NewValue holds the new IsVisible value, so hiding the page does not move focus.
			if ((bool)e.NewValue)
			{
				IpAddressInput.SetFocus();
			}
		}
	}
}
