/*
 * A WPF menu bar that keeps three MenuItem collections: MenuItems feed the MenuButton's context
 * menu, CustomItems feed the CustomButton's context menu as CustomMenuItem wrappers, and
 * SpeedButtonItems feed SpeedButtonMenu. Each collection is wired up in its property-changed
 * callback. Later changes to CustomItems or SpeedButtonItems rebuild the wrappers, whose selected
 * flag records whether an item with the same header is among the speed buttons. Running the switch
 * command on a wrapper adds the matching custom item to the speed buttons or removes it. Speed
 * buttons can be reordered by dragging a ghost adorner sideways, which moves items within
 * SpeedButtonItems.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SolveRex.CustomControls;
using SolveRex.View.Adorners;
using SolveRex.ViewModel;
using FlowDirection = System.Windows.FlowDirection;
using MenuItem = System.Windows.Controls.MenuItem;
using Point = System.Windows.Point;

namespace SolveRex.UserControls
{
    public partial class SpeedMenuBar
    {
        /// <summary>
        /// Its callback subscribes to the new collection and makes it the MenuButton context menu's
        /// items source.
        /// </summary>
        public static readonly DependencyProperty MenuItemsProperty = DependencyProperty.Register(
            "MenuItems", typeof(ObservableCollection<MenuItem>), typeof(SpeedMenuBar),
            new PropertyMetadata(null, OnMenuItemsChanged));
        public static readonly DependencyProperty CustomItemsProperty = DependencyProperty.Register(
            "CustomItems", typeof(ObservableCollection<MenuItem>), typeof(SpeedMenuBar),
            new PropertyMetadata(null, OnCustomItemsChange));
        public static readonly DependencyProperty SpeedButtonItemsProperty = DependencyProperty.Register(
            "SpeedButtonItems", typeof(ObservableCollection<MenuItem>), typeof(SpeedMenuBar),
            new PropertyMetadata(null, OnSpeedButonItemsChange));
        /// <summary>
        /// Private, so CustomMenuItems can only be replaced from inside the control, by
        /// SetCustomMenu.
        /// </summary>
        private static readonly DependencyProperty CustomMenuItemsItemsProperty = DependencyProperty.Register(
            "CustomMenuItems", typeof(ObservableCollection<CustomMenuItem>), typeof(SpeedMenuBar));

        #region constructor

        public SpeedMenuBar()
        {
            // This must run before the collections are assigned: their change callbacks reach
            // MenuButton, CustomButton and their context menus, which InitializeComponent creates.
            InitializeComponent();
            // Created before the collections because SetCustomMenu hands this command to every
            // CustomMenuItem it builds.
            SwitchSelectedCommand = new DelegateCommand(ExecuteSwitchSelectedCommand);
            MenuItems = new ObservableCollection<MenuItem>();
            // This triggers SetCustomMenu while SpeedButtonItems is still null, so every wrapper
            // starts unselected. The assignment on the next line triggers a rebuild against the
            // speed buttons.
            CustomItems = new ObservableCollection<MenuItem>();
            SpeedButtonItems = new ObservableCollection<MenuItem>();
        }

        #endregion

        #region Property changed

        public ObservableCollection<MenuItem> MenuItems
        {
            get { return (ObservableCollection<MenuItem>)GetValue(MenuItemsProperty); }
            set { SetValue(MenuItemsProperty, value); }
        }
        public ObservableCollection<MenuItem> CustomItems
        {
            get { return (ObservableCollection<MenuItem>)GetValue(CustomItemsProperty); }
            set { SetValue(CustomItemsProperty, value); }
        }
        public ObservableCollection<MenuItem> SpeedButtonItems
        {
            get { return (ObservableCollection<MenuItem>)GetValue(SpeedButtonItemsProperty); }
            // OnSpeedButonItemsChange attaches the drag handlers to the items.
            set { SetValue(SpeedButtonItemsProperty, value); }
        }
        private void AttachDragHandlers(MenuItem item)
        {
            // handledEventsToo is true so these handlers still run after MenuItem has
            // marked the mouse event as handled. They are removed first so an item never
            // carries them twice.
            item.RemoveHandler(PreviewMouseLeftButtonDownEvent,
                               new MouseButtonEventHandler(SpeedMenuItem_MouseLeftButtonDown));
            item.RemoveHandler(PreviewMouseLeftButtonUpEvent,
                               new MouseButtonEventHandler(SpeedMenuItem_MouseLeftButtonUp));
            item.AddHandler(PreviewMouseLeftButtonDownEvent,
                            new MouseButtonEventHandler(SpeedMenuItem_MouseLeftButtonDown),
                            true);
            item.AddHandler(PreviewMouseLeftButtonUpEvent,
                            new MouseButtonEventHandler(SpeedMenuItem_MouseLeftButtonUp),
                            true);
        }
        /// <summary>
        /// Only added items get handlers. A Move from dragging also lists the moved item in
        /// NewItems, and AttachDragHandlers removes before it adds, so a moved item does not gain a
        /// second pair of handlers.
        /// </summary>
        private void SpeedButtonItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(e.NewItems != null)
            {
                foreach(var item in e.NewItems.OfType<MenuItem>())
                {
                    AttachDragHandlers(item);
                }
            }
        }
        /// <summary>
        /// The whole collection is rebuilt by SetCustomMenu on each change, so references to
        /// individual wrappers go stale after any change to CustomItems or SpeedButtonItems.
        /// </summary>
        public ObservableCollection<CustomMenuItem> CustomMenuItems
        {
            get { return (ObservableCollection<CustomMenuItem>)GetValue(CustomMenuItemsItemsProperty); }
            private set { SetValue(CustomMenuItemsItemsProperty, value); }
        }
        private DelegateCommand SwitchSelectedCommand { get; set; }

        #endregion
        #region OnProperty changed

        private static void OnMenuItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var speedMenuBar = d as SpeedMenuBar;
            if(speedMenuBar != null && speedMenuBar.MenuItems != null)
            {
                // Removing before adding keeps exactly one subscription when the callback runs
                // again for the same collection.
                speedMenuBar.MenuItems.CollectionChanged -= speedMenuBar.MenuItemsCollectionChanged;
                speedMenuBar.MenuItems.CollectionChanged += speedMenuBar.MenuItemsCollectionChanged;
                speedMenuBar.MenuButton.ContextMenu.ItemsSource = speedMenuBar.MenuItems;
            }
        }
        private void MenuItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            MenuButton.ContextMenu.ItemsSource = MenuItems;
        }
        private static void OnCustomItemsChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var speedMenuBar = d as SpeedMenuBar;
            if(speedMenuBar != null && speedMenuBar.CustomItems != null)
            {
                speedMenuBar.CustomItems.CollectionChanged -= speedMenuBar.CustomMenuItemsCollectionChanged;
                speedMenuBar.CustomItems.CollectionChanged += speedMenuBar.CustomMenuItemsCollectionChanged;
                speedMenuBar.SetCustomMenu();
            }
        }
        private static void OnSpeedButonItemsChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var speedMenuBar = d as SpeedMenuBar;
            // A null value is ignored, so the previous subscriptions and the CustomButton menu
            // stay as they were.
            if(speedMenuBar != null && speedMenuBar.SpeedButtonItems != null)
            {
                // Subscribing the rebuild handler here keeps each wrapper's selected flag in step
                // as speed buttons are added, removed or reordered.
                speedMenuBar.SpeedButtonItems.CollectionChanged -= speedMenuBar.CustomMenuItemsCollectionChanged;
                speedMenuBar.SpeedButtonItems.CollectionChanged += speedMenuBar.CustomMenuItemsCollectionChanged;
                speedMenuBar.SpeedButtonItems.CollectionChanged -= speedMenuBar.SpeedButtonItemsCollectionChanged;
                speedMenuBar.SpeedButtonItems.CollectionChanged += speedMenuBar.SpeedButtonItemsCollectionChanged;
                // CollectionChanged reports only later additions, so items already in the
                // collection get their drag handlers here.
                foreach(var item in speedMenuBar.SpeedButtonItems.OfType<MenuItem>())
                {
                    speedMenuBar.AttachDragHandlers(item);
                }
                speedMenuBar.SetCustomMenu();
            }
        }
        /// <summary>
        /// Shared by CustomItems and SpeedButtonItems: any change to either one rebuilds the full
        /// custom menu.
        /// </summary>
        private void CustomMenuItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetCustomMenu();
        }

        #endregion
        #region Context Menu

        /// <summary>
        /// Unchecking on close keeps the toggle state in step with the menu, so the next click
        /// opens it again.
        /// </summary>
        private void MenuButtonContextMenuClosed(object sender, RoutedEventArgs e)
        {
            MenuButton.IsChecked = false;
        }
        private void CustomButtonContextMenuClosed(object sender, RoutedEventArgs e)
        {
            CustomButton.IsChecked = false;
        }

        private void OpenContextMenu(object sender, MouseButtonEventArgs e)
        {
            var button = sender as ToggleButton;
            if(button != null)
            {
                // A null IsChecked, which only occurs on a three-state button, falls into the else
                // branch and closes the menu.
                if(button.IsChecked == false)
                {
                    OpenContextMenu(button);
                    button.IsChecked = true;
                }
                else
                {
                    // Closing raises the context menu's Closed event, whose handler unchecks the
                    // button.
                    button.ContextMenu.IsOpen = false;
                }
            }
            // The event is marked handled in every case, so it travels no further.
            e.Handled = true;
        }
        private void UnOpenContextMenu(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        private void SkipChecked(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Offsets are zeroed and the menu is opened first, so TranslatePoint measures the menu at
        /// its default placement. The offsets then shift it so its left edge lines up with the
        /// button and its top sits at the button's bottom. Example: button at (100, 0), height 30,
        /// menu placed at (90, 40): HorizontalOffset = 100 - 90 = 10 and VerticalOffset = 30 - (40
        /// - 0) = -10.
        /// </summary>
        private void OpenContextMenu(ToggleButton button)
        {
            button.ContextMenu.HorizontalOffset = 0;
            button.ContextMenu.VerticalOffset = 0;
            button.ContextMenu.IsOpen = true;
            Point buttonPoint = button.TranslatePoint(new Point(), ButtonPanel);
            Point menuPoint = button.ContextMenu.TranslatePoint(new Point(), ButtonPanel);
            button.ContextMenu.HorizontalOffset = buttonPoint.X - menuPoint.X;
            button.ContextMenu.VerticalOffset = button.ActualHeight - (menuPoint.Y - buttonPoint.Y);
        }

        /// <summary>
        /// When CustomItems is null, the previous CustomMenuItems and menu source are left
        /// unchanged.
        /// </summary>
        private void SetCustomMenu()
        {
            if(CustomItems == null)
            {
                return;
            }
            CustomMenuItems = new ObservableCollection<CustomMenuItem>();
            if(SpeedButtonItems != null)
            {
                foreach(var item in CustomItems)
                {
                    // Matching uses header text, not reference. The explicit casts assume string
                    // headers; any other header type makes the cast throw.
                    bool isSelected = SpeedButtonItems.Any(i => (string)i.Header == (string)item.Header);
                    CustomMenuItems.Add(new CustomMenuItem(item, isSelected, SwitchSelectedCommand));
                }
            }
            else
            {
                foreach(MenuItem item in CustomItems)
                {
                    CustomMenuItems.Add(new CustomMenuItem(item, false, SwitchSelectedCommand));
                }
            }
            CustomButton.ContextMenu.ItemsSource = CustomMenuItems;
        }
        /// <summary>
        /// The command parameter is a MenuItem, matched to its wrapper by header.
        /// </summary>
        private void ExecuteSwitchSelectedCommand(object obj)
        {
            var menuItem = obj as MenuItem;
            if(menuItem == null)
            {
                return;
            }
            var customMenuItem = CustomMenuItems.FirstOrDefault(i => (string)i.Header == (string)menuItem.Header);
            if(customMenuItem != null)
            {
                // Adding to or removing from SpeedButtonItems raises CollectionChanged. That
                // rebuilds CustomMenuItems, which replaces this wrapper, and for an addition it
                // attaches the drag handlers.
                customMenuItem.IsSelected = !customMenuItem.IsSelected;
                if(customMenuItem.IsSelected)
                {
                    MenuItem item = CustomItems.FirstOrDefault(i => (string)i.Header == (string)customMenuItem.Header);
                    SpeedButtonItems.Add(item);
                }
                else
                {
                    MenuItem item = SpeedButtonItems.FirstOrDefault(i => (string)i.Header == (string)customMenuItem.Header);
                    SpeedButtonItems.Remove(item);
                }
                SpeedButtonMenu.ItemsSource = SpeedButtonItems;
            }
        }

        #endregion
        #region SpeedMenu Drag

        /// <summary>
        /// Set once the ghost has really moved, so the button-up handler can stop the drag from
        /// also counting as a click.
        /// </summary>
        private bool isSpeedMenuItemMoved;
        /// <summary>
        /// Pointer X in the active window's coordinates at the previous event, so each move works
        /// on the delta since the last one. It is NaN after release.
        /// </summary>
        private double dragStartPointX;
        /// <summary>
        /// Non-null only while a drag is in progress; it carries the ghost's position.
        /// </summary>
        private DragAdorner dragGhost;

        private void SpeedMenuItem_MouseMove(object sender, MouseEventArgs e)
        {
            if(e.LeftButton == MouseButtonState.Pressed && dragGhost != null)
            {
                Point currentPoint = e.GetPosition(
                    Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive));
                var ghostPoint = new Point();
                ghostPoint = dragGhost.Position;
                // Example: previous X 200, current X 215 gives an offset of +15, and 215 becomes
                // the new reference.
                double totalOffset = currentPoint.X - dragStartPointX;
                dragStartPointX = currentPoint.X;
                double ghostPointX = dragGhost.TranslatePoint(new Point(), SpeedButtonMenu).X;
                FlowDirection direction;
                if(totalOffset > 0)
                {
                    direction = FlowDirection.LeftToRight;
                    // The check uses the ghost's position before this step, so it clamps once the
                    // ghost touches or passes the right edge. At ghostPointX 265 and width 40 in a
                    // 300-wide menu, the offset becomes -5 and pulls it back to the edge.
                    if(ghostPointX + dragGhost.ActualWidth >= SpeedButtonMenu.ActualWidth)
                    {
                        totalOffset = SpeedButtonMenu.ActualWidth - (ghostPointX + dragGhost.ActualWidth);
                    }
                }
                else
                {
                    direction = FlowDirection.RightToLeft;
                    // Example: ghost at 10 and offset -25 gives an offset of -10, which stops the
                    // ghost at the menu's left edge. An offset of exactly 0 also takes this branch
                    // but leaves the offset 0.
                    if(ghostPointX < Math.Abs(totalOffset))
                    {
                        totalOffset = -ghostPointX;
                    }
                }
                if(totalOffset != 0)
                {
                    ghostPoint.X += totalOffset;
                    isSpeedMenuItemMoved = true;
                }
                else
                {
                    // With no movement there is nothing to reposition or swap.
                    return;
                }
                dragGhost.Position = ghostPoint;
                var item = sender as MenuItem;
                if(item != null)
                {
                    int index = SpeedButtonItems.IndexOf(item);
                    MenuItem anotherItem = null;
                    // The ghost's and the neighbor's positions are both taken relative to this
                    // control, so the swap tests compare the same coordinate space.
                    double ghostPosX = dragGhost.TranslatePoint(new Point(), this).X;

                    if(direction == FlowDirection.RightToLeft)
                    {
                        if(index <= 0)
                        {
                            return;
                        }
                        anotherItem = SpeedButtonItems[index - 1];
                        MenuItem menuItem = anotherItem;
                        // Swaps once the ghost's left edge reaches half a dragged-item width into
                        // the left neighbor. Example: neighbor at X 100 and dragged width 60 swap
                        // when ghostPosX <= 130.
                        if(menuItem.TranslatePoint(new Point(), this).X + item.ActualWidth / 2 >= ghostPosX)
                        {
                            // The storyboard is looked up by the direction's name, "RightToLeft"
                            // here. It is cloned so the target can be set on a separate copy for
                            // this neighbor.
                            Storyboard sb = ((Storyboard)FindResource(direction.ToString())).Clone();
                            Storyboard.SetTarget(sb, anotherItem);
                            sb.Begin();
                            // Move raises CollectionChanged, which re-runs AttachDragHandlers for
                            // the item and rebuilds the custom menu.
                            SpeedButtonItems.Move(index, index - 1);
                        }
                    }
                    else
                    {
                        if(SpeedButtonItems.Count <= index + 1)
                        {
                            return;
                        }
                        anotherItem = SpeedButtonItems[index + 1];
                        MenuItem menuItem = anotherItem;
                        // Mirror of the leftward test, using the ghost's right edge. Example:
                        // neighbor at X 200 and dragged width 60 swap when the ghost's right edge
                        // reaches 230 or more.
                        if(menuItem.TranslatePoint(new Point(), this).X + item.ActualWidth / 2 <=
                           ghostPosX + dragGhost.ActualWidth)
                        {
                            Storyboard sb = ((Storyboard)FindResource(direction.ToString())).Clone();
                            Storyboard.SetTarget(sb, anotherItem);
                            sb.Begin();
                            SpeedButtonItems.Move(index, index + 1);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Capturing the mouse keeps move and button-up events going to this item while the pointer
        /// leaves it, so the drag can finish.
        /// </summary>
        private void SpeedMenuItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as UIElement).CaptureMouse();
            dragStartPointX =
                e.GetPosition(Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive)).X;
            var item = sender as MenuItem;
            // A ghost is created only when none exists. The real item is made invisible but keeps
            // its layout slot, so the ghost appears to be the item being dragged.
            if(dragGhost == null && item != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                SpeedButtonMenu.AllowDrop = true;
                dragGhost = new DragAdorner(item, 1, 1, false);
                // The ghost starts 16 units right of the item's left edge and at half the
                // control's height.
                var point = new Point {X = item.TranslatePoint(new Point(), this).X + 16, Y = Height / 2};
                dragGhost.Position = point;
                layer.Add(dragGhost);
                item.Opacity = 0;
            }
        }
        private void SpeedMenuItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the start point here leaves it NaN until the next button-down sets it
            // again.
            dragStartPointX = double.NaN;
            var item = sender as MenuItem;
            if(dragGhost != null && item != null)
            {
                item.Opacity = 1;
                AdornerLayer.GetAdornerLayer(this).Remove(dragGhost);
                dragGhost = null;
            }
            (sender as UIElement).ReleaseMouseCapture();
            // Handling the release only after a real move lets a plain click without drag reach
            // the item as usual.
            if(isSpeedMenuItemMoved)
            {
                e.Handled = true;
                this.isSpeedMenuItemMoved = false;
            }
        }
        #endregion
    }
}
