/*
 * Hosts one dialog page. The constructor turns the dialog view model into its registered view and
 * puts it in the frame; the page can later make the window non-resizable.
 */
using System.Windows;
using BelriNor.ViewModel.Dialogs;

namespace BelriNor.View
{
    /// <summary>
    /// ダイアログ画面(Page)を表示するウィンドウ
    /// </summary>
    public partial class DialogWindow : Window
    {
        public DialogWindow(IDialogVm dialogVm)
        {
            InitializeComponent();
            // The converter creates the page and sets the view model as its DataContext before it
            // is shown.
            frame.Content = new ViewModelViewConverter().Convert(dialogVm, null, null, null);
        }

        /// <summary>
        /// サイズ変更を禁止します。
        /// </summary>
        public void SetNoResize()
        {
            ResizeMode = ResizeMode.NoResize;
        }
    }
}
