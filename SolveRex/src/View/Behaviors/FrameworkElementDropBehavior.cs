/*
 * Makes an element a drop target while it is loaded. Each DragOver reports Copy for file-list
 * data, which is what FrameworkElementDragBehavior sends for IFileDrop contexts, and Move for
 * anything else. Marking the event handled keeps that drag behavior's no-drop handler on the scope
 * from overriding the effect. No Drop handler is added here, so the effect only changes the cursor
 * feedback.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace SolveRex.View.Behaviors
{
    public class FrameworkElementDropBehavior : Behavior<FrameworkElement>
    {
        #region [DropBehavior 初期設定]
        /// <summary>
        /// bindされた時に呼ばれる
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
            AssociatedObject.Unloaded += AssociatedObject_Unloaded;
        }

        /// <summary>
        /// オブジェクトが Visual ツリーに組み込まれたときに実行されます。
        /// </summary>
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // AllowDrop must be true for drag events to be raised on the element; it is not reset
            // on Unloaded.
            AssociatedObject.AllowDrop = true;
            AssociatedObject.AddHandler(UIElement.DragOverEvent, new DragEventHandler(AssociatedObject_DragOver));
        }

        /// <summary>
        /// オブジェクトが Visual ツリーから切断されたときに実行されます。
        /// </summary>
        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.RemoveHandler(UIElement.DragOverEvent, new DragEventHandler(AssociatedObject_DragOver));
        }

        /// <summary>
        /// AssociatedObject 要素がドロップ先になっているときに、ドロップ効果を設定する
        /// </summary>
        private void AssociatedObject_DragOver(object sender, DragEventArgs e)
        {
            // The check looks only at whether a file list is present: a data object that also
            // carries other formats still gets Copy.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // ファイルのドロップの場合「Copy」
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.Move;
            }
            e.Handled = true;
        }
        #endregion
    }
}
