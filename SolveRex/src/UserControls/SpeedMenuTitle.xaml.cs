using AldaTia.Utilities.Helpers;

using SolveRex.CustomControls;

using SolveRex.View.Adorners;
using SolveRex.ViewModel;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shell;

namespace SolveRex.UserControls
{
    /// <summary>
    /// SpeedMenuTitle.xaml 的交互逻辑
    /// </summary>
    public partial class SpeedMenuTitle : UserControl
    {
        public static readonly DependencyProperty TitleBarIconProperty = DependencyProperty.Register("TitleBarIcon", typeof(BitmapImage), typeof(SpeedMenuTitle), new PropertyMetadata(null));

        /// <summary>
        /// Replacing the collection runs OnMenuItemsChanged, which hooks the new collection and
        /// rebuilds every derived list. Each MenuItem in it must carry a Command; other control
        /// types are listed only in the main menu.
        /// </summary>
        public static readonly DependencyProperty MenuItemsProperty = DependencyProperty.Register("MenuItems", typeof(ObservableCollection<Control>), typeof(SpeedMenuTitle), new PropertyMetadata(null, OnMenuItemsChanged));

        /// <summary>
        /// Registered privately and written only through the private setter; it holds one entry per
        /// copied MenuItem, in the order GetCustomMenuItems returns them, so its indices are the
        /// values stored in SpeedButtonState.
        /// </summary>
        private static readonly DependencyProperty CustomMenuItemsItemsProperty = DependencyProperty.Register("CustomMenuItems", typeof(ObservableCollection<CustomMenuItem>), typeof(SpeedMenuTitle), new PropertyMetadata(null));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(SpeedMenuTitle), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Values are bit combinations of ButtonType; the layout reserves 36 units for
        /// CloseButtonOnly and 108 for any other value.
        /// </summary>
        public static readonly DependencyProperty CaptionButtonVisibilityProperty = DependencyProperty.Register("CaptionButtonVisibility", typeof(ButtonVisibility), typeof(SpeedMenuTitle), new PropertyMetadata(ButtonVisibility.AllButton));

        /// <summary>
        /// Each entry is an index into CustomMenuItems; position k is the k-th button counting the
        /// bar first and then the overflow list. Replacing the collection runs
        /// OnSpeedButtonStateChanged.
        /// </summary>
        public static readonly DependencyProperty SpeedButtonStateProperty = DependencyProperty.Register("SpeedButtonState", typeof(ObservableCollection<int>), typeof(SpeedMenuTitle), new PropertyMetadata(null, OnSpeedButtonStateChanged));

        public static readonly DependencyProperty QuickAccessToolBarEnabledProperty = DependencyProperty.Register("QuickAccessToolBarEnabled", typeof(bool), typeof(SpeedMenuTitle), new PropertyMetadata(true));

        /// <summary>
        /// Set to each new instance in the constructor; the static collection-change handlers act
        /// on whichever instance was constructed most recently.
        /// </summary>
        private static SpeedMenuTitle thisSpeedMenuTitle;

        /// <summary>
        /// Border applied to the window while it is maximised: 8 units on every side.
        /// </summary>
        private readonly Thickness fullScreenThickness;

        /// <summary>
        /// Mouse X, relative to the active window, at the previous press or move event; the next
        /// move subtracts it to get that event's own horizontal offset. Set to NaN on release.
        /// </summary>
        private double dragStartPointX = 0;

        /// <summary>
        /// Set by every drag move step and read on release to mark the event handled, so a drag
        /// does not also open the button's submenu.
        /// </summary>
        private bool isSpeedMenuItemMoved = false;

        /// <summary>
        /// Non-null only between a press on a bar button and its release; move events do nothing
        /// while it is null.
        /// </summary>
        private DragAdorner dragGhost = null;

        /// <summary>
        /// Window border captured on load and restored whenever the window leaves the maximised
        /// state.
        /// </summary>
        private Thickness ownerThickness;

        /// <summary>
        /// Fixed widths feed the layout: 27 for the menu button plus 16 for the customise button
        /// make the 43-unit minimum of the button panel.
        /// </summary>
        private readonly double menuButtonWidth = 27;

        private readonly double customButtonWidth = 16;

        private readonly double titleTextBlockMinWidth = 60;

        /// <summary>
        /// Width assumed per quick-access button; a panel holding n buttons is 43 + 26·n wide, so 3
        /// buttons give 121.
        /// </summary>
        private double speedButtonWidth = 26;

        /// <summary>
        /// Left edge of the drag ghost within SpeedButtonMenu, accumulated from move offsets and
        /// clamped to the panel.
        /// </summary>
        private double dragDistance;

        /// <summary>
        /// Bar button whose submenu is open, kept so the submenu's Closed handler can uncheck it.
        /// </summary>
        private MenuItem onSpeedButtonControl;

        /// <summary>
        /// The order of steps matters: InitializeComponent must run before MenuItems is set,
        /// because that setter's callback calls SetCustomMenu, which reads named elements and needs
        /// SwitchSelectedCommand already created. SpeedButtonState is set before MenuItems, so its
        /// callback only hooks the collection while MenuItems is still null, and the first rebuild
        /// happens once, driven by MenuItems.
        /// </summary>
        public SpeedMenuTitle()
        {
            InitializeComponent();

            SwitchSelectedCommand = new DelegateCommand(ExecuteSwitchSelectedCommand);

            // Published before the collections are set, so the static handlers hooked by their
            // callbacks can reach this instance.
            thisSpeedMenuTitle = this;
            SpeedButtonState = new ObservableCollection<int>();
            MenuItems = new ObservableCollection<Control>();
            fullScreenThickness = new Thickness(8d);
        }

        /// <summary>
        /// Each value is a bitwise OR of ButtonType flags: AllButton is 1|2|4 = 7, CloseButtonOnly
        /// is 1.
        /// </summary>
        public enum ButtonVisibility
        {
            AllButton = (int)(ButtonType.Close | ButtonType.Maximum | ButtonType.Minimum),

            CloseButtonOnly = (int)ButtonType.Close,
        }

        public ObservableCollection<Control> MenuItems
        {
            get
            {
                return (ObservableCollection<Control>)GetValue(MenuItemsProperty);
            }
            set
            {
                this.SetValue(MenuItemsProperty, value);
            }
        }

        public ObservableCollection<CustomMenuItem> CustomMenuItems
        {
            get
            {
                return (ObservableCollection<CustomMenuItem>)GetValue(CustomMenuItemsItemsProperty);
            }
            private set
            {
                this.SetValue(CustomMenuItemsItemsProperty, value);
            }
        }

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                this.SetValue(TitleProperty, value);
            }
        }

        public ButtonVisibility CaptionButtonVisibility
        {
            get
            {
                return (ButtonVisibility)this.GetValue(CaptionButtonVisibilityProperty);
            }
            set
            {
                this.SetValue(CaptionButtonVisibilityProperty, value);
            }
        }

        public ObservableCollection<int> SpeedButtonState
        {
            get
            {
                return (ObservableCollection<int>)GetValue(SpeedButtonStateProperty);
            }
            set
            {
                this.SetValue(SpeedButtonStateProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the title bar icon.
        /// </summary>
        /// <value>The title bar icon.</value>
        public BitmapImage TitleBarIcon
        {
            get
            {
                return (BitmapImage)this.GetValue(TitleBarIconProperty);
            }
            set
            {
                this.SetValue(TitleBarIconProperty, value);
            }
        }

        public bool QuickAccessToolBarEnabled
        {
            get
            {
                return (bool)this.GetValue(QuickAccessToolBarEnabledProperty);
            }
            set
            {
                this.SetValue(QuickAccessToolBarEnabledProperty, value);
            }
        }

        /// <summary>
        /// Toggles one command between shown and not shown; executed with a MenuItem argument, any
        /// other argument is ignored.
        /// </summary>
        private DelegateCommand SwitchSelectedCommand { get; set; }
        /// <summary>
        /// Re-runs the whole title bar layout for the offered size before reporting a desired size,
        /// so each measure pass can move buttons between the bar and the overflow list. Width is
        /// never reported below the caption button panel: offered 80 with the panel at 108, it
        /// reports 108. Height is the control's own Height property, not a measured value.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            ReSetSpeedMenuTitleElementSize(availableSize);

            return new Size()
            {
                Width = availableSize.Width < this.WindowButonPanel.Width ? this.WindowButonPanel.Width : availableSize.Width,
                Height = this.Height
            };
        }

        private static void OnMenuItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpeedMenuTitle speedMenuTitle = d as SpeedMenuTitle;

            if (speedMenuTitle != null && speedMenuTitle.MenuItems != null)
            {
                // Unhooking first keeps at most one subscription on a collection that is assigned
                // more than once.
                speedMenuTitle.MenuItems.CollectionChanged -= new NotifyCollectionChangedEventHandler(MenuItemsCollectionChanged);
                speedMenuTitle.MenuItems.CollectionChanged += new NotifyCollectionChangedEventHandler(MenuItemsCollectionChanged);

                // Rebuilds CustomMenuItems and both button lists from the new collection.
                speedMenuTitle.SetCustomMenu();
            }
        }

        /// <summary>
        /// Reached through the static field, so it updates the most recently constructed control.
        /// The main menu button shows the original controls, while the bar and customise menus are
        /// rebuilt from copies.
        /// </summary>
        private static void MenuItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (thisSpeedMenuTitle != null)
            {
                thisSpeedMenuTitle.MenuButton.ContextMenu.ItemsSource = thisSpeedMenuTitle.MenuItems;

                thisSpeedMenuTitle.SetCustomMenu();
            }
        }

        private static void OnSpeedButtonStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpeedMenuTitle speedMenuTitle = d as SpeedMenuTitle;
            if (speedMenuTitle != null)
            {
                // The new collection is hooked here; the rebuild below also needs MenuItems, so
                // during construction, while MenuItems is still null, only the hook happens.
                speedMenuTitle.SpeedButtonState.CollectionChanged -= new NotifyCollectionChangedEventHandler(SpeedButtonState_CollectionChanged);
                speedMenuTitle.SpeedButtonState.CollectionChanged += new NotifyCollectionChangedEventHandler(SpeedButtonState_CollectionChanged);
            }

            if (speedMenuTitle != null && speedMenuTitle.MenuItems != null && speedMenuTitle.SpeedButtonState != null)
            {
                speedMenuTitle.ResetSpeedButtonState();
            }
        }

        private static void SpeedButtonState_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Skipped while the left button is down, so the drag handler can Move entries in step
            // with the bar without the lists being rebuilt under it; any other add, remove or move
            // rebuilds the bar from the new state.
            if (thisSpeedMenuTitle != null && Mouse.LeftButton != MouseButtonState.Pressed)
            {
                thisSpeedMenuTitle.ResetSpeedButtonState();
            }
        }

        private static void CustomMenuItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (thisSpeedMenuTitle != null)
            {
                thisSpeedMenuTitle.SetCustomMenu();
            }
        }

        private static void CaptionButtonVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpeedMenuTitle speedMenuTitle = d as SpeedMenuTitle;
            if (speedMenuTitle != null)
            {
                speedMenuTitle.SetCaptionButtonVisibility();
            }
        }

        private void MenuButtonContextMenuClosed(object sender, RoutedEventArgs e)
        {
            // Keeps the menu toggle in step with its menu: it reads unchecked whenever the menu
            // closes, however it was closed.
            this.MenuButton.IsChecked = false;
        }

        private void CustomButtonContextMenuClosed(object sender, RoutedEventArgs e)
        {
            this.CustomButton.IsChecked = false;
        }

        /// <summary>
        /// Gives a toolbar button its own context menu that shares the style resource, and unchecks
        /// it. Submenu entries are copied, so one control never has two parents.
        /// </summary>
        private void SetOwnContextMenu(MenuItem item)
        {
            // Resources and Style are taken from the SpeedMenuContextStyle resource, which must be
            // a ContextMenu, so every button's own menu looks the same.
            item.ContextMenu = new ContextMenu() { Resources = ((ContextMenu)Resources["SpeedMenuContextStyle"]).Resources, Style = ((ContextMenu)Resources["SpeedMenuContextStyle"]).Style };
            item.IsChecked = false;

            ObservableCollection<Control> menuCollction = new ObservableCollection<Control>();

            // When the item has children, its ItemsSource must be an
            // ObservableCollection<Control>; it is snapshotted so the loop walks a stable copy.
            if (item.Items.Count > 0)
            {
                foreach (Control control in new ObservableCollection<Control>((ObservableCollection<Control>)item.ItemsSource))
                {
                    if (control is MenuItem)
                    {
                        // Only Header and Command are carried over; the entry's CommandParameter
                        // and any nested children are not.
                        MenuItem tempItem = new MenuItem() { Header = ((MenuItem)control).Header, Command = ((MenuItem)control).Command };
                        menuCollction.Add(tempItem);
                    }
                    else if (control is Separator)
                    {
                        menuCollction.Add(new Separator());
                    }
                    else
                    {
                        // Controls other than MenuItem and Separator are reused as they are, not
                        // copied.
                        menuCollction.Add(control);
                    }
                }
            }

            item.ContextMenu.ItemsSource = menuCollction;
        }

        private void SpeedButtonContextMenuClosed(object sender, RoutedEventArgs e)
        {
            if (onSpeedButtonControl != null)
            {
                onSpeedButtonControl.IsChecked = false;
                onSpeedButtonControl = null;
            }
        }

        private void SpeedButtonCheckedChange(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;

            if (menuItem != null)
            {
                // A button without children is unchecked as soon as it becomes checked, so only
                // buttons whose submenu is open stay checked.
                if (menuItem.Items.Count <= 0 && menuItem.IsChecked)
                {
                    menuItem.IsChecked = false;
                }
            }
        }

        private void HiddenCustomButtonContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            // When the menu closed with the pointer still over the customise button, the overflow
            // toggle stays checked; otherwise it is unchecked too. The popup then closes on the
            // next click outside it.
            Point p = Mouse.GetPosition(this.HiddenCustomButton);

            if (VisualTreeHelper.HitTest(this.HiddenCustomButton, p) == null)
            {
                this.HiddenButton.IsChecked = false;
            }

            this.HiddenCustomButton.IsChecked = false;

            this.HiddenButtonPopup.StaysOpen = false;
        }

        private void SkipChecked(object sender, MouseButtonEventArgs e)
        {
            (sender as ToggleButton).CaptureMouse();
            // Takes mouse capture for the toggle and marks the press handled, so it stops routing
            // to handlers that ignore handled events.
            e.Handled = true;
        }

        private void SpeedMenuTitle_Loaded(object sender, RoutedEventArgs e)
        {
            // Skipped in the designer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Captured before SetWindowBorderThickness can overwrite it with the maximised
                // border, so the window can later be restored to its own thickness.
                this.ownerThickness = Window.GetWindow(this).BorderThickness;

                SetCaptionButtonVisibility();
                // The border must be set before the caption height, which reads
                // BorderThickness.Top.
                SetWindowBorderThickness();
                SetWindowChromeCaptionHeight();

                Window.GetWindow(this).StateChanged += new EventHandler(MainWindow_StateChanged);
            }
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // Same three steps, in the same order, as on load, so caption buttons, border and
            // caption height follow every state change.
            SetCaptionButtonVisibility();
            SetWindowBorderThickness();
            SetWindowChromeCaptionHeight();
        }

        private void MinimumWindowButton_Click(object sender, RoutedEventArgs e)
        {
            // These caption buttons act on the window hosting this control.
            Window.GetWindow(this).WindowState = WindowState.Minimized;
        }

        private void MaximumWindowButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).WindowState = WindowState.Maximized;
        }

        private void ResizeWindowButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).WindowState = WindowState.Normal;
        }

        private void CloseWindowButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Moves the drag ghost with the mouse and swaps the dragged button with each neighbour it
        /// passes, keeping SpeedButtonState in the same order. It only acts while the left button
        /// is down and a ghost exists, that is after SpeedMenuItem_MouseLeftButtonDown on a
        /// MenuItem. Window coordinates are relative to the application's active window.
        /// </summary>
        private void SpeedMenuItem_MouseMove(object sender, MouseEventArgs e)
        {
            FlowDirection? flowDirection = null;

            if (e.LeftButton == MouseButtonState.Pressed && this.dragGhost != null)
            {
                //获取程序的框口的坐标
                Window mainWindow = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);

                Point position = new Point();
                Point itemAbsolutePosition = e.GetPosition(mainWindow);
                position = this.dragGhost.Position;

                // Offset since the last event; dragStartPointX is then advanced so each event
                // contributes only its own movement.
                double offset = itemAbsolutePosition.X - dragStartPointX;
                dragStartPointX = itemAbsolutePosition.X;

                dragDistance = dragDistance + offset;
                double dragGhostLeft = dragDistance;

                // Clamps the ghost's left edge to the panel. Example: panel 150, ghost 26,
                // dragDistance 120 and offset +10 give 130, which exceeds 124 and is reset to 124.
                if (dragGhostLeft + dragGhost.ActualWidth > this.SpeedButtonMenu.ActualWidth)
                {
                    dragGhostLeft = this.SpeedButtonMenu.ActualWidth - dragGhost.ActualWidth;

                    dragDistance = dragGhostLeft;
                }
                else if (dragGhostLeft < 0)
                {
                    dragGhostLeft = 0;

                    dragDistance = dragGhostLeft;
                }

                // Direction comes from the sign of this event's offset; a zero offset leaves
                // flowDirection null, and no reordering happens.
                if (offset > 0)
                {
                    flowDirection = FlowDirection.LeftToRight;

                    // This holds only when the ghost was clamped to the right edge, and the
                    // adjusted offset then becomes 0, sending the code to the snapping branch
                    // below.
                    if (dragGhostLeft + dragGhost.ActualWidth >= this.SpeedButtonMenu.ActualWidth)
                    {
                        offset = this.SpeedButtonMenu.ActualWidth - (dragGhostLeft + dragGhost.ActualWidth);
                    }
                }
                else if (offset < 0)
                {
                    flowDirection = FlowDirection.RightToLeft;

                    if (dragGhostLeft > System.Math.Abs(offset + position.X))
                    {
                        offset = -dragGhostLeft;
                    }
                }

                if (sender is MenuItem)
                {
                    MenuItem item;

                    item = sender as MenuItem;

                    ObservableCollection<MenuItem> speedButtonMenu;
                    int index;
                    speedButtonMenu = this.SpeedButtonMenu.ItemsSource as ObservableCollection<MenuItem>;
                    // The dragged button's position in the bar; the bar's ItemsSource must be an
                    // ObservableCollection<MenuItem>, as SetCustomMenu and the layout code assign.
                    index = speedButtonMenu.IndexOf(item);

                    Thickness visiableWindowThickness = Window.GetWindow(this).BorderThickness;
                    double visiableWindowLeftThickness = visiableWindowThickness.Left;

                    MenuItem changedItem;
                    double changedItemLeft;

                    // A nonzero offset moves the ghost by the same amount, then keeps its X
                    // between half a ghost width inside the panel's left and right ends, measured
                    // in window coordinates less the window's left border.
                    if (offset != 0)
                    {

                        position.X = position.X + offset;
                        this.isSpeedMenuItemMoved = true;

                        if (position.X < dragGhost.ActualWidth / 2 + (this.SpeedButtonMenu.TranslatePoint(new Point(0, 0), mainWindow).X - visiableWindowLeftThickness))
                        {
                            position.X = dragGhost.ActualWidth / 2 + (this.SpeedButtonMenu.TranslatePoint(new Point(0, 0), mainWindow).X - visiableWindowLeftThickness);
                        }
                        else if (position.X > this.SpeedButtonMenu.ActualWidth + this.SpeedButtonMenu.TranslatePoint(new Point(0, 0), mainWindow).X - dragGhost.ActualWidth / 2 - visiableWindowLeftThickness)
                        {
                            position.X = this.SpeedButtonMenu.ActualWidth + this.SpeedButtonMenu.TranslatePoint(new Point(0, 0), mainWindow).X - dragGhost.ActualWidth / 2 - visiableWindowLeftThickness;
                        }
                    }
                    else
                    {
                        // Reached with RightToLeft only when the ghost sits at the panel's left
                        // end (dragGhostLeft 0), so both branches place it at the panel start plus
                        // dragGhostLeft plus half its width.
                        if (flowDirection == FlowDirection.RightToLeft)
                        {
                            position.X = -dragGhostLeft + dragGhost.ActualWidth / 2 + this.SpeedButtonMenu.TranslatePoint(new Point(0, 0), Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive)).X - visiableWindowLeftThickness;
                        }
                        else if (flowDirection == FlowDirection.LeftToRight)
                        {
                            position.X = dragGhostLeft + dragGhost.ActualWidth / 2 + this.SpeedButtonMenu.TranslatePoint(new Point(0, 0), Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive)).X - visiableWindowLeftThickness;
                        }

                        this.isSpeedMenuItemMoved = true;
                    }

                    this.dragGhost.Position = position;

                    changedItem = null;

                    // Ghost left edge in this control's coordinates, the same space the
                    // neighbours' positions are read in below.
                    double dragGhostMoveLeft = dragGhostLeft + this.SpeedButtonMenu.TranslatePoint(new Point(0, 0), this).X;

                    if (flowDirection.HasValue)
                    {
                        if (flowDirection == FlowDirection.RightToLeft)
                        {
                            // Moving left, the button passes each left neighbour whose left edge
                            // plus half a button width is at or right of the ghost's left edge.
                            // Several swaps can happen in one event; each animates the neighbour
                            // with the storyboard resource named after the direction and moves the
                            // button and its SpeedButtonState entry together.
                            while (index > 0)
                            {
                                changedItem = speedButtonMenu[index - 1];

                                MenuItem changedItemCopy = changedItem;

                                changedItemLeft = (changedItemCopy.TranslatePoint(new Point(), this).X) + item.ActualWidth / 2;

                                if (changedItemLeft >= dragGhostMoveLeft)
                                {
                                    // A clone is targeted, so the shared resource itself is left
                                    // untouched.
                                    Storyboard dragCompletedSB = ((Storyboard)this.FindResource(flowDirection.ToString())).Clone();
                                    Storyboard.SetTarget(dragCompletedSB, changedItem);
                                    dragCompletedSB.Begin();

                                    speedButtonMenu.Move(index, index - 1);
                                    // Keeps SpeedButtonState parallel to the bar; its
                                    // CollectionChanged handler skips the rebuild because the left
                                    // button is down.
                                    this.SpeedButtonState.Move(index, index - 1);

                                    index = speedButtonMenu.IndexOf(item);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else if (flowDirection == FlowDirection.LeftToRight)
                        {
                            // Moving right, a right neighbour is passed when its left edge plus
                            // half a button width is at or left of the ghost's right edge.
                            // Example: ghost left 100 and width 26, neighbour at 110 with 26-wide
                            // buttons: 123 ≤ 126, so they swap.
                            while (0 < speedButtonMenu.Count - index - 1)
                            {
                                changedItem = speedButtonMenu[index + 1];

                                MenuItem changedItemCopy = changedItem;

                                changedItemLeft = (changedItemCopy.TranslatePoint(new Point(), this).X) + item.ActualWidth / 2;

                                if (changedItemLeft <= dragGhostMoveLeft + dragGhost.ActualWidth)
                                {
                                    Storyboard dragCompletedSB = ((Storyboard)this.FindResource(flowDirection.ToString())).Clone();
                                    Storyboard.SetTarget(dragCompletedSB, changedItem);
                                    dragCompletedSB.Begin();

                                    speedButtonMenu.Move(index, index + 1);
                                    this.SpeedButtonState.Move(index, index + 1);

                                    index = speedButtonMenu.IndexOf(item);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts a drag: captures the mouse so moves and the release reach this button, records
        /// the button's left within the panel and the pointer X, then overlays a ghost in the
        /// adorner layer and hides the real button with opacity 0. It is registered with
        /// handledEventsToo, so it runs even when the MenuItem handles the press itself.
        /// </summary>
        private void SpeedMenuItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement element = sender as UIElement;

            element.CaptureMouse();

            // dragDistance starts at the button's own left inside the panel, so the ghost's
            // clamped position begins where the button is.
            this.dragDistance = element.TranslatePoint(new Point(0, 0), this.SpeedButtonMenu).X;
            this.dragStartPointX = e.GetPosition(Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive)).X;

            MenuItem menuItem;

            menuItem = sender as MenuItem;

            // A second press before release does not create a second ghost.
            if (this.dragGhost == null && menuItem != null)
            {
                AdornerLayer adnLayer = AdornerLayer.GetAdornerLayer(this);
                this.SpeedButtonMenu.AllowDrop = true;
                //create a ghost of the item so that it can be displayed when drag&drop
                this.dragGhost = new DragAdorner(menuItem, 1, 1, dragEvent: false);

                // position of the ghost
                Point position;

                position = new Point();

                //the left padding of visual windows
                double visiableWindowLeftThickness = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive).BorderThickness.Left;

                // Ghost position is the button's window position less the window's left border,
                // shifted right by a fixed 16; Y adds half this control's height and subtracts the
                // top border.
                position.X = menuItem.TranslatePoint(new Point(), Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive)).X - visiableWindowLeftThickness + 16;
                position.Y = menuItem.TranslatePoint(new Point(), Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive)).Y + this.Height / 2 - Window.GetWindow(this).BorderThickness.Top;

                this.dragGhost.Position = position;

                adnLayer.Add(this.dragGhost);

                menuItem.Opacity = 0;
            }
        }

        /// <summary>
        /// Ends a drag and decides what the release means: after a drag the event is marked handled
        /// and nothing opens; a release on a button with children opens that button's own menu
        /// under it; any other release leaves the button unchecked.
        /// </summary>
        private void SpeedMenuItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.dragStartPointX = double.NaN;

            MenuItem staSource = sender as MenuItem;

            if (this.dragGhost != null && staSource != null)
            {
                staSource.Opacity = 1;

                AdornerLayer adnLayer = AdornerLayer.GetAdornerLayer(this);
                adnLayer.Remove(this.dragGhost);
                this.dragGhost = null;
            }

            (sender as UIElement).ReleaseMouseCapture();

            if (this.isSpeedMenuItemMoved)
            {
                e.Handled = true;
                this.isSpeedMenuItemMoved = false;
            }

            MenuItem menuItem = e.OriginalSource as MenuItem;

            // A release whose original source is an inner element rather than the MenuItem itself
            // is swallowed.
            if (menuItem == null)
            {
                e.Handled = true;

                return;
            }

            // Offsets are zeroed and the menu opened first, so its actual position can be read;
            // the difference then aligns its left edge with the button and its top with the
            // button's bottom. Example: button at (50, 0), 26 high, menu first placed at (40, 30)
            // relative to ButtonPanel: offsets become 10 and 26 - 30 = -4.
            if (!e.Handled && menuItem.Items.Count > 0)
            {
                menuItem.ContextMenu.HorizontalOffset = 0;
                menuItem.ContextMenu.VerticalOffset = 0;
                menuItem.ContextMenu.Visibility = Visibility.Visible;
                menuItem.ContextMenu.IsOpen = true;
                menuItem.IsChecked = true;

                Point point = menuItem.TranslatePoint(new Point(), this.ButtonPanel);
                Point contextMenuPoint = menuItem.ContextMenu.TranslatePoint(new Point(), this.ButtonPanel);

                menuItem.ContextMenu.HorizontalOffset = point.X - contextMenuPoint.X;
                menuItem.ContextMenu.VerticalOffset = menuItem.ActualHeight - (contextMenuPoint.Y - point.Y);

                // Remembered so SpeedButtonContextMenuClosed can uncheck this button later.
                this.onSpeedButtonControl = menuItem;

                e.Handled = true;
            }
            else
            {
                menuItem.IsChecked = false;
            }
        }

        private void HiddenButtonItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as UIElement).CaptureMouse();
        }

        /// <summary>
        /// Counts a release as a click only over the same overflow item: when the pointer is off
        /// the item, or capture cannot be taken, the event is marked handled.
        /// </summary>
        private void HiddenButtonItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (sender as UIElement).ReleaseMouseCapture();

            if (!(e.OriginalSource is MenuItem))
            {
                e.Handled = true;
            }

            Point sourcePoint = Mouse.GetPosition(e.Source as MenuItem);

            HitTestResult result = VisualTreeHelper.HitTest(e.Source as MenuItem, sourcePoint);

            if (!((e.Source as MenuItem).CaptureMouse()) || result == null)
            {
                e.Handled = true;
            }
            (e.Source as MenuItem).ReleaseMouseCapture();
        }

        /// <summary>
        /// Sends a message to the application's main window, not to the window hosting this
        /// control; the six Menu*_Click handlers differ only in the value passed as the third
        /// argument.
        /// </summary>
        private void MenuRestore_Click(object sender, RoutedEventArgs e)
        {
            var wih = new WindowInteropHelper(Application.Current.MainWindow);

            NativeHelper.SendMessage(wih.Handle, 0x0112, (IntPtr)0xF120, IntPtr.Zero);
        }

        private void MenuMove_Click(object sender, RoutedEventArgs e)
        {
            var wih = new WindowInteropHelper(Application.Current.MainWindow);

            NativeHelper.SendMessage(wih.Handle, 0x0112, (IntPtr)0xF010, IntPtr.Zero);
        }

        private void MenuSize_Click(object sender, RoutedEventArgs e)
        {
            var wih = new WindowInteropHelper(Application.Current.MainWindow);

            NativeHelper.SendMessage(wih.Handle, 0x0112, (IntPtr)0xF000, IntPtr.Zero);
        }

        private void MenuMini_Click(object sender, RoutedEventArgs e)
        {
            var wih = new WindowInteropHelper(Application.Current.MainWindow);

            NativeHelper.SendMessage(wih.Handle, 0x0112, (IntPtr)0xF020, IntPtr.Zero);
        }

        private void MenuMax_Click(object sender, RoutedEventArgs e)
        {
            var wih = new WindowInteropHelper(Application.Current.MainWindow);

            NativeHelper.SendMessage(wih.Handle, 0x0112, (IntPtr)0xF030, IntPtr.Zero);
        }

        private void MenuClose_Click(object sender, RoutedEventArgs e)
        {
            var wih = new WindowInteropHelper(Application.Current.MainWindow);

            NativeHelper.SendMessage(wih.Handle, 0x0112, (IntPtr)0xF060, IntPtr.Zero);
        }

        /// <summary>
        /// Full rebuild after MenuItems changes. Checked originals become selected through
        /// SwitchSelectedCommand and are then unchecked, so a checked flag requests a button only
        /// once. SpeedButtonState is then rebuilt from the buttons currently on the bar and in the
        /// overflow list, matched by header, and the bar is refilled from it before the layout pass
        /// splits it again.
        /// </summary>
        private void SetCustomMenu()
        {
            ObservableCollection<MenuItem> collection = this.GetCustomMenuItems();

            if (collection == null) return;

            this.CustomMenuItems = new ObservableCollection<CustomMenuItem>();

            foreach (MenuItem item in collection)
            {
                // Entries follow the copy order, so an entry's index is the position of its
                // MenuItem among the MenuItems in MenuItems.
                this.CustomMenuItems.Add(new CustomMenuItem(item, false, this.SwitchSelectedCommand));

                if (item.IsChecked)
                {
                    // Runs with the copy, which carries the original's IsChecked; it toggles that
                    // entry and appends its index to SpeedButtonState.
                    this.SwitchSelectedCommand.Execute(item);
                }
            }

            foreach (Control control in this.MenuItems)
            {
                if (control is MenuItem && ((MenuItem)control).IsChecked)
                {
                    ((MenuItem)control).IsChecked = false;
                }
            }

            ObservableCollection<MenuItem> speedButtonMenu = new ObservableCollection<MenuItem>();
            ObservableCollection<MenuItem> currentSpeedButtonMenu = this.SpeedButtonMenu.ItemsSource as ObservableCollection<MenuItem>;
            ObservableCollection<MenuItem> currentHiddenButtonMenu = this.HiddenButtonMenu.ItemsSource as ObservableCollection<MenuItem>;

            int speedButtonCount = 0;
            int hiddenButtonCount = 0;

            if (currentSpeedButtonMenu != null)
            {
                speedButtonCount = currentSpeedButtonMenu.Count;
            }
            if (currentHiddenButtonMenu != null)
            {
                hiddenButtonCount = currentHiddenButtonMenu.Count;
            }

            // Example: 3 buttons on the bar and 2 in the overflow list give 5 positions; positions
            // 0 to 2 read the bar and 3 to 4 read the overflow list at j - 3.
            int totalSpeedMenuCount = speedButtonCount + hiddenButtonCount;

            if (totalSpeedMenuCount > 0)
            {
                ObservableCollection<int> newSpeedButtonState = new ObservableCollection<int>();

                for (int j = 0; j < totalSpeedMenuCount; j++)
                {
                    MenuItem oldItem;

                    if (j < currentSpeedButtonMenu.Count)
                    {
                        oldItem = currentSpeedButtonMenu[j];
                    }
                    else
                    {
                        oldItem = currentHiddenButtonMenu[j - speedButtonCount];
                    }

                    // Headers must be strings for these casts; with duplicate headers the first
                    // entry always wins, and a button with no matching entry is left out of the
                    // new state.
                    CustomMenuItem customItem = this.CustomMenuItems.FirstOrDefault(i => (string)i.Header == (string)oldItem.Header);

                    if (customItem != null)
                    {
                        int index = this.CustomMenuItems.IndexOf(customItem);

                        newSpeedButtonState.Add(index);
                    }
                }

                // Assigning a new collection fires OnSpeedButtonStateChanged, which runs
                // ResetSpeedButtonState before the loop below rebuilds the bar again.
                this.SpeedButtonState = newSpeedButtonState;
            }

            if (this.SpeedButtonState != null)
            {
                foreach (int i in this.SpeedButtonState)
                {
                    // Indices past the end of CustomMenuItems are skipped here, not removed.
                    if (i < this.CustomMenuItems.Count)
                    {
                        this.CustomMenuItems[i].IsSelected = true;
                        CustomMenuItem customItem = this.CustomMenuItems[i];

                        MenuItem item = collection.FirstOrDefault(aItem => (string)aItem.Header == (string)customItem.Header);

                        if (item != null)
                        {
                            SetOwnContextMenu(item);

                            speedButtonMenu.Add(item);

                            item.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(this.SpeedMenuItem_MouseLeftButtonDown), true);
                            item.AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(this.SpeedMenuItem_MouseLeftButtonUp), true);
                            item.ContextMenu.Closed += new RoutedEventHandler(this.SpeedButtonContextMenuClosed);
                            item.Checked += new RoutedEventHandler(this.SpeedButtonCheckedChange);
                        }
                    }
                }
            }

            this.SpeedButtonMenu.ItemsSource = speedButtonMenu;
            // All selected buttons start on the bar; the layout call below moves any overflow into
            // HiddenButtonMenu.
            this.HiddenButtonMenu.ItemsSource = null;
            this.CustomButton.ContextMenu.ItemsSource = this.CustomMenuItems;

            this.ReSetSpeedMenuTitleElementSize(new Size(this.Width, this.Height));
        }

        /// <summary>
        /// Rebuilds CustomMenuItems and the bar from SpeedButtonState alone, whenever the state is
        /// replaced or edited. Out-of-range indices are removed from the state rather than skipped;
        /// i only advances when the entry is kept, since a removal shifts the next entry into slot
        /// i.
        /// </summary>
        private void ResetSpeedButtonState()
        {
            ObservableCollection<MenuItem> collection = this.GetCustomMenuItems();

            if (collection == null) return;

            this.CustomMenuItems = new ObservableCollection<CustomMenuItem>();

            foreach (MenuItem item in collection)
            {
                this.CustomMenuItems.Add(new CustomMenuItem(item, false, this.SwitchSelectedCommand));
            }

            ObservableCollection<MenuItem> speedButtonMenu = new ObservableCollection<MenuItem>();

            if (this.SpeedButtonState != null)
            {
                for (int i = 0; i < this.SpeedButtonState.Count;)
                {
                    int index = this.SpeedButtonState[i];

                    if (index < this.CustomMenuItems.Count)
                    {
                        this.CustomMenuItems[index].IsSelected = true;
                        CustomMenuItem customItem = this.CustomMenuItems[index];

                        MenuItem item = collection.FirstOrDefault(aItem => (string)aItem.Header == (string)customItem.Header);

                        if (item != null)
                        {
                            SetOwnContextMenu(item);

                            speedButtonMenu.Add(item);

                            item.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(this.SpeedMenuItem_MouseLeftButtonDown), true);
                            item.AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(this.SpeedMenuItem_MouseLeftButtonUp), true);
                            item.ContextMenu.Closed += new RoutedEventHandler(this.SpeedButtonContextMenuClosed);
                            item.Checked += new RoutedEventHandler(this.SpeedButtonCheckedChange);

                            // Raising CanExecuteChanged lets Command_CanExecuteChanged, subscribed
                            // in GetCustomMenuItems, refresh the new buttons.
                            if (item.Command is DelegateCommand)
                            {
                                ((DelegateCommand)item.Command).RaiseCanExecuteChanged();
                            }
                        }

                        ++i;
                    }
                    else
                    {
                        // Removing raises CollectionChanged, which re-enters this method through
                        // SpeedButtonState_CollectionChanged unless the left button is down.
                        this.SpeedButtonState.Remove(this.SpeedButtonState[i]);
                    }
                }
            }

            this.SpeedButtonMenu.ItemsSource = speedButtonMenu;
            this.HiddenButtonMenu.ItemsSource = null;
            this.CustomButton.ContextMenu.ItemsSource = this.CustomMenuItems;

            this.ReSetSpeedMenuTitleElementSize(new Size(this.Width, this.Height));
        }

        /// <summary>
        /// Makes fresh MenuItem copies of every MenuItem in MenuItems, skipping other controls, so
        /// bar and overflow buttons never share a visual parent with the originals. Each call
        /// returns new objects; callers match them to existing buttons by header.
        /// </summary>
        private ObservableCollection<MenuItem> GetCustomMenuItems()
        {
            ObservableCollection<MenuItem> collection = new ObservableCollection<MenuItem>();

            foreach (Control control in this.MenuItems)
            {
                if (control is MenuItem)
                {
                    MenuItem oriItem = control as MenuItem;

                    MenuItem item = new MenuItem();

                    item.Header = oriItem.Header;
                    item.Icon = oriItem.Icon;
                    item.Command = oriItem.Command;
                    item.CommandParameter = oriItem.CommandParameter;
                    // Each MenuItem must carry a Command. Unsubscribing first keeps one
                    // subscription per command, however often copies are made.
                    item.Command.CanExecuteChanged -= this.Command_CanExecuteChanged;
                    item.Command.CanExecuteChanged += this.Command_CanExecuteChanged;

                    // A copy is checkable only while its command can execute.
                    if (oriItem.Command.CanExecute(oriItem.CommandParameter))
                    {
                        item.IsCheckable = true;
                    }
                    else
                    {
                        item.IsCheckable = false;
                    }

                    item.IsChecked = oriItem.IsChecked;
                    // Submenu entries are shared with the original; SetOwnContextMenu copies them
                    // once the button reaches the bar.
                    item.ItemsSource = oriItem.ItemsSource;

                    collection.Add(item);
                }
            }

            return collection;
        }

        /// <summary>
        /// Toggles one command's selection from the customise menus. Selecting appends a copy to
        /// the bar while the overflow toggle is collapsed, or to the end of the overflow list
        /// otherwise, and appends its index to SpeedButtonState; deselecting removes the button and
        /// the state entry at the matching position.
        /// </summary>
        private void ExecuteSwitchSelectedCommand(object obj)
        {
            MenuItem menuItemClicked = obj as MenuItem;
            if (menuItemClicked == null) return;

            // Whichever customise menu is open is closed first.
            if (this.CustomButton.IsChecked == true)
            {
                this.CustomButton.ContextMenu.Visibility = Visibility.Hidden;
                this.CustomButton.ContextMenu.IsOpen = false;
                this.CustomButton.IsChecked = false;
            }
            else if (this.HiddenCustomButton.IsChecked == true)
            {
                this.HiddenCustomButton.IsChecked = false;
                this.HiddenButton.IsChecked = false;
                this.HiddenCustomButton.ContextMenu.Visibility = Visibility.Hidden;
                this.HiddenCustomButton.ContextMenu.IsOpen = false;
            }

            CustomMenuItem customMenuItem = this.CustomMenuItems.FirstOrDefault(i => (string)i.Header == (string)menuItemClicked.Header);

            if (customMenuItem != null)
            {
                customMenuItem.IsSelected = !customMenuItem.IsSelected;

                ObservableCollection<MenuItem> currentSpeedButtonMenu = this.SpeedButtonMenu.ItemsSource as ObservableCollection<MenuItem>;
                if (currentSpeedButtonMenu == null)
                {
                    currentSpeedButtonMenu = new ObservableCollection<MenuItem>();
                }

                ObservableCollection<MenuItem> currentHiddenButtonMenu = this.HiddenButtonMenu.ItemsSource as ObservableCollection<MenuItem>;
                if (currentHiddenButtonMenu == null)
                {
                    currentHiddenButtonMenu = new ObservableCollection<MenuItem>();
                }

                ObservableCollection<MenuItem> collection = this.GetCustomMenuItems();

                if (customMenuItem.IsSelected)
                {
                    MenuItem item = collection.FirstOrDefault(i => (string)i.Header == (string)customMenuItem.Header);

                    if (this.HiddenButton.Visibility == Visibility.Collapsed)
                    {
                        SetOwnContextMenu(item);

                        currentSpeedButtonMenu.Add(item);

                        item.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(this.SpeedMenuItem_MouseLeftButtonDown), true);
                        item.AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(this.SpeedMenuItem_MouseLeftButtonUp), true);
                        item.ContextMenu.Closed += new RoutedEventHandler(this.SpeedButtonContextMenuClosed);
                        item.Checked += new RoutedEventHandler(this.SpeedButtonCheckedChange);
                    }
                    else
                    {
                        currentHiddenButtonMenu.Add(item);

                        item.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(this.HiddenButtonItem_MouseLeftButtonDown), true);
                        item.AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(this.HiddenButtonItem_MouseLeftButtonUp), true);
                        item.Checked += new RoutedEventHandler(this.SpeedButtonCheckedChange);
                    }

                    // The copy's index equals its CustomMenuItems index, since both follow the
                    // same order. Adding raises CollectionChanged, and unless the left button is
                    // down ResetSpeedButtonState rebuilds the bar from the new state.
                    int index = collection.IndexOf(item);

                    this.SpeedButtonState.Add(index);
                }
                else
                {
                    MenuItem item = currentSpeedButtonMenu.FirstOrDefault(i => (string)i.Header == (string)customMenuItem.Header);
                    MenuItem hiddenButtonItem = currentHiddenButtonMenu.FirstOrDefault(i => (string)i.Header == (string)customMenuItem.Header);

                    int index;

                    if (item != null)
                    {
                        // A bar button's position equals its SpeedButtonState position; Remove
                        // then deletes the first entry holding that value.
                        index = currentSpeedButtonMenu.IndexOf(item);
                        currentSpeedButtonMenu.Remove(item);

                        this.SpeedButtonState.Remove(this.SpeedButtonState[index]);
                    }
                    else if (hiddenButtonItem != null)
                    {
                        // Overflow positions follow the bar: with 3 bar buttons, overflow item 1
                        // is state position 4.
                        index = currentSpeedButtonMenu.Count();
                        index = index + currentHiddenButtonMenu.IndexOf(hiddenButtonItem);

                        currentHiddenButtonMenu.Remove(hiddenButtonItem);

                        this.SpeedButtonState.Remove(this.SpeedButtonState[index]);
                    }
                }

                if (menuItemClicked.Command is DelegateCommand)
                {
                    ((DelegateCommand)menuItemClicked.Command).RaiseCanExecuteChanged();
                }

                // Lists created above when ItemsSource was null are assigned back, so later calls
                // find them.
                this.SpeedButtonMenu.ItemsSource = currentSpeedButtonMenu;
                this.HiddenButtonMenu.ItemsSource = currentHiddenButtonMenu;

                this.ReSetSpeedMenuTitleElementSize(new Size(this.Width, this.Height));
            }
        }

        /// <summary>
        /// Refreshes the shown copies whenever a subscribed command's CanExecute may have changed.
        /// Each original is matched by header to a bar button, or failing that to an overflow item;
        /// the copy gets the command back and becomes checkable when it can execute, and loses
        /// command and parameter otherwise. The subscription lives on the command object, so
        /// clearing a copy's Command does not stop later notifications.
        /// </summary>
        private void Command_CanExecuteChanged(object sender, EventArgs e)
        {
            ObservableCollection<MenuItem> currentSpeedButtonMenu = this.SpeedButtonMenu.ItemsSource as ObservableCollection<MenuItem>;
            if (currentSpeedButtonMenu == null)
            {
                currentSpeedButtonMenu = new ObservableCollection<MenuItem>();
            }

            ObservableCollection<MenuItem> currentHiddenButtonMenu = this.HiddenButtonMenu.ItemsSource as ObservableCollection<MenuItem>;
            if (currentHiddenButtonMenu == null)
            {
                currentHiddenButtonMenu = new ObservableCollection<MenuItem>();
            }

            foreach (Control control in this.MenuItems)
            {
                if (control is MenuItem)
                {
                    MenuItem item = control as MenuItem;
                    MenuItem menuItem = currentSpeedButtonMenu.FirstOrDefault(i => (string)i.Header == (string)item.Header);

                    if (menuItem != null)
                    {
                        if (item.Command.CanExecute(item.CommandParameter))
                        {
                            menuItem.Command = item.Command;
                            menuItem.CommandParameter = item.CommandParameter;
                            menuItem.Command.CanExecuteChanged -= this.Command_CanExecuteChanged;
                            menuItem.Command.CanExecuteChanged += this.Command_CanExecuteChanged;
                            menuItem.IsCheckable = true;
                        }
                        else
                        {
                            menuItem.Command = null;
                            menuItem.CommandParameter = null;
                            menuItem.IsCheckable = false;
                        }
                    }
                    else
                    {
                        menuItem = currentHiddenButtonMenu.FirstOrDefault(i => (string)i.Header == (string)item.Header);

                        if (menuItem != null)
                        {
                            if (item.Command.CanExecute(item.CommandParameter))
                            {
                                menuItem.Command = item.Command;
                                menuItem.CommandParameter = item.CommandParameter;
                                menuItem.Command.CanExecuteChanged -= this.Command_CanExecuteChanged;
                                menuItem.Command.CanExecuteChanged += this.Command_CanExecuteChanged;
                                menuItem.IsCheckable = true;
                            }
                            else
                            {
                                menuItem.Command = null;
                                menuItem.CommandParameter = null;
                                menuItem.IsCheckable = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits the offered width between caption buttons, the quick-access panel and the title.
        /// With commands present, 60 units are reserved for the title and the rest, past the
        /// panel's fixed 43, sets how many 26-unit buttons fit; buttons are pulled from the front
        /// of the overflow list or pushed from the end of the bar until the title has at least 60.
        /// Without commands, only the customise button panel is shown, and only when it leaves the
        /// title more than 60.
        /// </summary>
        private void ReSetSpeedMenuTitleElementSize(Size availableSize)
        {
            double windowButtonLength = 0;

            if (this.CaptionButtonVisibility == ButtonVisibility.CloseButtonOnly)
            {
                windowButtonLength = 36;
            }
            else
            {
                windowButtonLength = 108;
            }

            double titleLength = availableSize.Width - windowButtonLength;

            double minSpeedButtonMenuLength = this.menuButtonWidth + this.customButtonWidth;

            if (this.MenuItems.Count > 0)
            {
                titleLength = availableSize.Width - windowButtonLength - this.titleTextBlockMinWidth;

                if (titleLength > minSpeedButtonMenuLength)
                {
                    // Example: width 400 with all caption buttons gives 400 - 108 - 60 = 232, and
                    // (232 - 43) / 26 ≈ 7.27, so room for 7 buttons.
                    double count = (titleLength - minSpeedButtonMenuLength) / this.speedButtonWidth;

                    ObservableCollection<MenuItem> collection = this.GetCustomMenuItems();

                    ObservableCollection<MenuItem> currentSpeedButtonMenu = this.SpeedButtonMenu.ItemsSource as ObservableCollection<MenuItem>;
                    if (currentSpeedButtonMenu == null)
                    {
                        currentSpeedButtonMenu = new ObservableCollection<MenuItem>();
                    }

                    ObservableCollection<MenuItem> currentHiddenButtonMenu = this.HiddenButtonMenu.ItemsSource as ObservableCollection<MenuItem>;
                    if (currentHiddenButtonMenu == null)
                    {
                        currentHiddenButtonMenu = new ObservableCollection<MenuItem>();
                    }

                    // Math.Round rounds halves to even, so 7.5 becomes 8 and 6.5 becomes 6;
                    // rounding up can exceed the room, and the loop below then pushes a button
                    // back.
                    if (Math.Round(count, 0) > currentSpeedButtonMenu.Count)
                    {
                        while (Math.Round(count, 0) - currentSpeedButtonMenu.Count > 0 && currentHiddenButtonMenu.Count > 0)
                        {
                            MenuItem hiddenButtonFristItem = currentHiddenButtonMenu[0];

                            // The fresh copy with the same header replaces the overflow object on
                            // the bar and gets its own submenu and drag handlers.
                            MenuItem item = collection.FirstOrDefault(i => (string)i.Header == (string)hiddenButtonFristItem.Header);

                            currentHiddenButtonMenu.Remove(hiddenButtonFristItem);
                            currentSpeedButtonMenu.Add(item);

                            SetOwnContextMenu(item);
                            item.ContextMenu.Closed += new RoutedEventHandler(this.SpeedButtonContextMenuClosed);

                            item.RemoveHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(this.HiddenButtonItem_MouseLeftButtonDown));
                            item.RemoveHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(this.HiddenButtonItem_MouseLeftButtonUp));
                            item.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(this.SpeedMenuItem_MouseLeftButtonDown), true);
                            item.AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(this.SpeedMenuItem_MouseLeftButtonUp), true);
                            item.Checked -= this.SpeedButtonCheckedChange;
                            item.Checked += new RoutedEventHandler(this.SpeedButtonCheckedChange);
                        }
                    }

                    // Example continued: 7 buttons give 43 + 182 = 225 and a title of 400 - 108 -
                    // 225 = 67, which keeps all 7; 8 buttons would leave 41, and one goes back.
                    double speedMenuLength = minSpeedButtonMenuLength + currentSpeedButtonMenu.Count * this.speedButtonWidth;

                    titleLength = availableSize.Width - windowButtonLength - speedMenuLength;

                    while (titleLength < this.titleTextBlockMinWidth && currentSpeedButtonMenu.Count > 0)
                    {
                        // The first overflowed button swaps the customise toggle for the overflow
                        // toggle, and CustomMenuItems moves to the overflow's customise menu.
                        if (this.HiddenButton.Visibility == Visibility.Collapsed)
                        {
                            this.HiddenButton.Visibility = Visibility.Visible;
                            this.CustomButton.Visibility = Visibility.Collapsed;
                            this.CustomButton.ContextMenu.ItemsSource = null;
                            this.HiddenCustomButton.ContextMenu.ItemsSource = this.CustomMenuItems;
                        }

                        MenuItem speedMenuLastItem = currentSpeedButtonMenu[currentSpeedButtonMenu.Count - 1];

                        MenuItem item = collection.FirstOrDefault(i => (string)i.Header == (string)speedMenuLastItem.Header);
                        currentSpeedButtonMenu.Remove(speedMenuLastItem);
                        // Inserted at the front, so the overflow keeps the bar's order when
                        // buttons are later pulled back from its front.
                        currentHiddenButtonMenu.Insert(0, item);

                        item.RemoveHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(this.SpeedMenuItem_MouseLeftButtonDown));
                        item.RemoveHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(this.SpeedMenuItem_MouseLeftButtonUp));
                        item.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(this.HiddenButtonItem_MouseLeftButtonDown), true);
                        item.AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(this.HiddenButtonItem_MouseLeftButtonUp), true);
                        item.Checked -= this.SpeedButtonCheckedChange;
                        item.Checked += new RoutedEventHandler(this.SpeedButtonCheckedChange);

                        speedMenuLength -= this.speedButtonWidth;
                        titleLength = availableSize.Width - windowButtonLength - speedMenuLength;
                    }

                    // The overflow toggle is shown exactly when the overflow list is non-empty,
                    // and only the visible customise menu keeps CustomMenuItems as its source.
                    if (currentHiddenButtonMenu.Count == 0)
                    {
                        this.HiddenButton.Visibility = Visibility.Collapsed;
                        this.CustomButton.Visibility = Visibility.Visible;
                        this.HiddenCustomButton.ContextMenu.ItemsSource = null;
                        this.CustomButton.ContextMenu.ItemsSource = this.CustomMenuItems;
                    }
                    else
                    {
                        this.HiddenButton.Visibility = Visibility.Visible;
                        this.CustomButton.Visibility = Visibility.Collapsed;
                        this.CustomButton.ContextMenu.ItemsSource = null;
                        this.HiddenCustomButton.ContextMenu.ItemsSource = this.CustomMenuItems;
                    }

                    this.SpeedButtonMenu.ItemsSource = currentSpeedButtonMenu;
                    this.HiddenButtonMenu.ItemsSource = currentHiddenButtonMenu;

                    // Panel width is the fixed 43 plus 26 per bar button left after both loops.
                    this.ButtonPanel.Width = speedMenuLength;
                    this.ButtonPanel.Visibility = Visibility.Visible;
                    titleLength = availableSize.Width - windowButtonLength - speedMenuLength;
                }
                else
                {
                    // Too narrow even for the fixed panel: it is hidden, and the title may use
                    // everything but the caption buttons.
                    this.ButtonPanel.Visibility = Visibility.Collapsed;
                    titleLength = availableSize.Width - windowButtonLength;
                }

                ObservableCollection<MenuItem> speedButtonMenu = this.SpeedButtonMenu.ItemsSource as ObservableCollection<MenuItem>;

                if (speedButtonMenu == null)
                {
                    speedButtonMenu = new ObservableCollection<MenuItem>();
                }

                // Measures the title text in the TextBlock's own font to decide whether it can be
                // centred across the whole width.
                FormattedText formattedText = new FormattedText(this.TitleTextBlock.Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(this.TitleTextBlock.FontFamily, this.TitleTextBlock.FontStyle, this.TitleTextBlock.FontWeight, this.TitleTextBlock.FontStretch), this.TitleTextBlock.FontSize, Brushes.Green);

                // Centres the title across the full width when the gap left of a centred text
                // clears the button panel and, on the other side, the caption buttons. Example:
                // width 400, text 100 wide, 3 buttons: 200 - 50 - 121 = 29 and 200 - 50 - 108 =
                // 42, so the left margin becomes 29.
                if (availableSize.Width / 2 - formattedText.Width / 2 - (speedButtonMenu.Count * this.speedButtonWidth + minSpeedButtonMenuLength) > 0 && availableSize.Width / 2 - formattedText.Width / 2 - windowButtonLength > 0)
                {
                    this.TitleTextBlock.Width = double.NaN;
                    this.TitleTextBlock.Margin = new Thickness(availableSize.Width / 2 - formattedText.Width / 2 - (speedButtonMenu.Count * this.speedButtonWidth + minSpeedButtonMenuLength), 0, 0, 0);
                    this.TitleTextBlock.Visibility = Visibility.Visible;
                }
                else if (titleLength > this.titleTextBlockMinWidth)
                {
                    this.TitleTextBlock.Width = titleLength;
                    this.TitleTextBlock.Margin = new Thickness(0, 0, 0, 0);
                    this.TitleTextBlock.Visibility = Visibility.Visible;
                }
                else if (titleLength > 0)
                {
                    if (this.ButtonPanel.Visibility == Visibility.Visible)
                    {
                        this.TitleTextBlock.Width = this.titleTextBlockMinWidth;
                        this.TitleTextBlock.Margin = new Thickness(0, 0, 0, 0);
                    }
                    else
                    {
                        this.TitleTextBlock.Width = titleLength;
                        this.TitleTextBlock.Margin = new Thickness(0, 0, 0, 0);
                    }
                }
                else
                {
                    this.TitleTextBlock.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // No commands: the 43-unit panel only appears when it leaves the title more than
                // 60. Example: width 200 with all caption buttons gives title 92 and 49 spare, so
                // the panel is hidden and the title takes 92; exactly 60 spare falls to the third
                // branch, which leaves the panel's visibility unchanged.
                double customWidth = titleLength - minSpeedButtonMenuLength;

                if (customWidth < this.titleTextBlockMinWidth && customWidth > 0)
                {
                    this.TitleTextBlock.Width = titleLength;
                    this.ButtonPanel.Visibility = Visibility.Collapsed;
                    this.TitleTextBlock.Visibility = Visibility.Visible;
                }
                else if (customWidth > this.titleTextBlockMinWidth)
                {
                    this.HiddenCustomButton.ContextMenu.ItemsSource = null;
                    this.CustomButton.ContextMenu.ItemsSource = this.CustomMenuItems;
                    this.HiddenButton.Visibility = Visibility.Collapsed;
                    this.CustomButton.Visibility = Visibility.Visible;
                    this.TitleTextBlock.Width = customWidth;
                    this.ButtonPanel.Width = minSpeedButtonMenuLength;
                    this.ButtonPanel.Visibility = Visibility.Visible;
                    this.TitleTextBlock.Visibility = Visibility.Visible;
                }
                else if (titleLength > 0)
                {
                    this.TitleTextBlock.Width = titleLength;
                    this.TitleTextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    this.TitleTextBlock.Visibility = Visibility.Collapsed;
                }
            }

            // The caption button panel's width is what MeasureOverride reports as the minimum
            // width.
            this.WindowButonPanel.Width = windowButtonLength;
        }

        /// <summary>
        /// Maximised windows get the fixed 8-unit border; any other state restores the thickness
        /// saved on load, so SpeedMenuTitle_Loaded must have captured it first.
        /// </summary>
        private void SetWindowBorderThickness()
        {
            if (Window.GetWindow(this).WindowState == WindowState.Maximized)
            {
                Window.GetWindow(this).BorderThickness = this.fullScreenThickness;
            }
            else
            {
                Window.GetWindow(this).BorderThickness = this.ownerThickness;
            }
        }

        /// <summary>
        /// Caption height covers the window's top border plus this control's height, less the
        /// resize border. Example: border 8, height 30 and resize border 5 give 38 - 5 = 33. The
        /// window must have a WindowChrome attached.
        /// </summary>
        private void SetWindowChromeCaptionHeight()
        {
            Window mainWindow = Window.GetWindow(this);
            WindowChrome windowChrome = WindowChrome.GetWindowChrome(Window.GetWindow(this));

            windowChrome.CaptionHeight = mainWindow.BorderThickness.Top + this.Height - windowChrome.ResizeBorderThickness.Top;
        }

        /// <summary>
        /// Tests each ButtonType bit of CaptionButtonVisibility. Both values contain the Close bit,
        /// so the close button shows for either; only AllButton shows minimise and the
        /// maximise/restore pair, and of that pair only the button matching the current window
        /// state.
        /// </summary>
        private void SetCaptionButtonVisibility()
        {
            if ((speedMenuTitle.CaptionButtonVisibility & ButtonVisibility.CloseButtonOnly) == ButtonVisibility.CloseButtonOnly)
            {
                this.speedMenuTitle.CloseWindowButton.Visibility = Visibility.Visible;
            }
            else
            {
                this.speedMenuTitle.CloseWindowButton.Visibility = Visibility.Collapsed;
            }

            if ((this.speedMenuTitle.CaptionButtonVisibility & (ButtonVisibility)ButtonType.Maximum) == (ButtonVisibility)ButtonType.Maximum)
            {
                if (Window.GetWindow(this).WindowState == WindowState.Maximized)
                {
                    this.MaximumWindowButton.Visibility = Visibility.Collapsed;
                    this.ResizeWindowButton.Visibility = Visibility.Visible;
                }
                else
                {
                    this.MaximumWindowButton.Visibility = Visibility.Visible;
                    this.ResizeWindowButton.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                this.speedMenuTitle.MaximumWindowButton.Visibility = Visibility.Collapsed;
                this.speedMenuTitle.ResizeWindowButton.Visibility = Visibility.Collapsed;
            }

            if ((this.speedMenuTitle.CaptionButtonVisibility & (ButtonVisibility)ButtonType.Minimum) == (ButtonVisibility)ButtonType.Minimum)
            {
                this.speedMenuTitle.MinimamWindowButton.Visibility = Visibility.Visible;
            }
            else
            {
                this.speedMenuTitle.MinimamWindowButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Flags combined by ButtonVisibility; powers of two, so each caption button is one bit.
        /// </summary>
        private enum ButtonType
        {
            Close = 1,
            Maximum = 2,
            Minimum = 4,
        }
    }
}
