/*
 * Resets the write-lock password using a request and response code. RequestCode shows a code from
 * OnetimeCodeHelper, the user enters an initialization code, and ExecuteInitialzeCommand checks it
 * before clearing the stored password hash and the lock flag in AppSettings. PasswordInitalized
 * tells the opening view model whether the reset happened, and it is read once the dialog has
 * closed. The constants fix the code length, the number of days a code stays valid, and the id
 * passed to the validator; all three must match between RequestCode and validation.
 */
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Model;
using System;
using System.Text.RegularExpressions;
using System.Windows;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// パスワード初期化ダイアログ
    /// </summary>
    public class PasswordInitDialogVm : ViewModelBase, IDialogVm
    {
        /// <summary>
        /// ワンタイムコードの桁数
        /// </summary>
        private const int ReqCodeLength = 6;

        /// <summary>
        /// ワンタイムコードの有効日数
        /// </summary>
        private const int OtpDay = 7;

        /// <summary>
        /// HLソフトの固有のID
        /// </summary>
        private const int ProductId = 25360;

        /// <summary>
        /// ワンタイムコードの内部保持
        /// </summary>
        private string initialzeCode = string.Empty;

        /// <summary>
        /// 使い捨てコード生成クラス
        /// </summary>
        private OnetimeCodeHelper onetimeCodeHelper = new OnetimeCodeHelper();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PasswordInitDialogVm()
        {
            // Only the initialize and cancel actions are wired; the dialog has no OK command.
            InitialzeCommand = new DelegateCommand(ExecuteInitialzeCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
        }
        /// <summary>
        /// ダイアログを閉じるアクション
        /// </summary>
        public Action CloseDialogWindow { get; set; }

        /// <summary>
        /// 初期化ボタンのコマンド操作
        /// </summary>
        public DelegateCommand InitialzeCommand { get; set; }

        /// <summary>
        /// キャンセルボタンのコマンド操作
        /// </summary>
        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// リクエストコードを返却する
        /// </summary>
        public string RequestCode
        {
            get
            {
                // A new call is made on every read and no change notification is raised for this
                // property, so a binding reads it once.
                return onetimeCodeHelper.GetRequestCode(ReqCodeLength);
            }
        }

        /// <summary>
        /// イニシャライズコードの入力用のプロパティ
        /// </summary>
        public string InitialzeCode
        {
            get
            {
                return initialzeCode;
            }
            set
            {
                initialzeCode = value;
                OnPropertyChanged(() => InitialzeCode);
            }
        }

        /// <summary>
        /// パスワードの初期化をしたかどうかを返却する
        /// </summary>
        public bool PasswordInitalized { get; private set; }

        /// <summary>
        /// 通常のメッセージダイアログを表示するぷろぱてぃ
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        /// <summary>
        /// 注意のメッセージダイアログを表示するプロパティ
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }

        /// <summary>
        /// スプラッシュを表示するプロパティ
        /// </summary>
        public Action<string, Action> ShowSplash { get; set; }

        /// <summary>
        /// スプラッシュを閉じるプロパティ
        /// </summary>
        public Action CloseSplash { get; set; }

        /// <summary>
        /// スプラッシュが閉じるまで待機するタスクを呼び出すプロパティ
        /// </summary>
        public Func<System.Threading.Tasks.Task> WaitSplash { get; set; }

        /// <summary>
        /// ダイアログを表示するプロパティ
        /// </summary>
        public Action<IDialogVm> ShowDialogWindow { get; set; }

        /// <summary>
        /// ダイアログを開始する時の処理
        /// </summary>
        public void EnterDialog()
        {
        }

        /// <summary>
        /// ダイアログの終了時の処理
        /// </summary>
        public void ExitDialog()
        {

        }

        /// <summary>
        /// 選択デバイス変更時の処理
        /// </summary>
        public void SelectedDeviceChanged()
        {
            // The dialog takes no action on device changes; it only logs a warning.
            ConetLog.Print(LogLevels.Warn, LogTypes.ANY, "本ダイアログ表示中に選択デバイスは変更されない。");
        }

        /// <summary>
        /// 初期化ボタンを押したときの処理
        /// </summary>
        private void ExecuteInitialzeCommand()
        {
            // 入力なし
            if (string.IsNullOrEmpty(InitialzeCode))
            {
                // The input is checked in order: empty, then printable ASCII, then validation by
                // the helper. Each failure shows a message and leaves the dialog open.
                ShowMessageDialog(Properties.Resources.MsgPassInitNoInput, MessageTypes.Information);
                return;
            }

            // 入力値のチェック
            Regex regex = new Regex(@"^[\x20-\x7E]+$");
            // The pattern accepts one or more characters from space through tilde, so input with
            // full-width or control characters is rejected before it reaches the helper.
            if (!(regex.Match(InitialzeCode).Success))
            {
                ShowMessageDialog(Properties.Resources.MsgPassInitInvalid, MessageTypes.Information);
                return;
            }

            // A format error and a failed validation show the same message. Validation uses the
            // same length as RequestCode together with the day count and id.
            if (!onetimeCodeHelper.ValidInitCode(ReqCodeLength, OtpDay, ProductId, InitialzeCode))
            {
                ShowMessageDialog(Properties.Resources.MsgPassInitInvalid, MessageTypes.Information);
                return;
            }
            // An empty hash means "no password", which is how OptionDialogVm decides that the
            // new-password option must be preselected.
            AppSettings.Instance.WriteLockPassword = string.Empty;
            AppSettings.Instance.IsWriteLock = false;
            ShowMessageDialog(Properties.Resources.MsgPassInitSuccess, MessageTypes.Information);
            // This is set before closing because the caller reads it right after ShowDialogWindow
            // returns.
            PasswordInitalized = true;
            CloseDialogWindow();
        }

        /// <summary>
        /// キャンセルボタンを操作したときの処理
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // Cancel always reports that no reset took place, even after a failed attempt.
            PasswordInitalized = false;
            CloseDialogWindow();
        }
    }
}
