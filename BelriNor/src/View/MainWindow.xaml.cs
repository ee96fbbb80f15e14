/*
 * Main window code-behind. It moves tree selection from mouse press to mouse release, so that a
 * press can instead start dragging a ConetDevice to a monitor list. It reverts the tree when the
 * view model refuses a selection, starts the main page and startup menu after the first render,
 * and asks the view model before closing. The press handler stores pressedItem and dragStartPoint,
 * and the release and move handlers read and clear them.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CommonUI.UserControls.DeviceTree;
using SolveRex.Utilities.Helpers;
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

        /// <summary>
        /// デバイスツリーでマウスを押した位置(ドラッグ開始の判定用)
        /// </summary>
        private Point dragStartPoint;

        /// <summary>
        /// マウスを押したデバイス(ドラッグを始めずに離したら選択する)
        /// </summary>
        private IDeviceTreeItem pressedItem;

        /// <summary>
        /// Casts DataContext on each use; the window expects a MainWindowVm there.
        /// </summary>
        private MainWindowVm Vm => (MainWindowVm)DataContext;

        /// <summary>
        /// 初回表示後にメインページに入り(デバイスがなければ非表示)、起動メニューを表示する
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Unsubscribing makes this a one-time start even if the content renders again.
            ContentRendered -= Window_ContentRendered;
            Vm.CurrentPageVm.EnterPage();
            Vm.ShowStartupDialog();
        }

        private void DeviceTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // 表示中のページが移動を拒否したら、選択を元に戻す
            if (!Vm.SelectDevice(e.NewValue as ConetDevice) && e.OldValue is IDeviceTreeItem oldItem)
            {
                // Reselecting the old item raises this handler again with the old device, and
                // SelectDevice then returns true because that device is still the selected one.
                oldItem.IsSelected = true;
            }
        }

        private void DeviceTree_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Measured relative to the window root (null), the same basis PreviewMouseMove uses
            // for its distance.
            dragStartPoint = e.GetPosition(null);
            // 押した時に選択するとページが切り替わり、ドラッグ先がなくなるため、選択は離した時に行う(展開ボタン、ダブルクリックはそのまま)
            pressedItem = e.ClickCount == 1 && TreeHelper.FindVisualParent<ToggleButton>((DependencyObject)e.OriginalSource) == null
                ? (e.OriginalSource as FrameworkElement)?.DataContext as IDeviceTreeItem : null;
            // Marking the press as handled stops the tree from selecting on press. Double clicks
            // and presses on the expander toggle stay unhandled, so they behave as usual.
            e.Handled = pressedItem != null;
        }

        private void DeviceTree_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Selects only if the release lands on the element bound to the pressed item; a
            // release anywhere else drops the pending selection.
            if (pressedItem != null && (e.OriginalSource as FrameworkElement)?.DataContext == pressedItem)
            {
                pressedItem.IsSelected = true;
                // 選択が通ったら、矢印キーで移れるようにその項目にフォーカスを移す
                if (pressedItem.IsSelected)
                {
                    // IsSelected is read back because the selection handler may have put the
                    // selection back on the previous item.
                    TreeHelper.FindVisualParent<TreeViewItem>((DependencyObject)e.OriginalSource)?.Focus();
                }
            }
            // Cleared on every release, so an old press never causes a selection later.
            pressedItem = null;
        }

        /// <summary>
        /// デバイスをツリーから監視画面のリストへドラッグする(ドロップ先はデバイスの型でデータを取り出す)
        /// </summary>
        private void DeviceTree_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var distance = e.GetPosition(null) - dragStartPoint;
            // Returns unless the button is down and the pointer has moved at least the system drag
            // distance on one axis; passing the threshold on either axis is enough.
            if (e.LeftButton != MouseButtonState.Pressed
                || (Math.Abs(distance.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(distance.Y) < SystemParameters.MinimumVerticalDragDistance))
            {
                return;
            }

            if ((e.OriginalSource as FrameworkElement)?.DataContext is ConetDevice device)
            {
                // Clearing the pending press stops the release after the drag from also selecting
                // the dragged item.
                pressedItem = null;
                // DoDragDrop blocks until the drop ends. The data object is the device itself,
                // offered for copy only.
                DragDrop.DoDragDrop((DependencyObject)sender, device, DragDropEffects.Copy);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Exit refuses when the page will not leave or the user keeps unsaved edits, and that
            // cancels the close.
            e.Cancel = !Vm.Exit();
            // 閉じるのを拒否されたら、言語変更の再起動も取り消す
            App.RestartAfterExit &= !e.Cancel;
        }
    }
}
