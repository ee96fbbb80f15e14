/*
 * Lets the user reorder a WPF items control by dropping a device-tree item onto one of its rows.
 * On drop, the IDeviceTreeItem is read from the drag payload and the row under the pointer is
 * resolved to its data item and index. SortDropItem then removes the dragged item and reinserts it
 * there. Every list edit goes through Operate, which picks the collection that backs the control.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using AldaTia;
using CommonUI.UserControls.DeviceTree;
using BelriNor.ViewModel.Pages;
using System.Runtime.CompilerServices;

#endregion

namespace BelriNor.View.Pages
{
    /// <summary>
    ///     MultiMonitorTabPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MultiMonitorTabPage
    {
        #region 생성자

        public MultiMonitorTabPage()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods - 드래그 앤 드랍

        /// <summary>
        /// Data item under the last mouse press or touch; it is cleared after a successful drop.
        /// </summary>
        private object dragData;

        private void ListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ItemsControl itemsControl = sender as ItemsControl;
            // The hit element can be any visual inside a row; GetItemData resolves it to that
            // row's data item, or null outside every row.
            FrameworkElement originalSource = e.OriginalSource as FrameworkElement;

            if (itemsControl == null || originalSource == null)
                return;

            // originalSource를 ListViewItem으로 캐스팅하지 않음
            dragData = GetItemData(itemsControl, originalSource);
        }

        private void ListBox_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            ItemsControl itemsControl = sender as ItemsControl;
            FrameworkElement source = e.OriginalSource as FrameworkElement;

            if (itemsControl == null || source == null)
                return;

            dragData = GetItemData(itemsControl, source);
        }

        /// <summary>
        /// Returns early unless the payload holds an IDeviceTreeItem and the drop lands on a row,
        /// so dropping on empty space changes nothing.
        /// </summary>
        private void ListBox_Drop(object sender, DragEventArgs e)
        {
            ItemsControl itemsControl = sender as ItemsControl;
            if (itemsControl != null)
            {
                // 드래그한 항목의 장치 정보를 가져옴
                IDeviceTreeItem dragDataDevice = e.Data.GetData(typeof(IDeviceTreeItem)) as IDeviceTreeItem;

                // 드랍한 곳의 텍스트 정보를 가져옴
                object dropItemData = GetItemData(itemsControl, e.OriginalSource as DependencyObject);

                // 드러당하면 View에 Drag된 항목의 index를 넘겨주고 View에서 이동된 항목에 대한 값을 변경해줌 
                if (dropItemData == null || dragDataDevice == null)
                    return;

                var dragDataList = new List<object>();
                dragDataList.Add(dragDataDevice);
                SortDropItem(GetItemIndex(itemsControl, dropItemData), itemsControl, dragDataList);
                dragData = null;
            }
        }

        /// <summary>
        /// Removes each dragged item, then reinserts it before the drop target, or appends it when
        /// the target index is null. Example: in [A,B,C,D], dragging A (0) onto C (2) gives [B,C,D]
        /// after removal; 2 &gt; 0, so A is inserted at 1, giving [B,A,C,D].
        /// </summary>
        private void SortDropItem(int? dropItemIndex, ItemsControl itemsControl, List<object> dragDatas)
        {
            int? insertIndex;
            int c = 0;
            foreach (var dragData in dragDatas)
            {
                var dragIndex = GetItemIndex(itemsControl, dragData);

                RemoveItem(itemsControl, dragData);

                if (dropItemIndex != null)
                {
                    insertIndex = dropItemIndex;
                    // Removing an item that sat above the target shifts the target up by one,
                    // hence the minus one. Dragging D (3) onto B (1) takes the other branch and
                    // inserts at 1, giving [A,D,B,C]. An item not yet in the list has a null
                    // dragIndex, so the comparison is false and it goes in at the target index.
                    if (insertIndex > dragIndex)
                        insertIndex = insertIndex - 1;
                    else
                    {
                        // c offsets later items from the same drag so that they follow one another
                        // instead of all taking the same slot.
                        insertIndex = insertIndex + c;
                        c++;
                    }
                    InsertItem(itemsControl, insertIndex.Value, dragData);
                }
                else
                    AddItem(itemsControl, dragData);
            }
        }

        private object GetItemData(ItemsControl itemsControl, DependencyObject item)
        {
            object data = null;

            if (itemsControl != null && item != null)
            {
                // ContainerFromElement climbs from the hit element to its item container, whose
                // DataContext is the bound item.
                FrameworkElement element = itemsControl.ContainerFromElement(item) as FrameworkElement;
                if (element != null)
                {
                    data = element.DataContext;
                    return data;
                }
            }

            return data;
        }

        private int? GetItemIndex(ItemsControl itemsControl, object item)
        {
            return Operate(itemsControl, item, (o, list) =>
            {
                // Contains is checked first because IndexOf gives -1 for a missing item, and
                // callers treat null as "not in the list".
                if (!list.Contains(o)) return (int?)null;
                return list.IndexOf(o);
            });
        }

        private void AddItem(ItemsControl itemsControl, object data)
        {
            Operate(itemsControl, data, (o, list) => list.Add(o));
        }

        private void InsertItem(ItemsControl itemsControl, int index, object data)
        {
            Operate(itemsControl, data, (o, list) => list.Insert(index, o));
        }

        private void RemoveItem(ItemsControl itemsControl, object data)
        {
            Operate(itemsControl, data, (o, list) => list.Remove(o));
        }

        /// <summary>
        /// Applies an edit to ItemsSource when it is an IList, to ItemsSource through dynamic
        /// binding otherwise, or to Items when no source is set.
        /// </summary>
        private void Operate(ItemsControl itemsControl, object data, Action<object, IList> operation)
        {
            if (itemsControl.ItemsSource != null)
            {
                IList list;
                if ((list = itemsControl.ItemsSource as IList) != null)
                {
                    operation(data, list);
                }
                else
                {
                    try
                    {
                        // The delegate expects an IList, so the dynamic value is converted at run
                        // time; if that fails, the exception is swallowed and the collection stays
                        // unchanged.
                        dynamic dynamicCollectionView = itemsControl.ItemsSource;
                        operation(data, dynamicCollectionView);
                    }
                    catch (MissingMethodException e) { }
                    catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException eb) { }
                }
            }
            else
            {
                // The "Items" property is readonly, so this code only works with a collection created in Xaml or explicitly added in code behind
                operation(data, itemsControl.Items);
            }
        }

        /// <summary>
        /// Uses the same routing but returns the operation's result, with default(T) when dynamic
        /// binding fails; for int? that default is null.
        /// </summary>
        private T Operate<T>(ItemsControl itemsControl, object data, Func<object, IList, T> operation)
        {
            IList list;
            T result;
            if (itemsControl.ItemsSource != null)
            {
                if ((list = itemsControl.ItemsSource as IList) != null)
                {
                    return operation(data, list);
                }
                else
                {
                    try
                    {
                        dynamic dynamicCollectionView = itemsControl.ItemsSource;
                        result = operation(data, dynamicCollectionView);
                    }
                    catch (MissingMethodException e) {
                        result = default(T);
                    }
                    catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException eb) {
                        result = default(T);
                    }
                }
            }
            else
            {
                // The "Items" property is readonly, so this code only works with a collection created in Xaml or explicitly added in code behind
                return operation(data, itemsControl.Items);
            }
            return result;
        }
        #endregion
    }
}
