/*
 * Builds a menu item that copies the header and icon of a given MenuItem, runs the supplied
 * command with that source item as its command parameter, and carries a bindable IsSelected flag.
 */
namespace SolveRex.CustomControls {
  using System.Windows;
  using System.Windows.Controls;

  using SolveRex.ViewModel;

  public class CustomMenuItem : MenuItem {
    /// <summary>
    /// Registered without metadata, so the value is false until the constructor assigns isSelected.
    /// </summary>
    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(CustomMenuItem));

    public CustomMenuItem(MenuItem menuItem, bool isSelected, DelegateCommand clickCommand) {
      this.Header = menuItem.Header;
      this.Icon = menuItem.Icon;
      this.Command = clickCommand;
      if( menuItem != null ) {
        this.CommandParameter = menuItem ;
      }
      this.IsSelected = isSelected;
      this.HorizontalContentAlignment = HorizontalAlignment.Left;
      this.VerticalContentAlignment = VerticalAlignment.Top;
    }
    /// <summary>
    /// Gets or sets IsSelected], determine whether this menu item is selected
    /// </summary>
    public bool IsSelected {
      get { return (bool)GetValue(IsSelectedProperty); }
      set { SetValue(IsSelectedProperty, value); }
    }
  }
}
