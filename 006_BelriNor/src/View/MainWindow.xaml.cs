using System;
using System.ComponentModel;
using System.Windows;
using CommonUI.UserControls.DeviceTree;
using BelriNor.Model;
using BelriNor.ViewModel;

namespace BelriNor.View
{
    /// <summary>
    /// メイン画面
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private MainWindowVm Vm => (MainWindowVm)DataContext;

        /// <summary>
        /// 初回表示後に起動メニューを表示する
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            ContentRendered -= Window_ContentRendered;
            Vm.ShowStartupDialog();
        }

        private void DeviceTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // 表示中のページが移動を拒否したら、選択を元に戻す
            if (!Vm.SelectDevice(e.NewValue as ConetDevice) && e.OldValue is IDeviceTreeItem oldItem)
            {
                oldItem.IsSelected = true;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = !Vm.Exit();
        }
    }
}
