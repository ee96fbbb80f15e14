/*
 * Scroll viewer that scrolls by itself while something is dragged near its edges. It also turns
 * the mouse wheel into horizontal scrolling when no vertical scroll bar is shown, and passes touch
 * manipulation deltas on only when they come from the element where the manipulation began. Edge
 * bands are sized once on drag enter and then used on every drag-over event, and each event moves
 * the content by a fixed step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolveRex.CustomControls {
   /// <summary>
   /// ScrollViewer
   /// </summary>
   public class CustomScrollViewer : ScrollViewer {
      /// <summary>
      /// ドラッグアンドドロップ時にスクロールを行うエリアの高さを表します。
      /// </summary>
      public static readonly DependencyProperty AutoScrollAreaHeightProperty = DependencyProperty.Register(
          "AutoScrollAreaHeight", typeof(double), typeof(CustomScrollViewer), new PropertyMetadata(50d));

      /// <summary>
      /// ドラッグアンドドロップ時にスクロールを行うエリアの幅を表します。
      /// </summary>
      public static readonly DependencyProperty AutoScrollAreaWidthProperty = DependencyProperty.Register(
          "AutoScrollAreaWidth", typeof(double), typeof(CustomScrollViewer), new PropertyMetadata(50d));

      /// <summary>
      /// Auto スクロールを行うかどうかを指定します。
      /// </summary>
      public static readonly DependencyProperty IsAutoScrollProperty = DependencyProperty.Register(
          "IsAutoScroll", typeof(bool), typeof(CustomScrollViewer), new PropertyMetadata(true));

      /// <summary>
      /// 横スクロールの移動量
      /// </summary>
      public static readonly DependencyProperty HorizontalMovementProperty = DependencyProperty.Register(
          "HorizontalMovement", typeof(double), typeof(CustomScrollViewer), new PropertyMetadata(10d));

      /// <summary>
      /// 縦スクロールの移動量
      /// </summary>
      public static readonly DependencyProperty VerticalMovementProperty = DependencyProperty.Register(
          "VerticalMovement", typeof(double), typeof(CustomScrollViewer), new PropertyMetadata(10d));

      public double AutoScrollAreaHeight {
         get { return (double)GetValue(AutoScrollAreaHeightProperty); }
         set { SetValue(AutoScrollAreaHeightProperty, value); }
      }

      public double AutoScrollAreaWidth {
         get { return (double)GetValue(AutoScrollAreaWidthProperty); }
         set { SetValue(AutoScrollAreaWidthProperty, value); }
      }

      public bool IsAutoScroll {
         get { return (bool)GetValue(IsAutoScrollProperty); }
         set { SetValue(IsAutoScrollProperty, value); }
      }

      public double HorizontalMovement {
         get { return (double)GetValue(HorizontalMovementProperty); }
         set { SetValue(HorizontalMovementProperty, value); }
      }

      public double VerticalMovement {
         get { return (double)GetValue(VerticalMovementProperty); }
         set { SetValue(VerticalMovementProperty, value); }
      }

      // スクロールを行うエリアの UI 要素のサイズ設定処理
      private double scrollAreaHeight;
      /// <summary>
      /// Band sizes are computed by SetAutoScrollArea on drag enter and kept for the rest of the
      /// drag, so a resize during the drag is not reflected.
      /// </summary>
      private double scrollAreaWidth;

      /// <summary>
      /// Compared with each delta's source to drop deltas that belong to a different element.
      /// </summary>
      private ManipulationStartedEventArgs lastManipulationStartedEventArgs;

      protected override void OnPreviewDragEnter(DragEventArgs e) {
         // プロパティで Auto スクロールを行うように設定されていれば、スクロールエリアのサイズを調べる
         if(this.IsAutoScroll) {
            this.SetAutoScrollArea();
         }

         this.OnDragEnter(e);
      }

      protected override void OnPreviewDragOver(DragEventArgs e) {
         // プロパティで Auto スクロールを行うように設定されていれば、スクロール動作を行う
         if(this.IsAutoScroll) {
            // Each drag-over event scrolls by one step, so the speed follows how often drag-over
            // is raised while the pointer rests in a band.
            this.AutoScroll(e);
         }

         base.OnPreviewDragOver(e);
      }

      /// <summary>
      /// マウスホイールスクロール
      /// </summary>
      /// <param name="e"></param>
      protected override void OnMouseWheel(MouseWheelEventArgs e) {
         //縦スクロールバーが表示されていない時のみ、横スクロールする
         if(this.ComputedVerticalScrollBarVisibility != System.Windows.Visibility.Visible) {
            // The wheel delta is subtracted from the horizontal offset: a notch of +120 moves left
            // by 120 units and -120 moves right. Returning skips the base vertical scroll.
            this.ScrollToHorizontalOffset(ContentHorizontalOffset - e.Delta);
            return;
         }

         base.OnMouseWheel(e);
      }

      protected override void OnManipulationStarted(ManipulationStartedEventArgs e) {
         base.OnManipulationStarted(e);
         this.lastManipulationStartedEventArgs = e;
      }

      protected override void OnManipulationDelta(ManipulationDeltaEventArgs e) {
         // Deltas that arrive before any manipulation has started, or that come from a different
         // source, never reach the base, so they do not pan the content.
         if(this.lastManipulationStartedEventArgs != null && this.lastManipulationStartedEventArgs.OriginalSource.Equals(e.OriginalSource)) {
            base.OnManipulationDelta(e);
         }
      }

      // スクロールエリアの設定
      private void SetAutoScrollArea() {
         // Each band stays under half the size, so opposite bands never overlap: width 400 with
         // area 50 gives 50 because 400 > 100, while width 90 gives 90 / 3 = 30.
         if(this.ActualWidth > this.AutoScrollAreaWidth * 2) {
            this.scrollAreaWidth = this.AutoScrollAreaWidth;
         } else {
            this.scrollAreaWidth = this.ActualWidth / 3;
         }

         if(this.ActualHeight > this.AutoScrollAreaHeight * 2) {
            this.scrollAreaHeight = this.AutoScrollAreaHeight;
         } else {
            this.scrollAreaHeight = this.ActualHeight / 3;
         }
      }

      // スクロール動作を行う
      private void AutoScroll(DragEventArgs e) {
         // The position is relative to this viewer, so the bands run from 0 up to the band size
         // and from the actual size minus the band up to the actual size. Example with width 400,
         // band 50 and HorizontalMovement 10: x 20 scrolls left by 10, x 370 scrolls right by 10
         // and x 200 does nothing. The vertical axis works the same way, so in a corner both
         // directions move.
         Point p = e.GetPosition((IInputElement)this);

         // x 方向へのスクロール
         if(0 <= p.X && p.X <= this.scrollAreaWidth) {
            // 左側のスクロール
            this.ScrollToHorizontalOffset(this.ContentHorizontalOffset - this.HorizontalMovement);
         } else if(this.ActualWidth - this.scrollAreaWidth <= p.X && p.X <= this.ActualWidth) {
            // 右側のスクロール
            this.ScrollToHorizontalOffset(this.ContentHorizontalOffset + this.HorizontalMovement);
         }

         // y 方向へのスクロール
         if(0 <= p.Y && p.Y <= this.scrollAreaHeight) {
            // 上側のスクロール
            this.ScrollToVerticalOffset(this.ContentVerticalOffset - this.VerticalMovement);
         } else if(this.ActualHeight - this.scrollAreaHeight <= p.Y && p.Y <= this.ActualHeight) {
            // 下側のスクロール
            this.ScrollToVerticalOffset(this.ContentVerticalOffset + this.VerticalMovement);
         }
      }
   }
}
