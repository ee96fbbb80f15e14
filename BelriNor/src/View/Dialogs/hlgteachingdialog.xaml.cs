using BelriNor.ViewModel.Dialogs;
using SolveRex.Utilities.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Dialogs
{
	/// <summary>
	/// HLGTeachingDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class HLGTeachingDialog : Page
	{
		public HLGTeachingDialog()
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
		/// 教示モードの変更をVMに通知する
		/// </summary>
		private void TeachingModeSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The first selection, made when the binding fills the combo box, is not a change of
			// mode.
			if (e.RemovedItems.Count > 0)
			{
				((HLGTeachingDialogVm)DataContext).ChahgedTeachingModeCommand.Execute(null);
			}
		}
	}
}
