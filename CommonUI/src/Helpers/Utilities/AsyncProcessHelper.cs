/*
 * Keeps the calling thread's dispatcher pumping while a piece of work runs elsewhere, so a WPF
 * window stays responsive during a blocking call. DoRefleshWorker starts the work asynchronously
 * and polls it, calling DoEvents between polls to drain pending dispatcher work.
 */
namespace CommonUI.Helpers.Utilities
{
    using System;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// 实现异步操作的类。
    /// </summary>
    public static class AsyncProcessHelper
    {
        /// <summary>
        /// 委托异步操作拿到返回值传递给调用函数。
        /// </summary>
        private delegate void AsyncMethodCaller();

        /// <summary>
        /// Do Event。
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherOperationCallback exitFram = delegate(object obj)
                {
                    ((DispatcherFrame)obj).Continue = false;
                    return null;
                };

            {
                object temp = frame;
                // Background priority ranks below input and rendering, so the frame ends only
                // after queued work of those kinds has run.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, exitFram, temp);
            }

            Dispatcher.PushFrame(frame);
        }

      /// <summary>
      /// 运行其他线程.
      /// </summary>
      /// <param name="work">其他线程工作.</param>
      /// <param name="isUI">ターゲットスレッド系列の場合、True.(タイマースレッードは入ってなし)</param>
      public static void DoRefleshWorker(Action work, bool isUI)
        {
            // With isUI the pooled thread hands work back to the application dispatcher and waits;
            // this finishes only because the loop below keeps that dispatcher pumping.
            AsyncMethodCaller vAsyncCaller = isUI ? new AsyncMethodCaller(() => Application.Current.Dispatcher.Invoke(work)) : new AsyncMethodCaller(() => work());

            IAsyncResult iAsyncRst = vAsyncCaller.BeginInvoke(null, null);
            while (!iAsyncRst.IsCompleted)
            {
                System.Threading.Thread.Sleep(10);
                AsyncProcessHelper.DoEvents();
            }

            // EndInvoke rethrows any exception the work threw.
            vAsyncCaller.EndInvoke(iAsyncRst);
        }
    }
}
