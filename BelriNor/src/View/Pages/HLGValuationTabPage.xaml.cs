/*
 * Builds the HL-G valuation page from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelriNor.View.Pages
{
	public partial class HLGValuationTabPage : Page
	{
		public HLGValuationTabPage()
		{
			InitializeComponent();
		}
	}
}
