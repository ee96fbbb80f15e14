/*
 * Code-behind for a WPF page whose constructor builds the XAML-defined layout; resizing runs no
 * code here.
 */
#region

using System.Windows;
using System.Windows.Controls;
using BelriNor.ViewModel.Pages;

#endregion

namespace BelriNor.View.Pages
{
    /// <summary>
    ///     ControllerMonitorTabPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ControllerMonitorTabPage
    {
        #region 생성자

        public ControllerMonitorTabPage()
        {
            // Must run first so the named elements and event hookups declared in the markup exist.
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        #endregion
    }
}
