/*
 * Tree view that records which data items are expanded and which one is selected, and later
 * re-expands and re-selects items with the same keys. Because matching is by key, different item
 * instances that carry the saved keys are restored. SaveTreeState must run before LoadTreeState;
 * both walk the generated TreeViewItem containers recursively and find each item's children by
 * reading the property named in the item template's ItemsSource binding. GetHierarchy returns the
 * header chain from the root down to a given container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SolveRex.Utilities.Helpers;

namespace SolveRex.CustomControls {
   /// <summary>
   /// ツリーのHierarchicalDataTemplateで利用するアイテムが実装するインターフェース
   /// </summary>
   public interface ICustomTreeItem {
      /// <summary>
      /// ItemsSourceで設定したコレクションのプロパティ名
      /// </summary>
      string PropertyName { get; }
      /// <summary>
      /// ツリーのアイテムを識別するキー
      /// </summary>
      Guid Key { get; }
   }

   /// <summary>
   /// ツリー
   /// </summary>
   public class CustomTreeView : TreeView {
      /// <summary>
      /// Data items expanded at the last save; null until SaveTreeState runs, which LoadTreeState
      /// checks.
      /// </summary>
      List<ICustomTreeItem> expandedTreeItems;

      /// <summary>
      /// 選択中のツリー
      /// </summary>
      ICustomTreeItem selectedTreeItem;

      public void SaveTreeState() {
         if(this.ItemsSource == null) {
            throw new InvalidOperationException("ItemsSourceがNULLの状態で、この処理は実行できません。");
         }

         expandedTreeItems = new List<ICustomTreeItem>();
         // Containers exist only for generated items; a missing one comes back null and Save skips
         // it.
         foreach(object treeItem in this.ItemsSource) {
            if(!(treeItem is ICustomTreeItem)) {
               throw new InvalidOperationException($"ItemsSourceには{typeof(ICustomTreeItem).Name}を実装したクラスのコレクションを設定する必要があります。");
            }

            TreeViewItem tvItem = this.ItemContainerGenerator.ContainerFromItem(treeItem) as TreeViewItem;
            Save(tvItem);
         }
      }

      public void LoadTreeState() {
         if(expandedTreeItems == null) {
            throw new InvalidOperationException("SaveExpansionState()を呼び出す前にこの処理は実行できません。");
         }

         // The foreach casts each item to ICustomTreeItem, so an item that does not implement it
         // throws InvalidCastException before the null check; a null entry throws the
         // InvalidOperationException.
         foreach(ICustomTreeItem treeItem in this.ItemsSource) {
            if(treeItem == null) {
               throw new InvalidOperationException($"ItemsSourceには{typeof(ICustomTreeItem).Name}を実装したクラスのコレクションを設定する必要があります。");
            }

            TreeViewItem tvItem = this.ItemContainerGenerator.ContainerFromItem(treeItem) as TreeViewItem;
            Load(tvItem);
         }
      }

      public List<T> GetHierarchy<T>(TreeViewItem tvItem) {
         if(!(tvItem.Header is T)) {
            throw new InvalidOperationException("ItemsSourceに設定されているクラスと異なります。");
         }

         List<T> result = new List<T>();

         T header = (T)tvItem.Header;

         // Recursing through enclosing TreeViewItems puts ancestors first, so Root > Child > Leaf
         // yields [Root, Child, Leaf]; every level's Header must be a T or the call throws.
         var parentTreeViewItem = TreeHelper.FindVisualParent<TreeViewItem>(tvItem);
         if(parentTreeViewItem != null) {
            var children = GetHierarchy<T>(parentTreeViewItem);
            result.AddRange(children);
         }
         result.Add(header);
         return result;
      }

      private void Save(TreeViewItem tvItem) {
         if(tvItem != null) {
            // Children are visited only under expanded items, so a selection inside a collapsed
            // branch is not recorded; selectedTreeItem is overwritten only when a selected
            // container is found.
            if(tvItem.IsExpanded) {
               expandedTreeItems.Add(tvItem.DataContext as ICustomTreeItem);
               var properties = GetHierarchicalProperty(tvItem);
               if(properties == null) {
                  return;
               }

               foreach(object childItem in properties) {
                  TreeViewItem childTVItem = tvItem.ItemContainerGenerator.ContainerFromItem(childItem) as TreeViewItem;
                  Save(childTVItem);
               }
            }

            if(tvItem.IsSelected) {
               this.selectedTreeItem = tvItem.DataContext as ICustomTreeItem;
            }
         }
      }

      private void Load(TreeViewItem tvItem) {
         if(tvItem != null) {
            // Matching is by Key rather than by reference; a DataContext that is not
            // ICustomTreeItem throws here.
            if(this.selectedTreeItem != null && this.selectedTreeItem.Key == ((ICustomTreeItem)tvItem.DataContext).Key) {
               tvItem.IsSelected = true;
            }
            if(expandedTreeItems.Exists(w => w.Key == ((ICustomTreeItem)tvItem.DataContext).Key)) {
               tvItem.IsExpanded = true;
            } else {
               // A node not saved as expanded keeps its children untouched.
               return;
            }

            var properties = GetHierarchicalProperty(tvItem);
            if(properties == null) {
               return;
            }

            foreach(object child in properties) {
               //If the ItemContainerGenerator is already done with the containers, call Load recursively:
               if(tvItem.ItemContainerGenerator.Status ==
                           System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) {
                  TreeViewItem itm = tvItem.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                  Load(itm);
               }

               /*If the ItemContainerGenerator is still busy, subscribe to its StatusChanged event, 
                   * which is triggered when the ItemContainerGenerator generation status changes:                
                   * */

               else {
                  // Each handler removes itself once the containers are generated, so Load runs
                  // only once for this child.
                  EventHandler handler = null;
                  handler = delegate {
                     if(tvItem.ItemContainerGenerator.Status ==
                           System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) {
                        tvItem.ItemContainerGenerator.StatusChanged -= handler;
                        TreeViewItem itm = tvItem.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                        Load(itm);
                     }
                  };
                  tvItem.ItemContainerGenerator.StatusChanged += handler;
               }
            }
         }
      }

      /// <summary>
      /// Uses the tree's ItemTemplate for every level and treats the binding path as a single
      /// property name on the item's own type. Returns null when the template is not hierarchical
      /// or its ItemsSource is not a Binding.
      /// </summary>
      private IEnumerable GetHierarchicalProperty(TreeViewItem tvItem) {
         var hTemp = this.ItemTemplate as HierarchicalDataTemplate;
         if(hTemp == null) {
            return null;
         }

         Binding hBind = hTemp.ItemsSource as Binding;
         if(hBind == null) {
            return null;
         }

         return tvItem.DataContext.GetType().GetProperty(hBind.Path.Path).GetValue(tvItem.DataContext, null) as IEnumerable;
      }
   }
}
