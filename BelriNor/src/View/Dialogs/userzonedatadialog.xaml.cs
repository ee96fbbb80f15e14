/*
 * On load, copies the page title to the Window found above this page, sets its ResizeMode to
 * NoResize and fixes that window's size at 380 by 280.
 */
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// UserZoneDataDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class UserZoneDataDialog : Page
	{
		public UserZoneDataDialog()
		{
			InitializeComponent();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// 親(window)にタイトルの設定
			var theWindow = TreeHelper.FindVisualParent<Window>(this);
			theWindow.Title = Title;
			theWindow.ResizeMode = ResizeMode.NoResize;
			theWindow.Width = 380.0d;
			theWindow.Height = 280.0d;
		}
	}
}
