/*
 * A ListBox that copies its selection into a bindable list, runs a command on every selection
 * change, and turns the mouse wheel into horizontal paging. On each SelectionChanged the bound
 * SelectedItemsList is cleared and refilled from SelectedItems, then SelectedItemChangedCommand
 * runs with a null parameter. The wheel handler looks for a ScrollViewer as the child of the
 * template's first visual child, a Border, and pages left on wheel up and right on wheel down.
 */
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SolveRex.ViewModel;

namespace SolveRex.CustomControls
{
    public class CustomListBox : ListBox
    {
        /// <summary>
        /// 選択された項目のリストBindableプロパティ
        /// </summary>
        public static readonly DependencyProperty SelectedItemsListProperty =
            DependencyProperty.Register(
            "SelectedItemsList",
            typeof(IList),
            typeof(CustomListBox),
            new PropertyMetadata(null));
        /// <summary>
        /// 選択された項目のリスト
        /// </summary>
        public IList SelectedItemsList
        {
            get { return (IList)GetValue(SelectedItemsListProperty); }
            set { SetValue(SelectedItemsListProperty, value); }
        }

        /// <summary>
        /// 選択が変わった時に発生するDelegateCommand
        /// </summary>
        public static readonly DependencyProperty SelectedItemChangedCommandProperty = DependencyProperty.Register(
            "SelectedItemChangedCommand",
            typeof(DelegateCommand),
            typeof(CustomListBox),
            new PropertyMetadata(null));

        /// <summary>
        /// 選択が変わった時に発生するDelegateCommand
        /// </summary>
        public DelegateCommand SelectedItemChangedCommand
        {
            get { return (DelegateCommand)GetValue(SelectedItemChangedCommandProperty); }
            set { SetValue(SelectedItemChangedCommandProperty, value); }
        }

        public CustomListBox()
        {
            this.SelectionChanged += this.CustomListBox_SelectionChanged;
            this.PreviewMouseWheel += this.CustomListBox_PreviewMouseWheel;
        }

        /// <summary>
        /// 選択が変わった時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CustomListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The bound list is changed in place rather than replaced, so the source keeps the
            // same instance; it has to be a writable IList, and a null list is skipped.
            if (this.SelectedItemsList != null)
            {
                this.SelectedItemsList.Clear();
                foreach (var item in this.SelectedItems)
                    this.SelectedItemsList.Add(item);
            }
            // Runs even when no list is bound; the command always gets null, so it has to read the
            // selection from elsewhere, such as the list filled above.
            this.SelectedItemChangedCommand?.Execute(null);
        }

        /// <summary>
        /// マウスホイールイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CustomListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Expects the template's first visual child to be a Border whose Child is the
            // ScrollViewer; with any other structure the pattern match fails and nothing is
            // scrolled.
            var border = VisualTreeHelper.GetChild(this, 0) as Border;
            if (border?.Child is ScrollViewer scrollViewer)
            {
                // A positive Delta means the wheel turned away from the user; each notch pages one
                // viewport width left or right.
                if (e.Delta > 0)
                    scrollViewer.PageLeft();
                else
                    scrollViewer.PageRight();
            }
        }
    }
}
