/*
 * Builds the IO-Link master port setting page from its XAML markup when constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BelriNor.View.Pages
{
	public partial class IOLinkMasterPortSettingTabPage : Page
	{
		public IOLinkMasterPortSettingTabPage()
		{
			InitializeComponent();
		}
	}
}
