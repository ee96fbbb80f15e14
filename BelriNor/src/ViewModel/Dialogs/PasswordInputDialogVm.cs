/*
 * Asks for the current write-lock password and reports the outcome through Result. Result is Ok
 * when the password matches, Initalized when the user resets it through a nested
 * PasswordInitDialogVm, and Cancel otherwise. Typed input is hashed with the salt given to the
 * constructor and compared with the hash read from AppSettings at that moment. Failed attempts go
 * to the same AppManager limiter that OptionDialogVm uses, so a lockout reached in one dialog also
 * blocks the other. The caller reads Result once ShowDialogWindow returns.
 */
using AldaTia.Logs;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Utilities.Helpers;
using System;
using System.Windows;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// パスワード入力ダイアログVM
    /// </summary>
    public class PasswordInputDialogVm : ViewModelBase, IDialogVm
    {
        /// <summary>
        /// 入力されたパスワード
        /// </summary>
        private string password = string.Empty;

        /// <summary>
        /// パスワードのハッシュ化に用いるソルト
        /// </summary>
        private string salt = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="password">比較対象となるパスワード</param>
        /// <param name="salt">開発側で設定する任意の文字列</param>
        public PasswordInputDialogVm(string password, string salt)
        {
            // The salt must equal the one used when the stored hash was made, or no input can ever
            // match.
            this.salt = salt;
            InitialzeCommand = new DelegateCommand(ExecuteInitialzeCommand);
            OkCommand = new DelegateCommand(ExecuteOkCommand);
            CanselCommand = new DelegateCommand(ExecuteCanselCommand);
        }

        /// <summary>
        /// ダイアログ表示結果
        /// </summary>
        public enum Results
        {
            /// <summary>確定</summary>
            Ok,

            /// <summary>キャンセル</summary>
            Cancel,

            /// <summary>初期化</summary>
            Initalized,
        }

        /// <summary>
        /// ダイアログ表示結果を返却する。
        /// </summary>
        public Results Result { get; private set; }

        /// <summary>
        /// 初期化ボタンのコマンド操作
        /// </summary>
        public DelegateCommand InitialzeCommand { get; set; }

        /// <summary>
        /// OKボタンのコマンド操作
        /// </summary>
        public DelegateCommand OkCommand { get; set; }

        /// <summary>
        /// キャンセルボタンのコマンド操作
        /// </summary>
        public DelegateCommand CanselCommand { get; set; }

        /// <summary>
        /// パスワードを入力を行うプロパティ
        /// </summary>
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
                OnPropertyChanged(() => Password);
                // OK availability depends on the typed password, so it is re-evaluated on every
                // keystroke.
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// ダイアログを閉じるアクション
        /// </summary>
        public Action CloseDialogWindow { get; set; }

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
        /// ダイアログを表示するプロパティ
        /// </summary>
        public Action<IDialogVm> ShowDialogWindow { get; set; }

        /// <summary>
        /// スプラッシュを閉じるプロパティ
        /// </summary>
        public Action CloseSplash { get; set; }

        /// <summary>
        /// スプラッシュが閉じるまで待機するタスクを呼び出すプロパティ
        /// </summary>
        public Func<System.Threading.Tasks.Task> WaitSplash { get; set; }

        /// <summary>
        /// ダイアログを開始する時の処理
        /// </summary>
        public void EnterDialog()
        {
            // Ok is the enum's zero value, so Result would read Ok until this line runs. Setting
            // Cancel here makes any close without a successful action report Cancel.
            Result = Results.Cancel;
        }

        /// <summary>
        /// ダイアログを終了する時の処理
        /// </summary>
        public void ExitDialog()
        {
        }

        /// <summary>
        /// 選択デバイス変更時の処理
        /// </summary>
        public void SelectedDeviceChanged()
        {
            ConetLog.Print(LogLevels.Warn, LogTypes.ANY, "本ダイアログ表示中に選択デバイスは変更されない。");
        }

        /// <summary>
        /// 初期化ボタン選択時の処理
        /// </summary>
        private void ExecuteInitialzeCommand()
        {
            // A fresh reset dialog is created on each press, so no earlier reset state carries
            // over.
            var passwordInitialize = new PasswordInitDialogVm();
            ShowDialogWindow(passwordInitialize);
            // If no reset took place, this dialog stays open so the user can try again or cancel.
            if (!passwordInitialize.PasswordInitalized)
            {
                return;
            }
            // The caller sees Initalized and closes itself, because the lock and password have
            // already been cleared.
            Result = Results.Initalized;
            CloseDialogWindow();
        }

        /// <summary>
        /// OKボタン選択時の処理
        /// </summary>
        private void ExecuteOkCommand()
        {
            // 施錠中のパスワード試行回数の規制中は、パスワード試行を即座に終了させる
            if (AppManager.Instance.OpPwdSecureLimiter.IsLimited)
            {
                // The check runs before any hashing, so attempts made while locked out are neither
                // counted nor compared.
                ShowMessageDialog(Properties.Resources.MsgHLGOptionpPasswordMatchAttemptLimited, MessageTypes.Information);
                return;
            }
            // パスワードチェック
            if (string.IsNullOrEmpty(Password) || AppSettings.Instance.WriteLockPassword != HashHelper.CreateHash(Password, salt, System.Text.Encoding.ASCII))
            {
                // 試行回数を加算して、パスワード試行回数による施錠中の規制を加える。
                AppManager.Instance.OpPwdSecureLimiter.AddAttemptNum();
                // An empty or wrong entry counts as one attempt, and then the limit is evaluated
                // again. If this attempt reaches the limit, the lockout message replaces the
                // mismatch message.
                AppManager.Instance.OpPwdSecureLimiter.SetLimitedParam();

                // パスワード試行回数規制中は。施錠中の規制メッセージを表示する。
                if (AppManager.Instance.OpPwdSecureLimiter.IsLimited)
                {
                    ShowMessageDialog(Properties.Resources.MsgHLGOptionpPasswordMatchAttemptLimited, MessageTypes.Information);
                    return;
                }
                // Below the limit, the mismatch message is shown and the dialog stays open for
                // another try.
                ShowMessageDialog(Properties.Resources.MsgHLGOptionPasswordPasswordNotMatchHL2, MessageTypes.Information);
                return;
            }
            // 施錠中のパスワード試行回数規制を解除する
            AppManager.Instance.OpPwdSecureLimiter.ClearLimitedParam();
            // Ok is set only after the password matched and the attempt limit was cleared.
            Result = Results.Ok;
            CloseDialogWindow();
        }

        /// <summary>
        /// OKボタンの活性、非活性
        /// </summary>
        private bool CanExecutePassInputOkCommand()
        {
            // This uses the same hash comparison as ExecuteOkCommand, but does not touch the
            // attempt limiter.
            if (string.IsNullOrEmpty(Password) || AppSettings.Instance.WriteLockPassword != HashHelper.CreateHash(Password, salt, System.Text.Encoding.ASCII))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// キャンセルボタン選択時の処理
        /// </summary>
        private void ExecuteCanselCommand()
        {
            // An explicit Cancel lets the caller leave the lock checkbox unchanged.
            Result = Results.Cancel;
            CloseDialogWindow();
        }
    }
}
