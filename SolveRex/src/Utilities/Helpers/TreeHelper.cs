/*
 * Static visual-tree searches that walk the ancestors or descendants of a node for the first
 * element of a given type, optionally with a given Name. The ancestor search climbs
 * VisualTreeHelper.GetParent and, if that throws, falls back to the logical
 * FrameworkElement.Parent; the named ancestor search repeats the typed search from each hit until
 * the name matches. The descendant searches go depth-first in child order, checking each child
 * before its subtree, and return null on any exception.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace SolveRex.Utilities.Helpers
{
    public class TreeHelper
    {
        /// <summary>
		/// 目的のビジュアル ツリーの先祖を検索
		/// </summary>
		/// <typeparam name="T">2. ビジュアル ツリーの先祖の型を定義します。</typeparam>
        /// <param name="d">ビジュアル ツリーの最初のノード</param>
        /// <returns></returns>
        public static T FindVisualParent<T>(DependencyObject d) where T : DependencyObject
        {
            // Null input, including a null parent passed in by the recursion at the top of the
            // tree, ends the climb with null.
            if (d == null)
            {
                return default(T);
            }

            try
            {
                // For an object that is neither a Visual nor a Visual3D, GetParent throws, which
                // sends control to the catch block.
                DependencyObject parent = VisualTreeHelper.GetParent(d);
                if (parent != null && parent is T)
                {
                    return parent as T;
                }

                T obj = FindVisualParent<T>(parent);
                if (obj != null)
                {

                    return obj;
                }

                return default(T);
            }
            catch
            {
                // Fallback for non-visual nodes: a FrameworkElement continues through its logical
                // parent; any other object, such as a FrameworkContentElement, gives null.
                if (d is FrameworkElement)
                {
                    FrameworkElement frame = (FrameworkElement)d;
                    if (frame.Parent is T)
                    {
                        return frame.Parent as T;
                    }

                    // Recurses from the logical parent, which goes back to the visual walk if that
                    // parent is a Visual.
                    return FindVisualParent<T>(frame.Parent);
                }
                else
                {
                    return default(T);
                }
            }
        }
        /// <summary>
        /// 目的のビジュアル ツリーの先祖を指定の名前で検索
        /// </summary>
        /// <typeparam name="T">2. ビジュアル ツリーの先祖の型を定義します。</typeparam>
        /// <param name="d">ビジュアル ツリーの最初のノード</param>
        /// <param name="name">対象の先祖の名前</param>
        /// <returns></returns>
        public static T FindVisualParent<T>(DependencyObject d, string name) where T : DependencyObject
        {
            DependencyObject target = (DependencyObject)d;
            for (;;)
            {
                // Each pass finds the next ancestor of type T above target; for example, when
                // looking for a Grid named Root, Grids with other names are skipped and the search
                // continues upward from each one.
                DependencyObject parent = (DependencyObject)FindVisualParent<T>(target);
                if (parent == null)
                {
                    return default(T);
                }
                else if (parent is FrameworkElement)
                {
                    if (((FrameworkElement)parent).Name == name)
                    {
                        return parent as T;
                    }
                }
                else
                {
                    // A T that is not a FrameworkElement has no Name to compare, so the search
                    // stops with null instead of climbing past it.
                    return default(T);
                }

                // Continuing from the ancestor just found, not from the original node, is what
                // lets each pass move one T further up.
                target = parent;
            }
        }

        /// <summary>
        /// 目的のビジュアル ツリーの子孫を検索
        /// </summary>
        /// <typeparam name="T">2. ビジュアル ツリーの先祖の型を定義します。</typeparam>
        /// <param name="d">ビジュアル ツリーの最初のノード</param>
        /// <returns></returns>
        public static T FindVisualChild<T>(DependencyObject d) where T : DependencyObject
        {
            if (d == null)
            {
                return default(T);
            }

            try
            {
                // Depth-first: for children A then B, A and its entire subtree are searched before
                // B is looked at.
                int count = VisualTreeHelper.GetChildrenCount(d);

                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(d, i);
                    if (child != null && child is T)
                    {
                        return child as T;
                    }

                    // The first match in a child's subtree wins over every later sibling.
                    T obj = FindVisualChild<T>(child);
                    if (obj != null)
                    {
                        return obj;
                    }
                }

                return default(T);
            }
            catch
            {
                // Any exception, such as GetChildrenCount on a non-visual object, yields null.
                return default(T);
            }
        }

        /// <summary>
        /// 目的のビジュアル ツリーの子孫を指定の名前で検索
        /// </summary>
        /// <typeparam name="T">2. ビジュアル ツリーの先祖の型を定義します。</typeparam>
        /// <param name="d">ビジュアル ツリーの最初のノード</param>
        /// <param name="name">対象の先祖の名前</param>
        /// <returns></returns>
        public static T FindVisualChild<T>(DependencyObject d, string name) where T : DependencyObject
        {
            if (d == null)
            {
                return default(T);
            }

            try
            {
                int count = VisualTreeHelper.GetChildrenCount(d);

                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(d, i);
                    // A child of type T with a different name is not returned, but its subtree is
                    // still searched below.
                    if (child != null && child is T)
                    {
                        if (child is FrameworkElement)
                        {
                            if (((FrameworkElement)child).Name == name)
                            {
                                return child as T;
                            }
                        }
                        else
                        {
                            // A T that is not a FrameworkElement ends the search at this node with
                            // null; a calling level treats that as not found and moves on to its
                            // next child.
                            return default(T);
                        }
                    }

                    // The name is passed down, so every level applies the same type and name test.
                    T obj = FindVisualChild<T>(child, name);
                    if (obj != null)
                    {
                        return obj;
                    }
                }

                return default(T);
            }
            catch
            {
                return default(T);
            }
        }
    }
}
