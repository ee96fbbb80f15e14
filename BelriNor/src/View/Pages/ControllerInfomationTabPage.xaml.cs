/*
 * Controller information tab page; its code does nothing beyond loading its XAML.
 */
using System.Windows.Controls;

namespace BelriNor.View.Pages
{
	public partial class ControllerInfomationTabPage : Page
	{
		public ControllerInfomationTabPage()
		{
			InitializeComponent();
		}
	}
}
