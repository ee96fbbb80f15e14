/*
 * Backs the write-lock options dialog. It loads the lock flag and the stored password hash from
 * the shared AppSettings singleton, lets the user turn the lock on or off and set a new
 * four-character password, and writes the result back when OK is pressed. Turning the lock off
 * while a password exists asks for that password through a nested PasswordInputDialogVm.
 * nowSettingPassword keeps the hash as it was on opening, or as last synchronized, and ExitDialog
 * puts it back into AppSettings unless OK finished. While the dialog is shown, settings-file
 * change events re-read the settings on the UI thread. isChanging and isSynchronize keep that
 * resync from clashing with this dialog's own writes and prompts.
 */
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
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
    /// オプションダイアログのVM
    /// </summary>
    public class OptionDialogVm : ViewModelBase, IDialogVm
    {
        /// <summary>
        /// 書込み施錠のチェック状態
        /// </summary>
        private bool isWriteLockChecked;
        /// <summary>
        /// パスワード入力のチェック状態
        /// </summary>
        private bool isNewPasswordChecked;
        /// <summary>
        /// パスワード既設定の有無
        /// </summary>
        private bool isPasswordExist;
        /// <summary>
        /// 確定を行ったかどうか
        /// </summary>
        private bool isDecision;
        /// <summary>
        /// 設定値変更中かどうし
        /// </summary>
        private bool isChanging;
        /// <summary>
        /// 設定値を同期中かどうか
        /// </summary>
        private bool isSynchronize;
        /// <summary>
        /// 現在設定中のパスワード
        /// </summary>
        private string nowSettingPassword = string.Empty;
        /// <summary>
        /// 現在設定されているパスワード
        /// </summary>
        private string currentPassword = string.Empty;
        /// <summary>
        /// 新規として設定を行うパスワード
        /// </summary>
        private string newPassword = string.Empty;
        /// <summary>
        /// 新規として設定を行うパスワード(確認用)
        /// </summary>
        private string newPassword2 = string.Empty;
        /// <summary>
        /// 施錠するパスワードのハッシュ化に用いるソルト
        /// </summary>
        private string salt = "HL-G2_20210729150209";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public OptionDialogVm()
        {
            // The commands must exist before IsWriteLockChecked is assigned below, because its
            // setter calls OkCommand.RaiseCanExecuteChanged and would throw on a null command.
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
            OkCommand = new DelegateCommand(ExecuteOkCommand);
            
            // IsPasswordExist is still false here, so the setter cannot reach the password prompt,
            // which would call ShowDialogWindow before the host has assigned it.
            IsWriteLockChecked = AppSettings.Instance.IsWriteLock;
            var pass = AppSettings.Instance.WriteLockPassword;
            // The stored value is a hash. When it is empty there is nothing to verify, so the
            // new-password option is preselected.
            if (string.IsNullOrEmpty(AppSettings.Instance.WriteLockPassword))
            {
                IsPasswordExist = false;
                IsNewPasswordChecked = true;
            }
            else
            {
                // A snapshot of the stored hash. It is used to verify the current password, as the
                // default hash on OK, and to restore the setting in ExitDialog.
                nowSettingPassword = pass;
                IsPasswordExist = true;
                IsNewPasswordChecked = false;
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
        /// キャンセルボタンのコマンド操作
        /// </summary>
        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// OKボタンのコマンド操作
        /// </summary>
        public DelegateCommand OkCommand { get; set; }

        /// <summary>
        /// 書込み施錠がチェックされているかどうか
        /// </summary>
        public bool IsWriteLockChecked
        {
            get
            {
                return isWriteLockChecked;
            }
            set
            {
                // A prompt is needed only when the user clears the lock while a password exists
                // and the persisted setting is locked. Checking the box, or clearing a lock that
                // was never saved, passes straight through.
                if (IsPasswordExist
                &&  value == false
                &&  AppSettings.Instance.IsWriteLock)
                {
                    // isSynchronize is true only while the settings-file handler pushes an outside
                    // change, so no password is asked for then.
                    if (!isSynchronize)
                    {
                        // The same salt is used here as in ExecuteOkCommand, so both dialogs hash
                        // input the same way.
                        var HlgPasswordInput = new PasswordInputDialogVm(nowSettingPassword, salt);
                        ShowDialogWindow(HlgPasswordInput);
                        switch (HlgPasswordInput.Result)
                        {
                            // The password was verified and stays stored; only the lock is being
                            // released, so the new-password option is cleared.
                            case PasswordInputDialogVm.Results.Ok:
                                // パスワード入力OK
                                IsPasswordExist = true;
                                IsNewPasswordChecked = false;
                                break;

                            // The reset dialog has already emptied the password and cleared the
                            // lock in AppSettings, so this dialog is closed. The field below is
                            // still updated once CloseDialogWindow returns.
                            case PasswordInputDialogVm.Results.Initalized:
                                CloseDialogWindow();
                                break;

                            // On Cancel or any other result the setter returns before storing the
                            // value, so the field stays checked and OK availability is not
                            // re-evaluated.
                            case PasswordInputDialogVm.Results.Cancel:
                            default:
                                return;
                        }
                    }
                    else
                    {
                        IsPasswordExist = true;
                        IsNewPasswordChecked = false;
                    }
                }
                isWriteLockChecked = value;
                OnPropertyChanged(() => IsWriteLockChecked);
                // The lock state takes part in deciding whether OK is enabled, so it is
                // re-evaluated after every change.
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// パスワードの新規をチェックしているかどうか
        /// </summary>
        public bool IsNewPasswordChecked
        {
            get
            {
                return isNewPasswordChecked;
            }
            set
            {
                isNewPasswordChecked = value;
                OnPropertyChanged(() => IsNewPasswordChecked);
            }
        }

        /// <summary>
        /// パスワードが存在しているかどうか
        /// </summary>
        public bool IsPasswordExist
        {
            get
            {
                return isPasswordExist;
            }
            set
            {
                isPasswordExist = value;
                OnPropertyChanged(() => IsPasswordExist);
            }
        }

        /// <summary>
        /// 現在の施錠パスワード
        /// </summary>
        public string CurrentPassword
        {
            get
            {
                return currentPassword;
            }
            set
            {
                currentPassword = value;
                OnPropertyChanged(() => CurrentPassword);
                // This holds the plain text the user types. ExecuteOkCommand hashes it before
                // comparing it with the stored hash.
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// 設定予定の新しいパスワード
        /// </summary>
        public string NewPassword
        {
            get
            {
                return newPassword;
            }
            set
            {
                newPassword = value;
                OnPropertyChanged(() => NewPassword);
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// 設定予定の新しいパスワードで不整合を確認用のパスワード
        /// </summary>
        public string NewPassword2
        {
            get
            {
                return newPassword2;
            }
            set
            {
                newPassword2 = value;
                OnPropertyChanged(() => NewPassword2);
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// ダイアログを表示する時の処理
        /// </summary>
        public void EnterDialog()
        {
            // This pairs with the unsubscription in ExitDialog. Without that pairing the
            // AppSettings singleton would keep calling this view model after the dialog is gone.
            AppSettings.Instance.EventSettingsFileChanged += Instance_EventSettingsFileChanged;
        }

        /// <summary>
        /// ダイアログを非表示にするときの処理
        /// </summary>
        public void ExitDialog()
        {
            // Unsubscribing first means no resync can arrive while the snapshot is being written
            // back.
            AppSettings.Instance.EventSettingsFileChanged -= Instance_EventSettingsFileChanged;
            // 確定を行っていない限り、内部的に参照しているデータの戻しを行う。
            if (!isDecision)
            {
                var passwordWord = AppSettings.Instance.WriteLockPassword;

                // Without a confirmed OK, any change made to the stored hash while the dialog was
                // open is undone. The assignment is skipped when the stored hash already equals
                // the snapshot.
                if (passwordWord != nowSettingPassword)
                {
                    AppSettings.Instance.WriteLockPassword = nowSettingPassword;
                }
            }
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
        /// キャンセルボタン選択時の処理
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // isDecision stays false, so ExitDialog restores the password snapshot.
            CloseDialogWindow();
        }

        /// <summary>
        /// OKボタン選択時の処理
        /// </summary>
        private void ExecuteOkCommand()
        {
            // This is true when the checkbox differs from the persisted flag. For example,
            // persisted locked and checkbox cleared gives true, so the "unlocked" message is shown
            // at the end.
            var isRefreshWriteLockButton = !(IsWriteLockChecked == AppSettings.Instance.IsWriteLock);
            // By default the existing hash is kept; it is replaced only when a valid new password
            // is entered below.
            var newSettingPassword = nowSettingPassword;
            // A new password is validated only when locking with the new-password option selected;
            // every other combination skips straight to saving.
            if (IsWriteLockChecked && IsNewPasswordChecked)
            {
                // Replacing an existing password requires the current one first.
                if (IsPasswordExist)
                {
                    // 施錠中のパスワード試行回数の規制中は、パスワード試行を即座に終了させる
                    if (AppManager.Instance.OpPwdSecureLimiter.IsLimited)
                    {
                        // The check runs before any hashing, so attempts made while locked out are
                        // neither counted nor compared.
                        ShowMessageDialog(Properties.Resources.MsgHLGOptionpPasswordMatchAttemptLimited, MessageTypes.Information);
                        return;
                    }

                    // 現在設定中のパスワードチェックを行う
                    if (string.IsNullOrEmpty(CurrentPassword) || nowSettingPassword != HashHelper.CreateHash(CurrentPassword, salt, System.Text.Encoding.ASCII))
                    {
                        // パスワードが異なる場合は、試行回数を加算して、パスワード試行回数による施錠中の規制を加える。
                        AppManager.Instance.OpPwdSecureLimiter.AddAttemptNum();
                        // An empty or wrong entry counts as one attempt, and then the limit is
                        // evaluated again. If this attempt reaches the limit, the lockout message
                        // replaces the mismatch message.
                        AppManager.Instance.OpPwdSecureLimiter.SetLimitedParam();

                        // パスワード試行回数規制中は。施錠中の規制メッセージを表示する。
                        if (AppManager.Instance.OpPwdSecureLimiter.IsLimited)
                        {
                            ShowMessageDialog(Properties.Resources.MsgHLGOptionpPasswordMatchAttemptLimited, MessageTypes.Information);
                            return;
                        }
                        ShowMessageDialog(Properties.Resources.MsgHLGOptionPasswordPasswordNotMatchHL2, MessageTypes.Information);
                        return;
                    }
                    // 施錠中のパスワード試行回数規制を解除する
                    AppManager.Instance.OpPwdSecureLimiter.ClearLimitedParam();
                }

                // 新規パスワードのチェックを行う。
                if (string.IsNullOrEmpty(NewPassword))
                {
                    // The new password is checked in order: empty, then length, then confirmation.
                    // The first failure shows its message and the dialog stays open.
                    ShowMessageDialog(Properties.Resources.MsgOptionInputNewPasswordNotInput, MessageTypes.Information);
                    return;
                }
                // Exactly four characters are required: "abcd" passes, while "abc" and "abcde" are
                // rejected.
                if (NewPassword.Length != 4)
                {
                    ShowMessageDialog(Properties.Resources.MsgOptionInputNewPasswordNot4Char, MessageTypes.Information);
                    return;
                }
                if (NewPassword != NewPassword2)
                {
                    ShowMessageDialog(Properties.Resources.MsgOptionInputNewPasswordUnMatch, MessageTypes.Information);
                    return;
                }

                // Only the salted hash is stored, never the plain text. It uses ASCII encoding,
                // the same as the verification code in this file and in PasswordInputDialogVm.
                newSettingPassword = HashHelper.CreateHash(NewPassword, salt, System.Text.Encoding.ASCII);
                // Setting a new password always shows the lock message, even when the lock was
                // already on.
                isRefreshWriteLockButton = true;
            }
            
            // This is set before AppSettings is written, so the file-change handler ignores the
            // changes this method triggers. It is never reset, because the dialog closes right
            // after.
            isChanging = true;

            if (IsWriteLockChecked)
            {
                AppSettings.Instance.IsWriteLock = true;
                AppSettings.Instance.WriteLockPassword = newSettingPassword;
            }
            else
            {
                // Only the flag is cleared; the stored hash stays, so locking again later with the
                // new-password option off reuses it.
                AppSettings.Instance.IsWriteLock = false;
            }

            if (isRefreshWriteLockButton)
            {
                // The message is chosen from the flag just written, not from the checkbox.
                ShowMessageDialog(AppSettings.Instance.IsWriteLock
                        ? Properties.Resources.MsgOptionWriteLocked
                        : Properties.Resources.MsgOptionWriteUnLocked,
                    MessageTypes.Information);
            }

            // This must be set before closing so that ExitDialog keeps the settings written above.
            isDecision = true;
            CloseDialogWindow();
        }

        /// <summary>
        /// OKボタンの活性、非活性
        /// </summary>
        private bool CanExecuteDecisionCommand()
        {
            // 新規パスワードを設定しない場合
            if(!IsWriteLockChecked || !IsNewPasswordChecked)
            {
                // With the lock off, or with no new password to set, there is nothing to validate.
                return true;
            }
            // パスワードが存在しているかどうか
            if (IsPasswordExist)
            {
                if (string.IsNullOrEmpty(CurrentPassword) || nowSettingPassword != CurrentPassword)
                {
                    return false;
                }
            }

            // パスワードの入力を行っているかどうか
            if (string.IsNullOrEmpty(NewPassword) || string.IsNullOrEmpty(NewPassword2))
            {
                // Both new-password fields must be filled in.
                return false;
            }

            // パスワードの不整合がないかどうか
            if (NewPassword != NewPassword2)
            {
                // Differing entries disable OK; for example, "1234" and "1243" return false.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 外部設定更新イベントのハンドラ
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        private void Instance_EventSettingsFileChanged(object sender, EventArgs e)
        {
            // Events caused by this dialog's own OK write are ignored.
            if (!isChanging)
            {
                // This runs synchronously on the UI thread, because the properties below raise
                // binding notifications and the setter may show dialogs.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The flag is set around the setter so that clearing the lock from an outside
                    // change marks the password as existing without asking for it.
                    isSynchronize = true;
                    IsWriteLockChecked = AppSettings.Instance.IsWriteLock;
                    // The snapshot takes the externally written hash, so later verification and
                    // the restore in ExitDialog use the current value.
                    nowSettingPassword = AppSettings.Instance.WriteLockPassword;
                    isSynchronize = false;
                });
            }
        }
    }
}
