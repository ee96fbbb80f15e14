/*
 * Builds the IO-Link device setting page from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;


namespace BelriNor.View.Pages
{
	public partial class IOLinkDeviceSettingTabPage : Page
	{
		public IOLinkDeviceSettingTabPage()
		{
			InitializeComponent();
		}
	}
}
