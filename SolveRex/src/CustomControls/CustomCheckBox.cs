/*
 * A parent check box that mirrors and drives a bindable collection of child check boxes. Assigning
 * the collection subscribes to its CollectionChanged and to each child's Checked, Unchecked and
 * IsVisibleChanged; each of those events recomputes the parent from the visible children: checked
 * when all are checked, unchecked when none are visible or none are checked, indeterminate
 * otherwise. Clicking the parent pushes the new state down to every child, detaching the matching
 * handler around each set so the loop does not recompute the parent once per child.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SolveRex.CustomControls
{
    public class CustomCheckBox : CheckBox
    {
        /// <summary>
        /// 依存先CheckBoxItemsSource
        /// </summary>
        public static readonly DependencyProperty ChildrenItemsSourceProperty = DependencyProperty.Register(
            "ChildrenItemsSource",
            typeof(ObservableCollection<CheckBox>),
            typeof(CustomCheckBox),
            new PropertyMetadata(null, ChildrenItemsSourcePropertyChanged));
        /// <summary>
        /// 依存先CheckBoxItemsSource
        /// </summary>
        public ObservableCollection<CheckBox> ChildrenItemsSource
        {
            get { return (ObservableCollection<CheckBox>)GetValue(ChildrenItemsSourceProperty); }
            set { SetValue(ChildrenItemsSourceProperty, value); }
        }

        /// <summary>
        /// The state before the click decides the direction: a parent that was checked unchecks
        /// every child; a parent that was unchecked or indeterminate checks every child and ends
        /// checked. The loops enumerate ChildrenItemsSource directly, so they expect it to be set.
        /// </summary>
        protected override void OnClick()
        {
            // 現在のIsChecked情報
            var oldChecked = IsChecked;

            // base.OnClick toggles IsChecked, so the old value has to be captured first. From the
            // indeterminate state the base toggle yields false, which is why the else branch
            // forces the parent back to true after checking the children.
            base.OnClick();

            if (oldChecked == true)
            {
                foreach (var item in ChildrenItemsSource)
                {
                    // Only Unchecked is detached, for the duration of the single set; it is
                    // reattached right after, so each child keeps exactly one subscription and the
                    // parent is not recomputed from a half-updated list.
                    item.Unchecked -= this.ChildrenCheckBoxChanged;
                    item.IsChecked = false;
                    item.Unchecked += this.ChildrenCheckBoxChanged;
                }
            }
            else
            {
                foreach (var item in ChildrenItemsSource)
                {
                    // Same pattern with Checked; once every child is true the parent is set to
                    // true explicitly, since after a toggle from null the base leaves it false.
                    item.Checked -= this.ChildrenCheckBoxChanged;
                    item.IsChecked = true;
                    item.Checked += this.ChildrenCheckBoxChanged;
                }
                // 強制上書き
                IsChecked = true;
            }
        }

        /// <summary>
        /// プロパティに変更が入ったら
        /// コレクションが変更されたらイベントをセットする
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void ChildrenItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Runs when the collection instance is replaced. Children of the new collection are
            // unsubscribed before subscribing, so a child that is already hooked ends with exactly
            // one handler of each kind. The parent's state is not recomputed here; it updates on
            // the first child or collection event.
            if (d is CustomCheckBox customCheckBox && customCheckBox != null)
            {
                // 新たにセットされた値があれば子要素にイベントをセットする
                if (customCheckBox.ChildrenItemsSource != null)
                {
                    foreach (var item in customCheckBox.ChildrenItemsSource)
                    {
                        item.Checked -= customCheckBox.ChildrenCheckBoxChanged;
                        item.Unchecked -= customCheckBox.ChildrenCheckBoxChanged;
                        item.IsVisibleChanged -= customCheckBox.CheckBox_IsVisibleChanged;

                        item.Checked += customCheckBox.ChildrenCheckBoxChanged;
                        item.Unchecked += customCheckBox.ChildrenCheckBoxChanged;
                        item.IsVisibleChanged += customCheckBox.CheckBox_IsVisibleChanged;
                    }
                }

                // The old collection is handled after the new one is hooked, so the shared-child
                // check below is what keeps handlers just added to a child in both collections
                // from being removed again.
                if (e.OldValue != null)
                {
                    (e.OldValue as ObservableCollection<CheckBox>).CollectionChanged -= customCheckBox.CheckBoxCollectionChanged;
                    foreach (var item in (ObservableCollection<CheckBox>)e.OldValue)
                    {
                        // Children shared with the new collection keep their handlers.
                        if (customCheckBox.ChildrenItemsSource != null && customCheckBox.ChildrenItemsSource.Contains(item))
                        {
                            continue;
                        }
                        item.Checked -= customCheckBox.ChildrenCheckBoxChanged;
                        item.Unchecked -= customCheckBox.ChildrenCheckBoxChanged;
                        item.IsVisibleChanged -= customCheckBox.CheckBox_IsVisibleChanged;
                    }
                }
                // CollectionChanged moves to the new collection only when one was assigned;
                // setting null just unhooks the old one.
                if (e.NewValue != null)
                {
                    (e.NewValue as ObservableCollection<CheckBox>).CollectionChanged += customCheckBox.CheckBoxCollectionChanged;
                }
            }
        }

        /// <summary>
        /// CheckBoxの一覧が変更されたらイベントをセットする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBoxCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any collection change rehooks every child currently in the list with the
            // remove-then-add pattern, so existing children are not subscribed twice and newly
            // added ones get their handlers, then the parent is recomputed.
            var checkboxList = sender as ObservableCollection<CheckBox>;
            foreach (var item in checkboxList)
            {
                item.Checked -= ChildrenCheckBoxChanged;
                item.Unchecked -= ChildrenCheckBoxChanged;
                item.IsVisibleChanged -= CheckBox_IsVisibleChanged;

                item.Checked += ChildrenCheckBoxChanged;
                item.Unchecked += ChildrenCheckBoxChanged;
                item.IsVisibleChanged += CheckBox_IsVisibleChanged;
            }

            // 強制的に変更通知イベントを発火させる
            SetIsCheckedProperty();
        }

        /// <summary>
        /// CheckBoxのVisibilityが変更されたらイベントをセットする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Recomputes on visibility changes; SetIsCheckedProperty filters children by their own
            // Visibility property.
            SetIsCheckedProperty();
        }

        /// <summary>
        /// 子要素のCheckBoxのIsCheckedが適用された際に呼ばれます。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChildrenCheckBoxChanged(object sender, RoutedEventArgs e)
        {
            SetIsCheckedProperty();
        }

        /// <summary>
        /// IsCheckedプロパティの設定ロジック
        /// 見えてるアイテムのみを対象とした挙動
        /// </summary>
        private void SetIsCheckedProperty()
        {
            // イベントが更新された場合に現在見えてる要素でリスト化しておく
            var visibilityItemList = ChildrenItemsSource.Where(x => x.Visibility == Visibility.Visible).ToList();

            // 見えてる要素が0個ならチェックを全て外す
            if (visibilityItemList.Count == 0)
            {
                // No visible children means nothing to aggregate; for example, with every child
                // Collapsed the parent shows unchecked.
                this.IsChecked = false;
            }
            // 見えてる要素が全てチェックが入っている状態ならチェックを入れる
            else if (visibilityItemList.All(i => i.IsChecked == true))
            {
                this.IsChecked = true;
            }
            // 見えてる要素が全てチェックが入っていないならチェックを全て外す
            else if (visibilityItemList.All(i => i.IsChecked == false))
            {
                this.IsChecked = false;
            }
            // 上記以外は３値(チェックの入ったり入れなかったり)
            else
            {
                // Mixed case: for example visible children true and false give null, the
                // indeterminate state. A child that is itself null also lands here, since it is
                // neither all-true nor all-false.
                this.IsChecked = null;
            }
        }

    }
}
