/*
 * Picks a context menu entry's style by the entry's type. A MenuItem or Separator gets a resource
 * looked up through the container, and anything else gets no style.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SolveRex
{
    public class ContextMenuItemStyleSelector : StyleSelector
    {
        public override System.Windows.Style SelectStyle(object item, System.Windows.DependencyObject container)
        {
            System.Windows.FrameworkElement f = container as System.Windows.FrameworkElement;
			if (f != null && item != null)
			{
                if (item is MenuItem)
                {
                    return f.FindResource("SolriroContextMenuItem") as System.Windows.Style;
                }
                else if (item is Separator)
                {
                    return f.FindResource("SolriroContextMenuSeparator") as System.Windows.Style;
                }
			}
			// Null also comes back when the container isn't a FrameworkElement or the item is
			// null.
			return null;
        }
    }
}
