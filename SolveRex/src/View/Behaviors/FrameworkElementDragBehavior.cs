/*
 * Turns a framework element into a drag source for both mouse and touch. On press, the pointer
 * handlers record a start point in DragScope coordinates. Once movement passes a threshold,
 * StartDrag lays a scaled, semi-transparent adorner of DragSource over the scope and runs a
 * blocking drag-and-drop, then undoes its own changes in a finally block. Pointer handlers are
 * hooked only while IsEnabled is true and the element is attached; they are added again on Loaded
 * and removed on Unloaded. The fields startPoint, isDragging, touchDevice and overlayElement carry
 * the gesture state between these handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interactivity;
using AldaTia.Logs;
using SolveRex.View.Adorners;

namespace SolveRex.View.Behaviors
{
    public class FrameworkElementDragBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Both overlay values default to 0.5 and are passed to the DragAdorner when a drag starts.
        /// </summary>
        public static readonly DependencyProperty OverlayOpacityProperty = DependencyProperty.Register("OverlayOpacity", typeof(double), typeof(FrameworkElementDragBehavior), new PropertyMetadata(0.5));
        public static readonly DependencyProperty OverlayScaleProperty = DependencyProperty.Register("OverlayScale", typeof(double), typeof(FrameworkElementDragBehavior), new PropertyMetadata(0.5));
        public static readonly DependencyProperty DragScopeProperty = DependencyProperty.Register("DragScope", typeof(UIElement), typeof(FrameworkElementDragBehavior), new PropertyMetadata(null));
        public static readonly DependencyProperty DragSourceProperty = DependencyProperty.Register("DragSource", typeof(FrameworkElement), typeof(FrameworkElementDragBehavior), new PropertyMetadata(null));
        /// <summary>
        /// Defaults to false, so no pointer handler is hooked until a binding or setter turns it
        /// on; the callback then adds or removes them.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(FrameworkElementDragBehavior), new PropertyMetadata(false, IsEnabledPropertyChangedCallback));

        public double OverlayOpacity
        {
            get { return (double)GetValue(OverlayOpacityProperty); }
            set { SetValue(OverlayOpacityProperty, value); }
        }

        public double OverlayScale
        {
            get { return (double)GetValue(OverlayScaleProperty); }
            set { SetValue(OverlayScaleProperty, value); }
        }

        public UIElement DragScope
        {
            get { return (UIElement)GetValue(DragScopeProperty); }
            set { SetValue(DragScopeProperty, value); }
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public FrameworkElement DragSource
        {
            get { return (FrameworkElement)GetValue(DragSourceProperty); }
            set { SetValue(DragSourceProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
            AssociatedObject.Unloaded += AssociatedObject_Unloaded;

            UseWindowContentAsDragScope();
            // DragSource is the element that gets touch capture, is drawn in the adorner and is
            // handed to DoDragDrop; without a setting it is the element this behavior is attached
            // to.
            if (DragSource == null)
            {
                DragSource = AssociatedObject;
            }

            // StartDrag switches manipulation off for the length of a drag and back on when the
            // drag ends.
            AssociatedObject.IsManipulationEnabled = true;
        }

        /// <summary>
        /// With no scope set, the window's root content becomes the scope. Drag positions and the
        /// overlay are then measured against the whole window. Before the element is in a window
        /// there is none, so the lookup is repeated when it loads.
        /// </summary>
        private void UseWindowContentAsDragScope()
        {
            if (DragScope == null)
            {
                Window window = Window.GetWindow(AssociatedObject);
                if (window != null)
                {
                    DragScope = window.Content as FrameworkElement;
                }
            }
        }

        private static void IsEnabledPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElementDragBehavior behavior = d as FrameworkElementDragBehavior;
            if (behavior != null)
            {
                // When IsEnabled is set before the behavior is attached there is no element to
                // hook; the Loaded handler adds the handlers later, provided IsEnabled is still
                // true.
                if (behavior.AssociatedObject == null) return;

                if (behavior.IsEnabled)
                {
                    // The true argument delivers these events even after another handler has
                    // marked them handled, so a child control that consumes clicks or touches
                    // still feeds the drag.
                    behavior.AssociatedObject.AddHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler(behavior.AssociatedObject_MouseDown), true);
                    behavior.AssociatedObject.AddHandler(Mouse.MouseUpEvent, new MouseButtonEventHandler(behavior.AssociatedObject_MouseUp), true);
                    behavior.AssociatedObject.AddHandler(Mouse.MouseMoveEvent, new MouseEventHandler(behavior.AssociatedObject_MouseMove), true);
                    behavior.AssociatedObject.AddHandler(FrameworkElement.TouchDownEvent, new EventHandler<TouchEventArgs>(behavior.AssociatedObject_TouchDown), true);
                    behavior.AssociatedObject.AddHandler(FrameworkElement.TouchUpEvent, new EventHandler<TouchEventArgs>(behavior.AssociatedObject_TouchUp), true);
                    behavior.AssociatedObject.AddHandler(FrameworkElement.TouchMoveEvent, new EventHandler<TouchEventArgs>(behavior.AssociatedObject_TouchMove), true);
                }
                else
                {
                    // RemoveHandler matches on the delegate, and a new delegate over the same
                    // instance method compares equal to the one added, so these calls detach the
                    // handlers added above.
                    behavior.AssociatedObject.RemoveHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler(behavior.AssociatedObject_MouseDown));
                    behavior.AssociatedObject.RemoveHandler(Mouse.MouseUpEvent, new MouseButtonEventHandler(behavior.AssociatedObject_MouseUp));
                    behavior.AssociatedObject.RemoveHandler(Mouse.MouseMoveEvent, new MouseEventHandler(behavior.AssociatedObject_MouseMove));
                    behavior.AssociatedObject.RemoveHandler(FrameworkElement.TouchDownEvent, new EventHandler<TouchEventArgs>(behavior.AssociatedObject_TouchDown));
                    behavior.AssociatedObject.RemoveHandler(FrameworkElement.TouchUpEvent, new EventHandler<TouchEventArgs>(behavior.AssociatedObject_TouchUp));
                    behavior.AssociatedObject.RemoveHandler(FrameworkElement.TouchMoveEvent, new EventHandler<TouchEventArgs>(behavior.AssociatedObject_TouchMove));

                    behavior.overlayElement = null;
                }
            }
        }

        #region [DragBehavior 初期設定]
        /// <summary>
        /// Press position in DragScope coordinates; null means no press is pending, and both
        /// threshold checks then return false.
        /// </summary>
        private Point? startPoint = null;
        /// <summary>
        /// Stays true for the whole of StartDrag, including the blocking DoDragDrop call, so move
        /// events raised in the meantime cannot start a second drag.
        /// </summary>
        private bool isDragging = false;
        /// <summary>
        /// Non-null only between its creation in StartDrag and its removal in the finally block;
        /// PreviewDragOver skips moving it while it is null.
        /// </summary>
        private DragAdorner overlayElement = null;
        // タッチオブジェクトはタッチダウンからタッチアップまで保持しておく
        private TouchDevice touchDevice = null;
        /// <summary>
        /// Vertical distance, in DragScope units, that a touch must travel before a drag starts;
        /// horizontal touch movement is not counted.
        /// </summary>
        readonly int touchMoveOverVerticalDragDistance = 30;

        /// <summary>
        /// オブジェクトが Visual ツリーに組み込まれたときに実行されます。
        /// </summary>
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            UseWindowContentAsDragScope();

            if (!IsEnabled) return;

            // IsEnabledプロパティの初期値がfalseの時に、FrameworkElementのイベントが登録されていないため、下記のイベント追加ロジック追加
            AssociatedObject.RemoveHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler(AssociatedObject_MouseDown));
            AssociatedObject.RemoveHandler(Mouse.MouseUpEvent, new MouseButtonEventHandler(AssociatedObject_MouseUp));
            AssociatedObject.RemoveHandler(Mouse.MouseMoveEvent, new MouseEventHandler(AssociatedObject_MouseMove));
            AssociatedObject.RemoveHandler(FrameworkElement.TouchDownEvent, new EventHandler<TouchEventArgs>(AssociatedObject_TouchDown));
            AssociatedObject.RemoveHandler(FrameworkElement.TouchUpEvent, new EventHandler<TouchEventArgs>(AssociatedObject_TouchUp));
            AssociatedObject.RemoveHandler(FrameworkElement.TouchMoveEvent, new EventHandler<TouchEventArgs>(AssociatedObject_TouchMove));

            AssociatedObject.AddHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler(AssociatedObject_MouseDown), true);
            AssociatedObject.AddHandler(Mouse.MouseUpEvent, new MouseButtonEventHandler(AssociatedObject_MouseUp), true);
            AssociatedObject.AddHandler(Mouse.MouseMoveEvent, new MouseEventHandler(AssociatedObject_MouseMove), true);
            AssociatedObject.AddHandler(FrameworkElement.TouchDownEvent, new EventHandler<TouchEventArgs>(AssociatedObject_TouchDown), true);
            AssociatedObject.AddHandler(FrameworkElement.TouchUpEvent, new EventHandler<TouchEventArgs>(AssociatedObject_TouchUp), true);
            AssociatedObject.AddHandler(FrameworkElement.TouchMoveEvent, new EventHandler<TouchEventArgs>(AssociatedObject_TouchMove), true);
        }

        /// <summary>
        /// オブジェクトが Visual ツリーから切断されたときに実行されます。
        /// </summary>
        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            // With IsEnabled false the handlers were either removed by the IsEnabled callback or
            // never added, so there is nothing to detach.
            if (!IsEnabled) return;

            AssociatedObject.RemoveHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler(AssociatedObject_MouseDown));
            AssociatedObject.RemoveHandler(Mouse.MouseUpEvent, new MouseButtonEventHandler(AssociatedObject_MouseUp));
            AssociatedObject.RemoveHandler(Mouse.MouseMoveEvent, new MouseEventHandler(AssociatedObject_MouseMove));
            AssociatedObject.RemoveHandler(FrameworkElement.TouchDownEvent, new EventHandler<TouchEventArgs>(AssociatedObject_TouchDown));
            AssociatedObject.RemoveHandler(FrameworkElement.TouchUpEvent, new EventHandler<TouchEventArgs>(AssociatedObject_TouchUp));
            AssociatedObject.RemoveHandler(FrameworkElement.TouchMoveEvent, new EventHandler<TouchEventArgs>(AssociatedObject_TouchMove));

            overlayElement = null;
        }

        /// <summary>
        /// マウスボタンが AssociatedObject 要素の上で押されたときに実行されます。
        /// </summary>
        private void AssociatedObject_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A mouse press is ignored while a touch is held, and only a left-button press records
            // a start point.
            if (touchDevice == null && e.LeftButton == MouseButtonState.Pressed)
            {
                startPoint = e.GetPosition(DragScope);
            }
            // The press is marked handled whichever button was used, so handlers further along the
            // route that skip handled events no longer see it.
            e.Handled = true;
        }

        /// <summary>
        /// AssociatedObject 要素の上でマウスボタンが離されたときに実行されます。
        /// </summary>
        private void AssociatedObject_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the start point means the next drag needs a fresh press; a release during a
            // touch is left to TouchUp.
            if (touchDevice == null && e.LeftButton == MouseButtonState.Released)
            {
                startPoint = null;
            }
        }

        /// <summary>
        /// AssociatedObject 要素上でタッチデバイスをダウンさせたときに実行されます。
        /// </summary>
        private void AssociatedObject_TouchDown(object sender, TouchEventArgs e)
        {
            // タッチデバイスをタッチアップまで専有する
            touchDevice = e.TouchDevice;
            // Touch capture sends this device's later touch events to DragSource even after the
            // finger leaves its bounds.
            DragSource.CaptureTouch(touchDevice);
            // The start point is taken in DragScope coordinates, the same space used by the
            // threshold check and the adorner position.
            startPoint = e.GetTouchPoint(DragScope).Position;
        }

        /// <summary>
        /// タッチデバイスを取り込んでいる要素上でタッチデバイスをアップさせたときに実行されます。
        /// </summary>
        private void AssociatedObject_TouchUp(object sender, TouchEventArgs e)
        {
            // タッチデバイスを展開
            startPoint = null;
            // Release only if a device is still held; StartDrag's finally block may already have
            // released it and cleared the field.
            if (touchDevice != null)
            {
                DragSource.ReleaseTouchCapture(touchDevice);
                touchDevice = null;
            }
        }

        /// <summary>
        /// 親オブジェクトがマウス イベントの直接のソースか発信元であるときに実行されます。
        /// マウス クライエキャプチャーがある場合には、マウス イベントの発信元は、ソースでない可能性があります。
        /// </summary>
        private void AssociatedObject_MouseMove(object sender, MouseEventArgs e)
        {
            // While a touch device is held the mouse path is skipped, because WPF can also raise
            // mouse events promoted from touch and the touch handlers already drive that gesture.
            if (touchDevice != null) return;

            try
            {
                // マウスが同一要素上に移動し、左ボタンが押されていたら処理開始
                if (e.LeftButton == MouseButtonState.Pressed && isDragging == false &&
                    IsMouseMoveOverDragThreshold(e) && IsEnabled)
                {
                    // StartDrag blocks until the drop ends and returns true unless it throws; the
                    // move is then marked handled.
                    if (StartDrag())
                    {
                        e.Handled = true;
                        return;
                    }
                }
                // ドラック途中で離されたらドラック状態を解除
                else if (e.LeftButton == MouseButtonState.Released && isDragging == false)
                {
                    // Example: the button is pressed on the element, released somewhere else, and
                    // the pointer comes back with no button held; the stale start point is dropped
                    // here.
                    startPoint = null;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown from StartDrag after its finally block has
                // run, is logged here instead of escaping the input handler.
                ConetLog.Print(LogLevels.Error, LogTypes.Exception, "===== FrameworkElementDragBehavior.AssociatedObject_MouseMove =====", 2);
                ConetLog.Print(LogLevels.Error, LogTypes.Exception, ex, 2);
            }
        }

        /// <summary>
        /// AssociatedObject 上でドラック操作が発生時に実行される
        /// (タッチが動いて、ドラックが開始するときに実行される)
        /// </summary>
        private void AssociatedObject_TouchMove(object sender, TouchEventArgs e)
        {
            try
            {
                // タッチムーブは1回のみ
                if (!isDragging && IsTouchMoveOverDragThreshold(e) && IsEnabled)
                {
                    // The return value is not needed here: by the time StartDrag returns, it has
                    // already released the touch device and cleared the start point.
                    StartDrag();
                }
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.Exception, "===== FrameworkElementDragBehavior.AssociatedObject_TouchMove =====", 2);
                ConetLog.Print(LogLevels.Error, LogTypes.Exception, ex, 2);
            }
        }

        /// <summary>
        /// AssociatedObject 要素がドロップ先になっているときに、アダーナーを移動するために使用する
        /// </summary>
        private void DragScope_PreviewDragOver(object sender, DragEventArgs e)
        {
            try
            {
                // 透明アダーナーを生成して移動する
                if (isDragging && overlayElement != null)
                {
                    // Centres the adorner on the pointer. With the pointer at (200,150) and a
                    // 100×60 adorner, the position becomes (150,120).
                    Point position = e.GetPosition(DragScope);
                    Size overlaySize = overlayElement.RenderSize;
                    position.X = position.X - overlaySize.Width / 2;
                    position.Y = position.Y - overlaySize.Height / 2;
                    overlayElement.Position = position;
                }
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.Exception, "===== FrameworkElementDragBehavior.DragScope_PreviewDragOver =====", 2);
                ConetLog.Print(LogLevels.Error, LogTypes.Exception, ex, 2);
            }
        }

        /// <summary>
        /// AssociatedObject 要素がドロップ先になっているときに、マウスがイベントのトリガーになるたびに発生します。
        /// 禁止マークにする
        /// </summary>
        private void DragScope_DragOver(object sender, DragEventArgs e)
        {
            // メモリボタン上は、禁止マークが表示されるようにする
            e.Effects = DragDropEffects.None;
            // Handling the event stops it bubbling further than the scope once the no-drop effect
            // is set.
            e.Handled = true;
        }

        /// <summary>
        /// ドラッグ挙動をスタートさせる
        /// </summary>
        private bool StartDrag()
        {
            AdornerLayer overlayLayer = null;
            // Saved so that the finally block can restore the scope's own AllowDrop setting.
            bool savedAllowDrop = DragScope.AllowDrop;

            try
            {
                // 処理開始
                isDragging = true;
                // AllowDrop is inherited down the element tree, so setting it on the scope lets
                // drag events be raised over the scope and its children while this drag runs.
                DragScope.AllowDrop = true;

                // ドロップ先からイベント取得
                DragScope.AddHandler(UIElement.PreviewDragOverEvent, new DragEventHandler(DragScope_PreviewDragOver), true);
                // The preview handler also listens for handled events, so the adorner follows the
                // pointer everywhere. The DragOver handler does not, so it sets the no-drop effect
                // only where no target, such as FrameworkElementDropBehavior, has already handled
                // the event.
                DragScope.AddHandler(UIElement.DragOverEvent, new DragEventHandler(DragScope_DragOver), false);

                // 透明なアダーナー要素の作成
                overlayElement = new DragAdorner(DragSource, OverlayScale, OverlayOpacity, true);

                // マウスローダーに透明な要素をのっける
                overlayLayer = AdornerLayer.GetAdornerLayer(DragScope);
                // With no adorner layer above the scope, GetAdornerLayer returns null and this
                // call throws; the finally block still resets the drag state and the caller logs
                // the exception.
                overlayLayer.Add(overlayElement);

                AssociatedObject.IsManipulationEnabled = false; //ドラック中は無効

                // Drag、Dropの挙動
                IFileDrop fd = DragSource.DataContext as IFileDrop;
                // A data context implementing IFileDrop is dragged as a file list with Copy, which
                // FrameworkElementDropBehavior also reports as Copy; any other data context is
                // dragged as itself with Move.
                if (fd != null)
                {
                    // With no paths available, the file list holds a single empty string.
                    List<string> pathList = new List<string>() { string.Empty };

                    if (fd.DragFilesPath != null && fd.DragFilesPath.Count > 0)
                    {
                        pathList = fd.DragFilesPath;
                    }

                    // ドラックする時、Copyドロップ対象のデータはパス情報
                    DataObject dt = new DataObject(DataFormats.FileDrop, pathList.ToArray());
                    // SetData(object) also stores the data context under its own type name, so a
                    // receiver can read either the paths or the object.
                    dt.SetData(DragSource.DataContext);
                    // DoDragDrop runs its own message loop and returns only when the drop
                    // completes or is cancelled; the scope's drag handlers fire during this call.
                    DragDrop.DoDragDrop(DragSource, dt, DragDropEffects.Copy);
                }
                else
                {
                    DragDrop.DoDragDrop(DragSource, DragSource.DataContext, DragDropEffects.Move);
                }
                // True is returned whenever DoDragDrop returns, whatever the drop result was.
                return true;
            }
            finally
            {
                // Runs whether the drag finished or threw, so the adorner, the scope handlers,
                // AllowDrop, the flags, touch capture and the manipulation setting are all reset.
                if (overlayLayer != null && overlayElement != null)
                {
                    overlayLayer.Remove(overlayElement);
                    overlayElement = null;
                }

                DragScope.RemoveHandler(UIElement.PreviewDragOverEvent, new DragEventHandler(DragScope_PreviewDragOver));
                DragScope.RemoveHandler(UIElement.DragOverEvent, new DragEventHandler(DragScope_DragOver));
                DragScope.AllowDrop = savedAllowDrop;

                // 解除
                isDragging = false;
                startPoint = null;
                // Releases the capture taken in TouchDown so that a drag started by touch ends
                // with the device free; a later TouchUp then finds nothing to release.
                if (touchDevice != null)
                {
                    DragSource.ReleaseTouchCapture(touchDevice);
                    touchDevice = null;
                }

                AssociatedObject.IsManipulationEnabled = true;
            }
        }

        /// <summary>
        /// マウスがドラッグしきい値を超えたかどうかを特定
        /// </summary>
        /// <returns>
        /// ドラッグしきい値を超えている場合はtrue
        /// </returns>
        private bool IsMouseMoveOverDragThreshold(MouseEventArgs e)
        {
            // Either axis is enough. If both system minimums were 4, a move from (10,10) to
            // (15,11) passes because 5 > 4.
            Point currentPoint = e.GetPosition(DragScope);
            if (startPoint != null)
            {
                return (
                    Math.Abs(currentPoint.X - startPoint.Value.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(currentPoint.Y - startPoint.Value.Y) > SystemParameters.MinimumVerticalDragDistance
                    );
            }

            return false;
        }

        /// <summary>
        /// タッチムーブがドラッグしきい値を超えたかどうかを特定
        /// </summary>
        /// <returns>
        /// ドラッグしきい値を超えている場合はtrue
        /// </returns>
        private bool IsTouchMoveOverDragThreshold(TouchEventArgs e)
        {
            if (startPoint == null) return false;

            Point currentPoint = e.GetTouchPoint(DragScope).Position;
            if (startPoint != null)
            {
                // Only the vertical axis counts. From a start Y of 100, Y 131 passes (31 > 30) and
                // Y 130 does not, however far the touch moves sideways.
                return
                    (
                        Math.Abs(currentPoint.Y - startPoint.Value.Y) > touchMoveOverVerticalDragDistance
                    );
            }
            return false;
        }
        #endregion
    }
}
