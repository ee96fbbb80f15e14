/*
 * On load, copies the page title to the Window found above this page, sets that window's minimum
 * size to 800 by 304, and then moves keyboard focus to firstTarget.
 */
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// CalibrationDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class CalibrationDialog : Page
	{
		public CalibrationDialog()
		{
			InitializeComponent();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// 親(window)にタイトルの設定
			var theWindow = TreeHelper.FindVisualParent<Window>(this);
			theWindow.Title = Title;
			theWindow.MinWidth = 800.0d;
			theWindow.MinHeight = 304.0d;
			Keyboard.Focus(this.firstTarget);
		}
	}
}
