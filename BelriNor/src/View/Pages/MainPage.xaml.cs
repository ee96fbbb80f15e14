/*
 * Cancels back, forward and refresh navigations of the page's frame, so only newly requested
 * navigations go through.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Pages
{
	public partial class MainPage : Page
	{
		public MainPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// ページ遷移をキャンセル（トグルボタンのチェック状態を固定するため）
		/// </summary>
		private void Frame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
		{
			// 戻る、進む、更新
			switch (e.NavigationMode)
			{
				// Other modes, such as New, fall through the switch and proceed.
				case System.Windows.Navigation.NavigationMode.Back:
				case System.Windows.Navigation.NavigationMode.Forward:
				case System.Windows.Navigation.NavigationMode.Refresh:
					e.Cancel = true;
					break;
			}
		}
	}
}
