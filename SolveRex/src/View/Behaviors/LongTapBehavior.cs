/*
 * Detects a long press on touch and runs a bound command. TouchDown starts a 700 ms
 * DispatcherTimer. TouchUp stops it, and so does any move of more than 30 units on either axis
 * from the press point. If the timer ticks first, it is stopped and LongTapCommand runs with
 * LongTapCommandParameter, but only when CanExecute allows. The touch handlers and the system
 * press-and-hold gesture are switched on load and unload, and the timer field is the only state
 * shared between the handlers.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Threading;

namespace SolveRex.View.Behaviors
{
    public class LongTapBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// 長押しコマンドプロパティ
        /// </summary>
        public static readonly DependencyProperty LongTapCommandProperty =
            DependencyProperty.Register("LongTapCommand", typeof(ICommand),
            typeof(LongTapBehavior),
            new PropertyMetadata(null));

        /// <summary>
        /// 長押しコマンドパラメータプロパティ
        /// </summary>
        public static readonly DependencyProperty LongTapCommandParameterProperty =
                        DependencyProperty.Register("LongTapCommandParameter", typeof(object),
            typeof(LongTapBehavior),
            new PropertyMetadata(null));

        /// <summary>
        /// 長押しコマンド
        /// </summary>
        public ICommand LongTapCommand
        {
            get { return (ICommand)GetValue(LongTapCommandProperty); }
            set { SetValue(LongTapCommandProperty, value); }
        }

        /// <summary>
        /// 長押しコマンドパラメータ
        /// </summary>
        public object LongTapCommandParameter
        {
            get { return GetValue(LongTapCommandParameterProperty); }
            set { SetValue(LongTapCommandParameterProperty, value); }
        }

        /// <summary>
        /// bindされた時に呼ばれる
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
            AssociatedObject.Unloaded += AssociatedObject_Unloaded;
        }

        /// <summary>
        /// ドラッグ開始地点
        /// </summary>
        private Point? startPoint = null;
        /// <summary>
        /// 長押し検出タイマー
        /// </summary>
        private DispatcherTimer longTapTimer = null;
        /// <summary>
        /// ドラッグと判定する移動距離
        /// </summary>
        private readonly int dragDistance = 30;
        /// <summary>
        /// 長押しと判定する時間
        /// </summary>
        private readonly int longTapTime = 700;

        /// <summary>
        /// 紐付けしたオブジェクトがロードしたときに発生します。
        /// </summary>
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Turning off the stylus press-and-hold gesture keeps the system's own long-press
            // feedback from competing with this timer while the element is loaded.
            Stylus.SetIsPressAndHoldEnabled(AssociatedObject, false);
            AssociatedObject.TouchDown += AssociatedObject_TouchDown;
            AssociatedObject.TouchUp += AssociatedObject_TouchUp;
            AssociatedObject.TouchMove += AssociatedObject_TouchMove;
        }

        /// <summary>
        /// 紐付けしたオブジェクトがアンロードされるときに発生します。
        /// </summary>
        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading restores press-and-hold and stops any pending timer, so a tick cannot run
            // the command after the element leaves the tree.
            Stylus.SetIsPressAndHoldEnabled(AssociatedObject, true);
            AssociatedObject.TouchDown -= AssociatedObject_TouchDown;
            AssociatedObject.TouchUp -= AssociatedObject_TouchUp;
            AssociatedObject.TouchMove -= AssociatedObject_TouchMove;

            // 長押し検出タイマーを止める
            if (longTapTimer != null)
            {
                longTapTimer.Stop();
                longTapTimer = null;
            }
        }

        /// <summary>
        /// タップデバイスを押下したときに実行されます。
        /// </summary>
        private void AssociatedObject_TouchDown(object sender, TouchEventArgs e)
        {
            // The press point is taken in the element's own coordinates, the same space
            // IsTouchMoveOverDragThreshold uses.
            startPoint = e.GetTouchPoint(AssociatedObject).Position;
            // Stopping any earlier timer first means a second touch down restarts the 700 ms count
            // and leaves a single timer running.
            StopTimer();
            longTapTimer = new DispatcherTimer();
            longTapTimer.Interval = TimeSpan.FromMilliseconds(longTapTime);
            longTapTimer.Tick += ExecuteLongTap;
            longTapTimer.Start();
        }

        /// <summary>
        /// タップデバイスを離したときに実行されます。
        /// </summary>
        private void AssociatedObject_TouchUp(object sender, TouchEventArgs e)
        {
            // 長押し検出タイマーを止める
            StopTimer();
        }

        /// <summary>
        /// TouchMoveの規定量以上の移動にて長押し処理を実行しないようにする
        /// </summary>
        private void AssociatedObject_TouchMove(object sender, TouchEventArgs e)
        {
            // Moving past the threshold cancels the long press for the rest of this touch, since
            // the timer is only restarted by a new TouchDown.
            if (IsTouchMoveOverDragThreshold(e))
            {
                StopTimer();
            }
        }

        /// <summary>
        /// タップデバイスがドラッグしきい値を超えたかどうかを特定
        /// </summary>
        /// <returns>
        /// ドラッグしきい値を超えている場合はtrue
        /// </returns>
        private bool IsTouchMoveOverDragThreshold(TouchEventArgs e)
        {
            if (startPoint == null)
            {
                return false;
            }

            // Example: a press at (10,10) moved to (45,12) gives an X distance of 35 > 30, so the
            // long press is cancelled; a move to (40,40) stays within 30 on both axes.
            Point currentPoint = e.GetTouchPoint(AssociatedObject).Position;
            // XYどちらかの移動距離が指定以上であれば、ドラッグと判定する
            return (Math.Abs(currentPoint.X - startPoint.Value.X) > dragDistance ||
                   Math.Abs(currentPoint.Y - startPoint.Value.Y) > dragDistance);
        }

        /// <summary>
        /// 長押し処理
        /// </summary>
        private void ExecuteLongTap(object sender, EventArgs e)
        {
            // The timer is stopped before the command runs, so one press fires the command at most
            // once.
            StopTimer();

            // 長押し処理
            ICommand command = LongTapCommand;
            // Nothing runs when no command is bound or CanExecute returns false for the current
            // parameter.
            if (command != null && command.CanExecute(LongTapCommandParameter))
            {
                command.Execute(LongTapCommandParameter);
            }
        }

        /// <summary>
        /// 長押し検知タイマーを停止する
        /// </summary>
        private void StopTimer()
        {
            // Safe to call repeatedly: TouchUp, TouchMove, TouchDown and the tick handler all call
            // it, and after the first call the field is null.
            if (longTapTimer != null)
            {
                longTapTimer.Stop();
                longTapTimer = null;
            }
        }
    }
}
