/*
 * Extends Popup with its own IsOpen property that is copied onto the base Popup.IsOpen, an
 * optional auto-close timer, and an IsOpenMode that keeps the popup shown only while its placement
 * target is visible. Turning IsOpenMode on hooks the owner window, the nearest enclosing
 * ScrollViewer and the ancestor Expanders, and their events lead into ControlPopupOpen, which
 * decides whether the popup is open. Window moves and resizes make the popup recompute its
 * placement at once. Scrolling also does so on the next tick of a 500 ms timer, through the
 * isUpdate flag. OnOpened creates the timers and OnClosed stops and drops them, so they exist only
 * while the popup is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Reflection;
using System.Windows.Media;
using SolveRex.Utilities.Helpers;
namespace SolveRex.CustomControls {
   /// <summary>
   /// Popup 
   /// </summary>
   public class CustomPopup : Popup {

      // IsOpenプロパティのDependency Property
      public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
          "IsOpen", typeof(bool), typeof(CustomPopup), new PropertyMetadata(false, new PropertyChangedCallback(IsOpenPropertyChanged)));

      /// <summary>
      /// IsOpenプロパティ
      /// </summary>
      public bool IsOpen {
         // Reads and writes the IsOpen registered on CustomPopup, not Popup.IsOpenProperty;
         // IsOpenPropertyChanged copies each change onto the base Popup.IsOpen, which is what
         // opens or closes the popup.
         get { return (bool)GetValue(CustomPopup.IsOpenProperty); }
         set { SetValue(CustomPopup.IsOpenProperty, value); }
      }

      /// <summary>
      /// Delay in milliseconds before an auto-closing popup hides itself, 1500 by default. It is
      /// read only in OnOpened, so a change made while the popup is open applies from the next
      /// opening.
      /// </summary>
      public static readonly DependencyProperty AutoCloseTimeProperty = DependencyProperty.Register(
          "AutoCloseTime", typeof(int), typeof(CustomPopup), new PropertyMetadata(1500));

      public int AutoCloseTime {
         get { return (int)GetValue(CustomPopup.AutoCloseTimeProperty); }
         set { SetValue(CustomPopup.AutoCloseTimeProperty, value); }
      }

      /// <summary>
      /// When true, ControlPopupOpen opens the popup whenever its target is on screen and closes it
      /// otherwise; when false, ControlPopupOpen closes it.
      /// </summary>
      public static readonly DependencyProperty IsOpenModeProperty = DependencyProperty.Register(
          "IsOpenMode", typeof(bool), typeof(CustomPopup), new PropertyMetadata(false, IsOpenModePropertyChanged));

      public bool IsOpenMode {
         get { return (bool)GetValue(CustomPopup.IsOpenModeProperty); }
         set { SetValue(CustomPopup.IsOpenModeProperty, value); }
      }

      /// <summary>
      /// Checked only in OnOpened; when true, a timer closes the popup once after AutoCloseTime.
      /// </summary>
      public static readonly DependencyProperty IsAutoCloseProperty = DependencyProperty.Register(
          "IsAutoClose", typeof(bool), typeof(CustomPopup), new PropertyMetadata(false));

      public bool IsAutoClose {
         get { return (bool)GetValue(CustomPopup.IsAutoCloseProperty); }
         set { SetValue(CustomPopup.IsAutoCloseProperty, value); }
      }

      /// <summary>
      /// Auto-close timer; set only between an auto-closing OnOpened and either its first tick or
      /// OnClosed.
      /// </summary>
      private DispatcherTimer timer;

      private DispatcherTimer popupControlTimer;

      /// <summary>
      /// Stays null when no ScrollViewer is found, so the search is repeated on each later
      /// evaluation.
      /// </summary>
      private ScrollViewer ownerScrollViewer;
      /// <summary>
      /// Nearest first; built once and then reused, because the list search never returns null,
      /// only possibly an empty list.
      /// </summary>
      private List<Expander> ownerExpanders;
      /// <summary>
      /// Last placement target that was a Grid; when set, its position stands in for the target's
      /// in the visibility check.
      /// </summary>
      private Grid ownerDockGrid;
      private Window ownerWindow;

      public CustomPopup() {

      }

      /// <summary>
      /// オープンイベント
      /// </summary>
      /// <param name="e"></param>
      protected override void OnOpened(EventArgs e) {
         if(this.IsAutoClose) {
            timer = new DispatcherTimer(DispatcherPriority.Normal);
            timer.Interval = TimeSpan.FromMilliseconds(this.AutoCloseTime);
            timer.Tick += new EventHandler(Timer_Tick);
            timer.Start();
         }

         // Created on every opening, whatever IsOpenMode is; its Tick does nothing until
         // OnScrollChanged sets isUpdate.
         popupControlTimer = new DispatcherTimer(DispatcherPriority.Normal);
         popupControlTimer.Interval = TimeSpan.FromMilliseconds(500);
         popupControlTimer.Tick += new EventHandler(PopupControlTimer_Tick);
         popupControlTimer.Start();

         base.OnOpened(e);
      }

      /// <summary>
      /// クローズイベント
      /// </summary>
      /// <param name="e"></param>
      protected override void OnClosed(EventArgs e) {
         // Keeps this class's IsOpen in step when the base popup closes by itself, for example on
         // losing focus with StaysOpen false.
         if(this.IsOpen) {
            this.IsOpen = false;
         }

         if(popupControlTimer != null) {
            popupControlTimer.Stop();
            popupControlTimer = null;
         }

         if(timer != null) {
            timer.Stop();
            timer = null;
         }

         base.OnClosed(e);
      }

      /// <summary>
      /// WPF calls this only on a real change, so each call either detaches the hooks (old value
      /// true) or attaches them (new value true), then re-evaluates visibility.
      /// </summary>
      private static void IsOpenModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
         CustomPopup popup = d as CustomPopup;

         if(popup == null) { return; }

         //Popup内のオブジェクトを取得
         UIElement pt = popup.PlacementTarget;

         // The target is kept only when it is a Grid, and this runs before the null check.
         popup.ownerDockGrid = pt as Grid;
         if(pt == null) { return; }

         //オーナーウィンドウを取得し、イベントハンドラを付ける。
         Window window = Window.GetWindow(pt);
         popup.ownerWindow = window;

         if(popup.ownerScrollViewer == null) {
            DataGrid dataGrid = popup.GetDependencyObjectFromVisualTree(popup, typeof(DataGrid)) as DataGrid;

            if(dataGrid != null) {
               // Walking up from the DataGrid finds the ScrollViewer that encloses the DataGrid;
               // the DataGrid's own templated ScrollViewer lies below it and is not reached.
               popup.ownerScrollViewer = popup.GetDependencyObjectFromVisualTree(dataGrid, typeof(ScrollViewer)) as ScrollViewer;
            } else {
               popup.ownerScrollViewer = popup.GetDependencyObjectFromVisualTree(popup, typeof(ScrollViewer)) as ScrollViewer;
            }
         }

         if(popup.ownerExpanders == null) {
            List<DependencyObject> expanders = popup.GetDependencyObjectListFromVisualTree(popup, typeof(Expander));

            if(expanders != null) {
               popup.ownerExpanders = new List<Expander>();
               foreach(DependencyObject dependencyObject in expanders) {
                  popup.ownerExpanders.Add(dependencyObject as Expander);
               }
            }
         }

         // Removing with new delegate instances works because delegates to the same method on the
         // same target compare equal.
         if(e.OldValue != null && (bool)e.OldValue) {
            if(window != null) {
               window.LocationChanged -= new EventHandler(popup.OnFollowWindowChanged);
               window.SizeChanged -= new SizeChangedEventHandler(popup.OnFollowWindowChanged);
               window.Deactivated -= new EventHandler(popup.OnActivaWindowChanged);
               window.Activated -= new EventHandler(popup.OnActivaWindowChanged);
               window.StateChanged -= new EventHandler(popup.OnWindowStateChanged);
            }

            if(popup.ownerScrollViewer != null) {
               popup.ownerScrollViewer.ScrollChanged -= new ScrollChangedEventHandler(popup.OnScrollChanged);
            }

            if(popup.ownerExpanders != null) {
               foreach(Expander expander in popup.ownerExpanders) {
                  expander.Expanded -= new RoutedEventHandler(popup.OnExpandedChanged);
                  expander.Collapsed -= new RoutedEventHandler(popup.OnExpandedChanged);
               }
            }
         }

         if(e.NewValue != null && (bool)e.NewValue) {
            if(window != null) {
               window.LocationChanged += new EventHandler(popup.OnFollowWindowChanged);
               window.SizeChanged += new SizeChangedEventHandler(popup.OnFollowWindowChanged);
               window.Deactivated += new EventHandler(popup.OnActivaWindowChanged);
               window.Activated += new EventHandler(popup.OnActivaWindowChanged);
               window.StateChanged += new EventHandler(popup.OnWindowStateChanged);
            }

            if(popup.ownerScrollViewer != null) {
               popup.ownerScrollViewer.ScrollChanged += new ScrollChangedEventHandler(popup.OnScrollChanged);
            }

            if(popup.ownerExpanders != null) {
               foreach(Expander expander in popup.ownerExpanders) {
                  expander.Expanded += new RoutedEventHandler(popup.OnExpandedChanged);
                  expander.Collapsed += new RoutedEventHandler(popup.OnExpandedChanged);
               }
            }
         }

         // With IsOpenMode now false, this simply closes the popup.
         popup.ControlPopupOpen();
      }

      /// <summary>
      /// Before copying the value onto the base Popup.IsOpen, this sets the private static
      /// SystemParameters field found by reflection to false when menus are set to drop
      /// right-aligned. Because the field is static, the change is shared by the whole process. The
      /// null check covers the case where the field is not found.
      /// </summary>
      private static void IsOpenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
         CustomPopup popup = d as CustomPopup;
         if(popup != null) {
            if(SystemParameters.MenuDropAlignment && MenuDropAlignmentField != null) {
               MenuDropAlignmentField.SetValue(null, false);
            }

            ((Popup)popup).IsOpen = (bool)e.NewValue;
         }
      }

      private void OnActivaWindowChanged(object sender, EventArgs e) {
         ControlPopupOpen();
      }

      private void OnWindowStateChanged(object sender, EventArgs e) {
         ControlPopupOpen();
      }

      private void OnExpandedChanged(object sender, EventArgs e) {
         ControlPopupOpen();
      }

      /// <summary>
      /// Changing HorizontalOffset makes Popup recompute its screen position. Stepping it one unit
      /// and back, for example 10 to 11 to 10, moves the popup with the window and leaves the
      /// offset unchanged.
      /// </summary>
      private void OnFollowWindowChanged(object sender, EventArgs e) {
         //Popupの表示位置を更新
         double HorizontalOffsetValue = HorizontalOffset;
         HorizontalOffset = HorizontalOffsetValue + 1;
         HorizontalOffset = HorizontalOffsetValue;
      }

      private void OnScrollChanged(object sender, ScrollChangedEventArgs e) {
         ControlPopupOpen();
         // Asks for one more reposition on the next 500 ms tick, which clears the flag after
         // acting.
         isUpdate = true;
      }

      /// <summary>
      /// スクロールした際、Popupコントロールの親となるコントロールが画面上にない場合、そのPopupコントロールを非表示にする。
      /// </summary>
      private void ControlPopupOpen() {
         //Popup内のオブジェクトを取得
         UIElement pt = PlacementTarget;
         if(pt == null) { return; }

         Grid grid;
         if((grid = pt as Grid) != null) {
            ownerDockGrid = grid;
         }

         //PopupModeで開くモードがONの時のみ、スクロール時に非表示にする処理を実行する。
         if(this.IsOpenMode == false) {
            this.IsOpen = false;
            return;
         }

         //オーナーウィンドウを取得
         Window window = Window.GetWindow(pt);
         // Each failing check closes the popup and returns. The popup opens only when the window
         // exists, is not minimized and is active, no ancestor Expander is collapsed, and the
         // target lies within the scroll viewport.
         ownerWindow = window;
         if(ownerWindow == null) {
            this.IsOpen = false;
            return;
         }

         //ウィンドウが最小化されている場合は、Popupを表示しない。
         if(ownerWindow.WindowState == WindowState.Minimized) {
            this.IsOpen = false;
            return;
         }

         //ウィンドウがアクティブでない場合は、Popupを表示しない。
         if(ownerWindow.IsActive == false) {
            this.IsOpen = false;
            return;
         }

         if(ownerScrollViewer == null) {
            DataGrid dataGrid = this.GetDependencyObjectFromVisualTree(this, typeof(DataGrid)) as DataGrid;

            if(dataGrid != null) {
               ownerScrollViewer = GetDependencyObjectFromVisualTree(dataGrid, typeof(ScrollViewer)) as ScrollViewer;
            } else {
               ownerScrollViewer = GetDependencyObjectFromVisualTree(this, typeof(ScrollViewer)) as ScrollViewer;
            }
         }

         if(ownerExpanders == null) {
            List<DependencyObject> expanders = this.GetDependencyObjectListFromVisualTree(this, typeof(Expander));

            if(expanders != null) {
               ownerExpanders = new List<Expander>();
               foreach(DependencyObject dependencyObject in expanders) {
                  ownerExpanders.Add(dependencyObject as Expander);
               }
            }
         }

         if(ownerExpanders != null) {
            foreach(Expander expander in ownerExpanders) {
               if(expander.IsExpanded == false) {
                  this.IsOpen = false;
                  return;
               }
            }
         }

         if(ownerScrollViewer != null) {
            // Both origins are in window coordinates, so their difference is the target's vertical
            // distance from the scroll viewer's top.
            Point ownerPoint = (ownerDockGrid ?? pt).TranslatePoint(new Point(0, 0), ownerWindow);
            Point scrollPoint = ownerScrollViewer.TranslatePoint(new Point(0, 0), ownerWindow);

            //Popupの表示位置を更新
            double HorizontalOffsetValue = HorizontalOffset;
            HorizontalOffset = HorizontalOffsetValue + 1;
            HorizontalOffset = HorizontalOffsetValue;

            //Popupコントロールの親コントロールが表示範囲内にあるかチェック
            double popupPosY = ownerPoint.Y - scrollPoint.Y;

            // Only the top-left corner is tested, and only vertically. Example: a target at window
            // y 300 and a scroll viewer at y 100 give popupPosY 200; with ViewportHeight 150 the
            // popup closes, with 250 it opens. A negative value means the target has scrolled
            // above the viewport.
            if(popupPosY > ownerScrollViewer.ViewportHeight || popupPosY < 0) {
               this.IsOpen = false;
            } else {
               this.IsOpen = true;
            }
         } else {
            // With no scroll viewer found, the popup is shown once the window and expander checks
            // pass.
            this.IsOpen = true;
         }
      }

      /// <summary>
      /// Returns startObject itself when it already has the type, otherwise the nearest visual
      /// ancestor of that type, or null when the walk passes the root without a match.
      /// </summary>
      private DependencyObject GetDependencyObjectFromVisualTree(DependencyObject startObject, Type type) {
         DependencyObject parent = startObject;

         while(parent != null) {
            if(type.IsInstanceOfType(parent)) {
               break;
            } else {
               parent = VisualTreeHelper.GetParent(parent);
            }
         }

         return parent;
      }

      /// <summary>
      /// Collects startObject and each visual ancestor of the type, nearest first.
      /// </summary>
      private List<DependencyObject> GetDependencyObjectListFromVisualTree(DependencyObject startObject, Type type) {
         List<DependencyObject> dependencyObjectList = new List<DependencyObject>();

         DependencyObject parent = startObject;

         while(parent != null) {
            if(type.IsInstanceOfType(parent)) {
               dependencyObjectList.Add(parent);
            }

            parent = VisualTreeHelper.GetParent(parent);
         }

         return dependencyObjectList;
      }

      /// <summary>
      /// Looked up once for the type; null when SystemParameters has no such private static field.
      /// </summary>
      private static readonly FieldInfo MenuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);

      private bool isUpdate;

      /// <summary>
      /// Popup画面の位置調整処理
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void PopupControlTimer_Tick(object sender, EventArgs e) {
         // Several scrolls between ticks still give only one reposition per tick, and none while
         // the popup is closed.
         if(this.IsOpen == false) { return; }

         if(isUpdate == false) { return; }

         //Popupの表示位置を更新
         double HorizontalOffsetValue = HorizontalOffset;
         HorizontalOffset = HorizontalOffsetValue + 1;
         HorizontalOffset = HorizontalOffsetValue;

         isUpdate = false;
      }

      /// <summary>
      /// 表示時間が経過した時のイベント(自動クローズ)
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void Timer_Tick(object sender, EventArgs e) {
         // Skips a tick that arrives after OnClosed has already cleared the timer; closing through
         // this class's IsOpen makes the base popup follow.
         if(this.timer != null) {
            this.timer.Stop();
            this.timer = null;

            this.IsOpen = false;
         }
      }
   }
}
