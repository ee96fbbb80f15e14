/*
 * Sends the multi monitor page's graph type clicks and HLGController drops to
 * HLGMultiMonitorTabPageVm, and blocks right button presses coming from Control sources in the
 * list box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelriNor.Model;
using BelriNor.ViewModel.Pages;

namespace BelriNor.View.Pages
{
	public partial class HLGMultiMonitorTabPage : Page
	{
		public HLGMultiMonitorTabPage()
		{
			InitializeComponent();
		}

		private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}

		/// <summary>
		/// 受光波形グラフの選択をビューモデルに渡す
		/// </summary>
		private void LightReceivingWaveform_Click(object sender, RoutedEventArgs e)
		{
			((HLGMultiMonitorTabPageVm)DataContext).SelectedGraphType = GraphTypes.Wave;
		}

		/// <summary>
		/// 計測値グラフの選択をビューモデルに渡す
		/// </summary>
		private void MeasuredValue_Click(object sender, RoutedEventArgs e)
		{
			((HLGMultiMonitorTabPageVm)DataContext).SelectedGraphType = GraphTypes.Measured;
		}

		/// <summary>
		/// ドロップされたHL-G2コントローラーをビューモデルに渡す(他のデバイスは受け付けない)
		/// </summary>
		private void ListBox_Drop(object sender, DragEventArgs e)
		{
			// Only drags carrying an HLGController run ItemDropCommand, which gets the whole
			// DragEventArgs; other payloads are ignored.
			if (e.Data.GetDataPresent(typeof(HLGController)))
			{
				((HLGMultiMonitorTabPageVm)DataContext).ItemDropCommand.Execute(e);
			}
		}

		/// <summary>
		/// Ctrl-ZoneSetバインドのせいで右クリックが発生しているので止める
		/// </summary>
		private void ListBoxPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			Control control = e.Source as Control;

			// Handling the press in the preview phase stops it reaching the list box; presses from
			// non-Control sources still pass through.
			if (control != null)
			{
				e.Handled = true;
			}
		}
	}
}
