/*
 * Reorders an ItemsControl's items when data is dropped on it. The dropped item is removed from
 * its current place and reinserted at the position of the item under the pointer, or appended when
 * the pointer is over no item. All list access goes through Operate. Operate uses the bound
 * ItemsSource when it is an IList, falls back to late binding for other sources, and uses the
 * control's own Items collection when nothing is bound. The protected helpers each pass one list
 * operation to Operate.
 */
namespace CommonUI.Utilities.Helpers
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// 拖拽排序帮助.
    /// </summary>
    public class DropSortHelper
    {
        /// <summary>
        /// 排序拖拽数据.
        /// 目前用在由树控件拖拽到列表控件的情况下使用.
        /// </summary>
        /// <param name="e">拖拽的事件参数.</param>
        /// <param name="dropData">拖拽的数据.</param>
        public static void SortDropItem(DragEventArgs e, object dropData)
        {
            if (dropData == null)
            {
                return;
            }

            // Only a drop whose Source is an ItemsControl is handled; other sources are ignored.
            ItemsControl dropTarget = e.Source as ItemsControl;
            if (dropTarget != null)
            {
                List<object> dragDataList = new List<object>() { dropData };
                // OriginalSource is the innermost element hit, such as text inside a row; mapping
                // it to its container yields the data of the item under the pointer, or null over
                // empty space.
                object dropData2 = GetItemData(dropTarget, e.OriginalSource as DependencyObject);
                SortDropItem(GetItemIndex(dropTarget, dropData2), dropTarget, dragDataList);
            }
        }

        /// <summary>
        /// Get Drag item data.
        /// </summary>
        /// <param name="itemsControl">Target itemsControl.</param>
        /// <param name="item">Dragged item.</param>
        /// <returns>Item data.</returns>
        protected static object GetItemData(ItemsControl itemsControl, DependencyObject item)
        {
            object result = null;
            if ((itemsControl != null) && (item != null))
            {
                // ContainerFromElement walks up from the element to the item container holding it
                // and returns null if the element is not inside one of this control's items.
                FrameworkElement itemContainer = itemsControl.ContainerFromElement(item) as FrameworkElement;
                if (itemContainer != null)
                {
                    result = itemContainer.DataContext;
                }
            }

            return result;
        }

        /// <summary>
        /// Get item index at specified item control.
        /// </summary>
        /// <param name="itemsControl">Win items control.</param>
        /// <param name="item">Item.</param>
        /// <returns>Item Index.</returns>
        protected static int? GetItemIndex(ItemsControl itemsControl, object item)
        {
            return Operate<int?>(itemsControl, item, (o, list) =>
            {
                // Contains is checked first so an absent item gives null rather than IndexOf's -1,
                // and a null drop index later makes SortDropItem append.
                if (!list.Contains(o))
                {
                    return default(int?);
                }

                return list.IndexOf(o);
            });
        }

        /// <summary>
        /// Add item to <see cref="ItemsControl"/>.
        /// </summary>
        /// <param name="itemsControl">WPF <see cref="ItemsControl"/> type.</param>
        /// <param name="data">Item data.</param>
        protected static void AddItem(ItemsControl itemsControl, object data)
        {
            Operate(itemsControl, data, (o, list) =>
            {
                return list.Add(o);
            });
        }

        /// <summary>
        /// Insert item at <see cref="ItemsControl"/>.
        /// </summary>
        /// <param name="itemsControl">WPF <see cref="ItemsControl"/> type.</param>
        /// <param name="index">Index.</param>
        /// <param name="data">Data.</param>
        protected static void InsertItem(ItemsControl itemsControl, int index, object data)
        {
            Operate(itemsControl, data, (o, list) =>
            {
                list.Insert(index, o);
            });
        }

        /// <summary>
        /// Remove item at <see cref="ItemsControl"/>.
        /// </summary>
        /// <param name="itemsControl">WPF <see cref="ItemsControl"/> type.</param>
        /// <param name="data">Data.</param>
        protected static void RemoveItem(ItemsControl itemsControl, object data)
        {
            Operate(itemsControl, data, (o, list) =>
            {
                list.Remove(o);
            });
        }

        /// <summary>
        /// Operate specified data to itemsControl.
        /// </summary>
        /// <param name="itemsControl">WPF <see cref="ItemsControl"/> type.</param>
        /// <param name="data">Data.</param>
        /// <param name="operation">Operation.</param>
        protected static void Operate(ItemsControl itemsControl, object data, System.Action<object, IList> operation)
        {
            if (itemsControl.ItemsSource != null)
            {
                // Bound collections are changed at the source, because Items is read-only while
                // ItemsSource is set.
                var list = itemsControl.ItemsSource as IList;
                if (list != null)
                {
                    operation(data, list);
                    return;
                }

                try
                {
                    // For a non-IList source, dynamic dispatch tries to convert it to IList at
                    // call time; if that binding fails, the exception is swallowed and nothing is
                    // changed.
                    dynamic listProper = itemsControl.ItemsSource;
                    operation(data, listProper);
                }
                catch (System.MissingMethodException)
                {
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                {
                }
            }
            else
            {
                // Unbound controls keep their items in Items, which accepts changes directly.
                operation(data, itemsControl.Items);
            }
        }

        /// <summary>
        /// Operate specified data to itemsControl.
        /// </summary>
        /// <typeparam name="T">Return Type.</typeparam>
        /// <param name="itemsControl">WPF <see cref="ItemsControl"/> type.</param>
        /// <param name="data">Data.</param>
        /// <param name="operation">Operation.</param>
        /// <returns>Result.</returns>
        protected static T Operate<T>(ItemsControl itemsControl, object data, System.Func<object, IList, T> operation)
        {
            if (itemsControl.ItemsSource != null)
            {
                var list = itemsControl.ItemsSource as IList;
                if (list != null)
                {
                    return operation(data, list);
                }

                try
                {
                    dynamic listProper = itemsControl.ItemsSource;
                    return operation(data, listProper);
                }
                catch (System.MissingMethodException)
                {
                    // The failure returns default(T), which is null for int?, so GetItemIndex
                    // reports no index.
                    return default(T);
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                {
                    return default(T);
                }
            }
            else
            {
                return operation(data, itemsControl.Items);
            }
        }

        private static void SortDropItem(int? dropItemIndex, ItemsControl itemsControl, IList<object> dragItems)
        {
            // sortOffset counts items inserted at or before the drop position so that several
            // dragged items land one after another in order; with a single item it stays 0.
            int sortOffset = 0;
            foreach (object dragItem in dragItems)
            {
                // The old index is read before removal because it decides the direction; if the
                // item was not in the list it is null, the comparison below is false, and the item
                // goes in at the drop index.
                int? dragItemIndex = GetItemIndex(itemsControl, dragItem);
                RemoveItem(itemsControl, dragItem);

                if (dropItemIndex != null)
                {
                    int? insertedIndex = dropItemIndex;

                    // 当拖拽的数据大于drop的数据的时候.
                    if (dropItemIndex <= dragItemIndex)
                    {
                        insertedIndex = dropItemIndex + sortOffset;
                        sortOffset++;
                    }

                    InsertItem(itemsControl, insertedIndex.Value, dragItem);
                }
                else
                {
                    AddItem(itemsControl, dragItem);
                }
            }
        }
    }
}
