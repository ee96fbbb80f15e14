/*
 * Monitor tab page. A drop on its list box passes the whole DragEventArgs to the view model's
 * ItemDropCommand, so the command gets the dropped data object and all the drop details.
 */
using System.Windows;
using System.Windows.Controls;
using BelriNor.ViewModel.Pages;

namespace BelriNor.View.Pages
{
	/// <summary>
	/// UnitMonitorTabPage.xaml の相互作用ロジック
	/// </summary>
	public partial class UnitMonitorTabPage : Page
	{
		public UnitMonitorTabPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// ドロップされたコントローラー、モニタアイテムをビューモデルに渡す
		/// </summary>
		private void ListBox_Drop(object sender, DragEventArgs e)
		{
			((UnitMonitorTabPageVm)DataContext).ItemDropCommand.Execute(e);
		}
	}
}
