/*
 * A DataGrid that reports touch through a bindable IsTouched flag and, when IsDispCorrectEnabled
 * is on at load time, briefly changes its own width after horizontal scrolling to force a redraw.
 * On Loaded it finds the ScrollViewer named DG_ScrollViewer in its template and creates two 100 ms
 * DispatcherTimers; a horizontal scroll above the threshold starts the first, which sets Width
 * just below ActualWidth, and a later scroll event starts the second, which returns Width to NaN.
 * Unloaded stops both timers, unhooks the scroll handler and drops the references, so the next
 * Loaded builds them again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolveRex.Utilities.Helpers;
using Timer = System.Windows.Threading.DispatcherTimer;

namespace SolveRex.CustomControls
{
    /// <summary>
    /// Bidable付CustomDataGrid
    /// </summary>
    public class CustomDataGrid : DataGrid
    {

        #region Instance

        /// <summary>
        /// Read only in the Loaded handler, default true; changing it after the grid is loaded
        /// takes effect at the next Loaded.
        /// </summary>
        public static readonly DependencyProperty IsDispCorrectEnabledProperty =
            DependencyProperty.Register(
            "IsDispCorrectEnabled",
            typeof(bool),
            typeof(CustomDataGrid),
            new PropertyMetadata(true));

        /// <summary>
        /// 表示補正有効
        /// </summary>
        public bool IsDispCorrectEnabled
        {
            get { return (bool)GetValue(IsDispCorrectEnabledProperty); }
            set { SetValue(IsDispCorrectEnabledProperty, value); }
        }


        public static readonly DependencyProperty IsTouchedProperty =
            DependencyProperty.Register(
            "IsTouched",
            typeof(bool),
            typeof(CustomDataGrid),
            new PropertyMetadata(false));

        /// <summary>
        /// タッチされているか
        /// </summary>
        public bool IsTouched
        {
            get { return (bool)GetValue(IsTouchedProperty); }
            set { SetValue(IsTouchedProperty, value); }
        }


        /// <summary>
        /// 先頭まで表示領域を戻す
        /// </summary>
        public void ScrollToHome()
        {
            // Uses the viewer cached by Loaded if there is one, otherwise looks it up now, so it
            // also works when display correction is off. Does nothing if the template has no
            // ScrollViewer named DG_ScrollViewer.
            if (scrollViewer == null)
                scrollViewer = TreeHelper.FindVisualChild<ScrollViewer>(this, "DG_ScrollViewer");
            if (scrollViewer != null)
                scrollViewer.ScrollToHome();
        }

        /// <summary>
        /// タッチ時のイベント
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            // There is no TouchLeave override here, so only TouchUp clears the flag.
            this.IsTouched = true;
            base.OnTouchDown(e);
        }

        /// <summary>
        /// タッチ解除時のイベント
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchUp(TouchEventArgs e)
        {
            this.IsTouched = false;
            base.OnTouchUp(e);
        }

        #endregion //Instance

        #region Private

        /// <summary>
        /// The timers and the cached viewer are set only between Loaded and Unloaded, and the
        /// timers only when the scroll viewer was found; otherwise they are null.
        /// </summary>
        private Timer redrawTimer;
        private Timer redrawAfterTimer;
        private ScrollViewer scrollViewer;
        /// <summary>
        /// Subtracted from ActualWidth to get a different Width that looks the same: for example
        /// 800 becomes 799.9999999999, which still changes the property and so makes layout run
        /// again.
        /// </summary>
        private double redrawOffset = 0.0000000001;
        /// <summary>
        /// Minimum absolute HorizontalChange, in device-independent units, that counts as a
        /// horizontal scroll; a change of 0.05 does not start the redraw timer.
        /// </summary>
        private double redrawThreshold = 0.1;

        /// <summary>
        /// Hooked in the constructor so that every Loaded and Unloaded pair sets up and tears down
        /// the timers and the scroll subscription.
        /// </summary>
        public CustomDataGrid()
        {
            this.Loaded += CustomDataGrid_Loaded;
            this.Unloaded += CustomDataGrid_UnLoaded;
        }

        /// <summary>
        /// Viewに組み込まれた時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CustomDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // The null checks keep a second set of Tick handlers from being attached if Loaded
            // runs again while the timers still exist.
            if (IsDispCorrectEnabled)
            {
                scrollViewer = TreeHelper.FindVisualChild<ScrollViewer>(this, "DG_ScrollViewer");
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollChanged += DataGrid_ScrollChanged;

                    if (redrawTimer == null)
                    {
                        redrawTimer = new Timer();
                        redrawTimer.Interval = TimeSpan.FromMilliseconds(100);
                        redrawTimer.Tick += DataGrid_ReDraw;
                    }

                    if (redrawAfterTimer == null)
                    {
                        redrawAfterTimer = new Timer();
                        redrawAfterTimer.Interval = TimeSpan.FromMilliseconds(100);
                        redrawAfterTimer.Tick += DataGrid_ReDrawAfter;
                    }
                }
            }
        }

        /// <summary>Viewから取り除かれるときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CustomDataGrid_UnLoaded(object sender, RoutedEventArgs e)
        {
            // Timers are stopped before the reference is dropped, because a running
            // DispatcherTimer stays referenced by the dispatcher and would keep ticking into this
            // grid.
            if (this.redrawTimer != null)
            {
                this.redrawTimer.Stop();
                this.redrawTimer = null;
            }
            if (this.redrawAfterTimer != null)
            {
                this.redrawAfterTimer.Stop();
                this.redrawAfterTimer = null;
            }
            if (this.scrollViewer != null)
            {
                this.scrollViewer.ScrollChanged -= DataGrid_ScrollChanged;
                this.scrollViewer = null;
            }
        }

        /// <summary>
        /// スクロールが行われた時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Example: a HorizontalChange of -30 with the first timer idle starts it, and 100 ms
            // later Width is pinned just below ActualWidth. Any following scroll event that does
            // not start the first timer sees a non-NaN Width and starts the second, which restores
            // automatic width 100 ms later.
            if (Math.Abs(e.HorizontalChange) > this.redrawThreshold && !this.redrawTimer.IsEnabled)
                this.redrawTimer.Start();
            else if (!this.Width.Equals(double.NaN))
                this.redrawAfterTimer.Start();
        }

        /// <summary>
        /// One-shot: the timer stops on its first tick, so each start produces exactly one width
        /// change.
        /// </summary>
        private void DataGrid_ReDraw(object sender, EventArgs e)
        {
            var width = ActualWidth;
            this.Width = width - this.redrawOffset;
            this.redrawTimer.Stop();
        }

        private void DataGrid_ReDrawAfter(object sender, EventArgs e)
        {
            // NaN removes the explicit width, so the grid takes its size from layout again.
            this.Width = double.NaN;
            this.redrawAfterTimer.Stop();
        }

        #endregion //Private
    }
}
