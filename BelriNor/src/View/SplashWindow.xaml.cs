/*
 * Message window shown during long work. Its text is set once at construction, a non-null cancel
 * action makes the cancel button visible, and the owner closes it through CloseSplash.
 */
using System;
using System.Windows;

namespace BelriNor.View
{
    /// <summary>
    /// 起動中、処理中に表示するスプラッシュウィンドウ
    /// </summary>
    public partial class SplashWindow : Window
    {
        /// <summary>
        /// キャンセルボタンが押されたときの処理
        /// </summary>
        private readonly Action cancelAction;

        /// <param name="text">表示するメッセージ</param>
        /// <param name="cancelAction">キャンセルボタンの処理。nullならキャンセルボタンを表示しない。</param>
        public SplashWindow(string text = "", Action cancelAction = null)
        {
            InitializeComponent();
            message.Text = text;
            this.cancelAction = cancelAction;
            // With no action, the button keeps its initial visibility and the splash cannot be
            // cancelled.
            if (cancelAction != null)
            {
                cancelButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// スプラッシュを閉じます。
        /// </summary>
        public void CloseSplash()
        {
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // キャンセルは一度だけ
            cancelButton.IsEnabled = false;
            // The button is disabled first, so a second click cannot reach cancelAction. The
            // action runs synchronously in the click handler on the UI thread.
            cancelAction();
        }
    }
}
