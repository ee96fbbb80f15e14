/*
 * Grid that recognizes a double tap and a double-tap swipe from touch manipulation events.
 * OnManipulationStarted compares each start with the previous one in time and position and arms
 * two flags. OnManipulationDelta forwards moves to the swipe event while the swipe flag is set.
 * OnManipulationCompleted raises the double tap only if the finger stayed within 10 px, and always
 * clears the swipe flag.
 */
namespace SolveRex.CustomControls
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;

  /// <summary>
  /// タッチ操作用
  /// </summary>
  public class TouchOperationGrid : Grid {

    #region フィールド
    /// <summary> ダブルタップ時間の許容範囲 </summary>
    private const double DoubleTapTimeRange = 800.0;
    /// <summary> ダブルタップ位置の許容範囲 </summary>
    private const double DoubleTapPositionRange = 15;
    /// <summary> 指を離した時に入力中位置×位置の許容範囲 </summary>
    private const double DoubleTapTranslationRange = 10;

    /// <summary> 前回の押下時刻 </summary>
    private DateTime beforeTapTime;
    /// <summary> 前回の押下位置 </summary>
    private Point beforeTapPoint;
    /// <summary> ダブルタップになる場合にtrue </summary>
    private bool isDoubleTap;
    /// <summary> ダブルタップスワイプになる場合にtrue </summary>
    private bool isDoubleTapSwipe;

    #endregion フィールド

    #region イベント

    /// <summary> ダブルタップ時のイベント通知 </summary>
    public event Action<object, ManipulationCompletedEventArgs> ManipulationDoubleTap;

    /// <summary> ダブルタップスワイプ時のイベント通知 </summary>
    public event Action<object, ManipulationDeltaEventArgs> ManipulationDoubleTapSwipe;

    #endregion イベント

    #region メソッド

    protected override void OnManipulationStarted(ManipulationStartedEventArgs e) {
      base.OnManipulationStarted(e);
      var tapTime = DateTime.Now;    
      // A start within 800 ms of the previous one begins swipe mode; if it is also within 15 px on
      // each axis, a double tap is pending. E.g. a first touch at (100,100) and a second 300 ms
      // later at (108,95) differ by (-8,5), so both flags are set.
      if (Math.Abs((DateTime.Now - beforeTapTime).TotalMilliseconds) <= DoubleTapTimeRange) {
        isDoubleTapSwipe = true;
        var vector = beforeTapPoint - e.ManipulationOrigin;
        if (Math.Abs(vector.X) <= DoubleTapPositionRange && Math.Abs(vector.Y) <= DoubleTapPositionRange) {
          isDoubleTap = true;
        }
      }
      // Time and origin are recorded on every start, so each touch can pair with the next.
      beforeTapTime = tapTime; 
      beforeTapPoint = e.ManipulationOrigin;
    }

    protected override void OnManipulationDelta(ManipulationDeltaEventArgs e) {
      base.OnManipulationDelta(e);
      // In swipe mode every delta goes to ManipulationDoubleTapSwipe and is marked handled, and
      // the pending double tap is cancelled once the finger moves beyond the 10 px tolerance.
      if (isDoubleTapSwipe) {
        var entry = ManipulationDoubleTapSwipe;
        if (entry != null) entry(this, e);
        if (Math.Abs(e.CumulativeManipulation.Translation.X) > DoubleTapTranslationRange || Math.Abs(e.CumulativeManipulation.Translation.Y) > DoubleTapTranslationRange) {
          isDoubleTap = false;
        }
        e.Handled = true;
        return;
      }
    }

    protected override void OnManipulationCompleted(ManipulationCompletedEventArgs e) {
      base.OnManipulationCompleted(e);
      double trY = Math.Abs(e.TotalManipulation.Translation.Y);
      double trX = Math.Abs(e.TotalManipulation.Translation.X);
      if (trY <= DoubleTapTranslationRange && trX <= DoubleTapTranslationRange) {
        if (isDoubleTap) {
          isDoubleTap = false;
          // Clearing the time stops a third quick tap from pairing with the second one.
          beforeTapTime = DateTime.MinValue;
          var entry = ManipulationDoubleTap;
          if (entry != null) entry(this, e);
        }
      } else {
        // A touch that moved more than 10 px cancels any pending tap and cannot pair with the next
        // one.
        isDoubleTap = false; beforeTapTime = DateTime.MinValue;
      }
      isDoubleTapSwipe = false;
    }
    
    #endregion メソッド
  }
}
