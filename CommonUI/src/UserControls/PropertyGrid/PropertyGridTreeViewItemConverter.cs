/*
 * Turns a TreeViewItem bound into a converter into its nesting depth by counting the TreeViewItem
 * ancestors above it in the visual tree, with top-level items giving 0. Any other input logs an
 * assertion and yields null, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

using AldaTia.Logs;

namespace CommonUI.UserControls.PropertyGrid
{
	using System.Windows.Controls;

	public class TreeLevelConverter : IValueConverter
	{
		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			var item = value as TreeViewItem;
			if (item == null)
			{
				ConetLog.Assert(false, LogTypes.Application, "TreeViewItem以外のvalueが来ることは想定されていない。");
				return null;
			}

			// Example: an item whose parent item sits directly under the TreeView gives 1.
			return item.GetDepth();
		}

		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public static class TreeViewItemExtensions
	{
		public static int GetDepth(this TreeViewItem item)
		{
			TreeViewItem parent;
			// The loop body returns on its first pass, so this acts as a single check: each level
			// up adds one until no parent TreeViewItem remains.
			while ((parent = GetParent(item)) != null)
			{
				return GetDepth(parent) + 1;
			}
			return 0;
		}

		private static TreeViewItem GetParent(TreeViewItem item)
		{
			var parent = VisualTreeHelper.GetParent(item);

			// Climbs past the template's inner visuals until a TreeViewItem or the TreeView
			// itself; an item not under a TreeView stops at a null parent.
			while (parent != null && !(parent is TreeViewItem || parent is TreeView))
			{
				parent = VisualTreeHelper.GetParent(parent);
			}

			return parent as TreeViewItem;
		}
	}
}
