using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelriNor.View.Pages
{
	public partial class HLGMultiMonitorTabPage : Page
	{
		/// <summary>
		/// Code-behind holds only event handlers; the logic is left to the bound view model.
		/// </summary>
		public HLGMultiMonitorTabPage()
		{
			InitializeComponent();
		}

		private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}

		/// <summary>
		/// Ctrl-ZoneSetバインドのせいで右クリックが発生しているので止める
		/// </summary>
		private void ListBoxPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Only right-presses whose source is a Control are swallowed here, so presses that
			// come from plain elements still reach the list.
			Control control = e.Source as Control;

			if (control != null)
			{
				e.Handled = true;
			}
		}
	}
}
