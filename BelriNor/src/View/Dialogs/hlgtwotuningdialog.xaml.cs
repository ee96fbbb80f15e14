/*
 * Code behind for a page with two tuning toggle buttons, hosted in a DialogWindow. On load it
 * copies the page title to the window and calls SetNoResize. Left mouse presses, and Enter or
 * Space presses, on either button are passed with their sender and event args to the matching
 * HLGTwoTuningDialogVm method, taken from DataContext. All four handlers use preview events, so
 * they run before the button itself reacts.
 */
using BelriNor.ViewModel.Dialogs;
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// HLGTwoTuningDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class HLGTwoTuningDialog : Page
	{
		public HLGTwoTuningDialog()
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

		/// <summary>
		/// PreviewMouseLeftButtonDown時の検出
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FirstTuningToggleButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// 押下の登録
			var vm = (HLGTwoTuningDialogVm)DataContext;
			// Because this is the tunneling preview event, the view model gets the press before
			// the toggle button processes it.
			vm.FirstTuningButtonPreviewUserInput(sender, e);
		}

		/// <summary>
		/// PreviewMouseLeftButtonDown時の検出
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SecondTuningToggleButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// 押下の登録
			var vm = (HLGTwoTuningDialogVm)DataContext;
			vm.SecondTuningButtonPreviewUserInput(sender, e);
		}

		/// <summary>
		/// PreviewKeyDown時の検出
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FirstTuningToggleButton_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// 押下の登録
			if (e.Key == Key.Return || e.Key == Key.Space)
			{
				var vm = (HLGTwoTuningDialogVm)DataContext;
				// Keys other than Enter and Space are left alone and never reach the view model.
				vm.FirstTuningButtonPreviewUserInput(sender, e);
			}
		}

		private void SecondTuningToggleButton_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// 押下の登録
			if (e.Key == Key.Return || e.Key == Key.Space)
			{
				var vm = (HLGTwoTuningDialogVm)DataContext;
				// Same key filter as the first button, but routed to the second-button method.
				vm.SecondTuningButtonPreviewUserInput(sender, e);
			}
		}
	}
}
