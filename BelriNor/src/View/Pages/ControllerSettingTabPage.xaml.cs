#region

using System.Windows;
using System.Windows.Controls;
using BelriNor.ViewModel.Pages;

#endregion

namespace BelriNor.View.Pages
{
    /// <summary>
    ///     ControllerSettingTabPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ControllerSettingTabPage
    {
        #region 생성자

        public ControllerSettingTabPage()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustPropGridSize();
        }

        private void Page_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AdjustPropGridSize();
        }

        /// <summary>
        /// Sets the left property column to half of the panel width in pixels, minus 2 for the
        /// border. Example: a panel 402 wide gives a 200 pixel column. Does nothing until the
        /// DataContext is a ControllerSettingTabPageVm, which is why it also runs on DataContext
        /// change.
        /// </summary>
        private void AdjustPropGridSize()
        {
            if (DataContext is ControllerSettingTabPageVm)
            {
                // 그리드에다가 center align해서 넣음. 그리드의 레이아웃 변경시 propsstack의 column width도 변경되어서 처리가 꼬임
                // 따라서, 직접 넓이 변경
                double dX = System.Math.Max(0.0, propStack.ActualWidth - 2.0);

                ((ControllerSettingTabPageVm) DataContext).GridColWidthLeft =
                    new GridLength(dX*0.5, GridUnitType.Pixel);
            }
        }

        #endregion
    }
}
