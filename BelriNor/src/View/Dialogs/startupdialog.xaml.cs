using BelriNor.ViewModel.Dialogs;
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// StartupDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class StartupDialog : Page
	{
		public StartupDialog()
		{
			InitializeComponent();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// 親(window)にタイトルの設定
			var theWindow = TreeHelper.FindVisualParent<DialogWindow>(this);
			theWindow.Title = Title;
			theWindow.MinWidth = 560.0d;
			theWindow.MinHeight = 440.0d;
		}

		/// <summary>
		/// The checked radio button's Tag is the choice handed to the view model. The button
		/// checked in XAML fires while the page is built, before the view model is its DataContext;
		/// it matches the view model's own initial choice.
		/// </summary>
		private void SelectTypeChecked(object sender, RoutedEventArgs e)
		{
			if (DataContext is StartupDialogVm vm)
			{
				vm.SelectedType = (StartupDialogVm.SelectTypes)((RadioButton)sender).Tag;
			}
		}
	}
}
