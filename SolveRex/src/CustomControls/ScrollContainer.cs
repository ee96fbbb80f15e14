/*
 * Horizontal scroller whose template supplies a ScrollViewer and left and right buttons. Each
 * button click animates the offset by OffsetDelta over ScrollDuration milliseconds. A Storyboard
 * animates the private CurrentHorizontalOffset property, and its change callback pushes each
 * animated value into the viewer. Every ScrollChanged of the viewer enables or disables the
 * buttons according to whether the view sits at either end.
 */
namespace SolveRex.CustomControls {
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media.Animation;

  [TemplatePart(Name = "PART_ScrollViewer", Type = typeof(ScrollViewer))]
  [TemplatePart(Name = "PART_LeftButton",Type = typeof(Button))]
  [TemplatePart(Name = "PART_RightButton", Type = typeof(Button))]    
  public class ScrollContainer : ContentControl{

    public static readonly DependencyProperty OffsetDeltaProperty = DependencyProperty.Register("OffsetDelta", typeof(double), typeof(ScrollContainer),new PropertyMetadata(50d));
    public double OffsetDelta {
      get { return (double)GetValue(OffsetDeltaProperty); }
      set { SetValue(OffsetDeltaProperty, value); }
    }
    public static readonly DependencyProperty ScrollDurationProperty = DependencyProperty.Register("ScrollDuration", typeof(int), typeof(ScrollContainer), new PropertyMetadata(200));
    public int ScrollDuration {
      get { return (int)GetValue(ScrollDurationProperty); }
      set { SetValue(ScrollDurationProperty, value); }
    }
    /// <summary>
    /// ScrollViewer.HorizontalOffset is read-only and cannot be animated, so this private property
    /// is animated instead and its callback calls ScrollToHorizontalOffset.
    /// </summary>
    public static readonly DependencyProperty CurrentHorizontalOffsetProperty = DependencyProperty.Register("CurrentHorizontalOffsetOffset", typeof(double), typeof(ScrollContainer), new PropertyMetadata(OnHorizontalChanged));
    private double CurrentHorizontalOffset {
      get { return (double)GetValue(CurrentHorizontalOffsetProperty); }
      set { SetValue(CurrentHorizontalOffsetProperty, value); }
    }

    static ScrollContainer() {
      // Makes the control take its default style, and so its template with the three named parts,
      // from the theme style keyed by this type.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ScrollContainer), new FrameworkPropertyMetadata(typeof(ScrollContainer)));
    }


    public override void OnApplyTemplate() {
      base.OnApplyTemplate();
      // Parts are looked up by name in the applied template; any missing part just leaves its
      // behavior out.
      ScrollViewer sv = Template.FindName(ScrollViewerTemplateName, this as FrameworkElement) as ScrollViewer;
      if (sv != null) {
        sv.ScrollChanged += ScrollViewer_ScrollChanged;
        sv.ManipulationBoundaryFeedback += ScrollViewer_ManipulationBoundaryFeedback;
      } 
      var leftButton = Template.FindName(LeftButtonTemplateName, this as FrameworkElement) as Button;
      if (leftButton != null) {
        leftButton.Click += (s, ev) => {
          ScrollOffset(-OffsetDelta);
        };
      } 
      var rightButton = Template.FindName(RightButtonTemplateName, this as FrameworkElement) as Button;
      if (rightButton != null) {
        rightButton.Click += (s, ev) => {
          ScrollOffset(OffsetDelta);
        };
      }
    }

    /// <summary>
    /// Does nothing when the template has no viewer part.
    /// </summary>
    public void ScrollToLeftEnd() {
      var sv = Template.FindName(ScrollViewerTemplateName, this as FrameworkElement) as ScrollViewer;
      if (sv == null) return;
      sv.ScrollToLeftEnd();
    }
    public void ScrollToRightEnd() {
      var sv = Template.FindName(ScrollViewerTemplateName, this as FrameworkElement) as ScrollViewer;
      if (sv == null) return;
      sv.ScrollToRightEnd();
    }

    private static void OnHorizontalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      var scroll = d as ScrollContainer;
      if (scroll != null) {
        (scroll.Template.FindName(ScrollViewerTemplateName, scroll) as ScrollViewer).ScrollToHorizontalOffset((double)e.NewValue);
      }
    }

    private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e) {
      // Marking the feedback handled stops touch panning past the end from moving the whole
      // window.
      e.Handled = true;
    }

    private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) {
      ResetIsEnable();
    }

    /// <summary>
    /// e.g. at offset 120 with the default delta of 50, the right button animates from 120 to 170
    /// over 200 ms.
    /// </summary>
    private void ScrollOffset(double delta) {
      var sv = Template.FindName(ScrollViewerTemplateName, this as FrameworkElement) as ScrollViewer;
      if (sv != null) {
        double newOffset = sv.HorizontalOffset + delta;
        ScrollToPosition(newOffset, sv);
      }
    }

    private void ScrollToPosition(double x, ScrollViewer scrollViewer) {
      var sb = new DoubleAnimation();
      // Starts from the viewer's real offset, not from CurrentHorizontalOffset, so a click during
      // a running animation continues from where the view actually is.
      sb.From = scrollViewer.HorizontalOffset;
      sb.To = x;
      sb.Duration = new Duration(System.TimeSpan.FromMilliseconds(this.ScrollDuration));
      var story = new Storyboard();
      story.Children.Add(sb);
      // The target is this control, whose animated CurrentHorizontalOffset then drives the viewer
      // through OnHorizontalChanged.
      Storyboard.SetTarget(sb, this);
      Storyboard.SetTargetProperty(sb, new PropertyPath(CurrentHorizontalOffsetProperty));
      story.Begin();      
    }

    private void ResetIsEnable() {
      // Skipped in the designer.
      if (DesignerProperties.GetIsInDesignMode(this)) {
        return;
      }
      ScrollViewer sv = Template.FindName(ScrollViewerTemplateName, this as FrameworkElement) as ScrollViewer;
      Button lb =Template.FindName(LeftButtonTemplateName, this as FrameworkElement) as Button;
      Button rb = Template.FindName(RightButtonTemplateName, this as FrameworkElement) as Button;
      if (lb != null && rb != null && sv != null) {     
        // Exact comparison: the right button is disabled at the far end, and when nothing is
        // scrollable both width and offset are 0, so both buttons end up disabled.
        if (sv.ScrollableWidth == sv.HorizontalOffset) {
          rb.IsEnabled = false;
        } else {
          rb.IsEnabled = true;
        }
            
        if (sv.HorizontalOffset == 0) {
          lb.IsEnabled = false;
        } else {
          lb.IsEnabled = true;
        }
      }
    }
    private const string ScrollViewerTemplateName = "PART_ScrollViewer";
    private const string LeftButtonTemplateName = "PART_LeftButton";
    private const string RightButtonTemplateName = "PART_RightButton";
  }
}
