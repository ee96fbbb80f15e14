using System;
using System.Threading.Tasks;
using AldaTia;
using AldaTia.Logs;
using SolveRex.ViewModel;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using SolveRex;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// バージョン情報ダイアログのViewModel
    /// </summary>
    public class VersionInformationDialogVm : ViewModelBase, IDialogVm
    {
        /// <summary>
        /// ファイルバージョン情報を取得を一度だけ行う
        /// </summary>
        private readonly FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VersionInformationDialogVm()
        {
            // Both commands take no parameter and have no CanExecute, so they are always enabled.
            this.OKCommand = new DelegateCommand(ExecuteOKCommand);
            this.UpdateCommand = new DelegateCommand(ExecuteUpdateCommand);
        }

        /// <summary>
        /// Iconイメージ
        /// </summary>
        public BitmapImage IconImage => new BitmapImage(new Uri("/Images/HL-G2-Favicon.ico", UriKind.Relative));

        /// <summary>
        /// OKボタン
        /// </summary>
        public DelegateCommand OKCommand { get; private set; }

        /// <summary>
        /// ダウンロードボタン
        /// </summary>
        public DelegateCommand UpdateCommand { get; private set; }


        /// <summary>
        /// ツール名
        /// </summary>
        public string ToolName
        {
            get
            {
                // These values come from the version resource of the file at Assembly.Location, as
                // read when the field was initialized.
                return fileVersionInfo.ProductName;
            }
        }

        /// <summary>
        /// バーション
        /// </summary>
        public string ToolVersion
        {
            get
            {
                return fileVersionInfo.FileVersion;
            }
        }

        /// <summary>
        /// 説明
        /// </summary>
        public string Description
        {
            get
            {
                // The description is always the empty string and is not taken from the version
                // resource.
                return string.Empty;
            }
        }

        /// <summary>
        /// コピーライト
        /// </summary>
        public string Copyright
        {
            get
            {
                return fileVersionInfo.LegalCopyright;
            }
        }


        /// <summary>
        /// ウィンドウを閉じるデリゲート
        /// </summary>
        public Action CloseDialogWindow { get; set; }

        /// <summary>
        /// メッセージボックス。メッセージダイアログアクション
        /// </summary>
        public Func<string, SolveRex.MessageDialog.MessageTypes, System.Windows.MessageBoxResult> ShowMessageDialog { get; set; }

        /// <summary>
        /// メッセージボックス。ワーニングダイアログアクション
        /// </summary>
        public Func<string, SolveRex.MessageDialog.MessageTypes, System.Windows.MessageBoxResult> ShowWarningDialog { get; set; }

        /// <summary>
        /// スプラッシュ/// ローディング開始アクション
        /// </summary>
        public Action<string, Action> ShowSplash { get; set; }

        /// <summary>
        /// スプラッシュ/// ローディングを閉じるアクション
        /// </summary>
        public Action CloseSplash { get; set; }

        /// <summary>
        /// スプラッシュ/// ローディング終了を待つアクション
        /// </summary>
        public Func<Task> WaitSplash { get; set; }

        /// <summary>
        /// ダイアログを開けるためのデリゲート
        /// </summary>
        public Action<IDialogVm> ShowDialogWindow { get; set; }

        /// <summary>
        /// ダイアログを開く時に呼ばれる
        /// </summary>
        public void EnterDialog()
        { }

        /// <summary>
        /// ダイアログを閉じる時に呼ばれる
        /// </summary>
        public void ExitDialog()
        {}

        /// <summary>
        /// 通信Pollingが有る中で　選択デバイスを（重複しない）指定するので、どちらかで選ぶことで統一した。
        /// </summary>
        public void SelectedDeviceChanged()
        {
            //クリック可能で無い・・・なので呼び出されても入らない
            ConetLog.Print(LogLevels.Error, LogTypes.GUI, "本ダイアログ表示中に選択デバイスは変更されない。", 2);
        }

        /// <summary>
        /// OKを選択
        /// </summary>
        private void ExecuteOKCommand()
        {
            // CloseDialogWindow must be assigned by the host before OK is used; invoking it while
            // null throws.
            this.CloseDialogWindow.Invoke();
        }

        /// <summary>
        /// ダウンロード
        /// </summary>
        private void ExecuteUpdateCommand()
        {
            // This shows a fixed message with the OK button type, ignores the returned result, and
            // performs no other action.
            this.ShowMessageDialog("アップロードしました。(仮)", SolveRex.MessageDialog.MessageTypes.OK);
        }
    }
}
