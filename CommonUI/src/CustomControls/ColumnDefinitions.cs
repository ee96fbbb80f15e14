namespace CommonUI.CustomControls
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// 列属性定义。
    /// </summary>
    public class ColumnDefinitions : Collection<ColumnDefinition>
    {
        /// <summary>
        /// 附加属性 Source 的定义。
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.RegisterAttached("Source", typeof(ColumnDefinitions), typeof(ColumnDefinitions), new PropertyMetadata(null, OnColumnDefinitionsChanged));

        /// <summary>
        /// 设置附加属性 Source 的 值。
        /// </summary>
        public static void SetSource(Grid element, ColumnDefinitions value)
        {
            element.SetValue(SourceProperty, value);
        }
        /// <summary>
        /// 获取附加属性 Source 的 值。
        /// </summary>
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        [AttachedPropertyBrowsableForType(typeof(Grid))]
        public static ColumnDefinitions GetSource(Grid element)
        {
            return (ColumnDefinitions)element.GetValue(SourceProperty);
        }

        private static void OnColumnDefinitionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Grid grid = d as Grid;
            if (grid != null)
            {
                // Existing columns are always cleared first, so a new Source replaces the old
                // columns rather than adding to them. A null Source leaves the grid with no
                // columns.
                grid.ColumnDefinitions.Clear();
                ColumnDefinitions columns = (ColumnDefinitions)e.NewValue;
                if (columns == null)
                {
                    return;
                }
                // Copies of the ColumnDefinition instances are added, so the same Source can be
                // shared by several grids.
                foreach (ColumnDefinition column in columns)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = column.Width, MinWidth = column.MinWidth, MaxWidth = column.MaxWidth, SharedSizeGroup = column.SharedSizeGroup });
                }
            }
        }
    }
}
