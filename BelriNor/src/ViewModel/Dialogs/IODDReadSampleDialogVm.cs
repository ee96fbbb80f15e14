/*
 * Maintains the set of IODD files registered in IODDManager from a dialog. The user can import a
 * chosen file, delete a selected entry, or close the dialog with a yes/no outcome. An import first
 * asks IODDManager how the file relates to what is already registered, confirms or refuses on that
 * basis, then registers the file and refreshes the list. The list is rebuilt from IODDManager on
 * every read, so raising its change notification after an import or a delete is what updates the
 * view. Result is true only when the create-master button closed the dialog.
 */
using AldaTia.Logs;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using BelriNor.Model;
using BelriNor.ViewModel.Items;
using AldaTia.Utilities.Helpers;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// IODD登録ダイアログViewModelクラス
    /// </summary>
    public class IODDReadSampleDialogVm : ViewModelBase, IDialogVm
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IODDReadSampleDialogVm()
        {
            // コマンド設定
            IODDReadCommand = new DelegateCommand(ExecuteIODDReadCommand);
            CreateMasterCommand = new DelegateCommand(ExecuteCreateMasterCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
            DeleteCommand = new DelegateCommand(ExecuteDeleteCommand);
        }

        /// <summary>
        /// IODD読込ボタンコマンド
        /// </summary>
        public DelegateCommand IODDReadCommand { get; private set; }

        /// <summary>
        /// マスタ作成ボタンコマンド
        /// </summary>
        public DelegateCommand CreateMasterCommand { get; private set; }

        /// <summary>
        /// 削除ボタンコマンド
        /// </summary>
        public DelegateCommand DeleteCommand { get; private set; }

        /// <summary>
        /// キャンセルボタンコマンド
        /// </summary>
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// ダイアログClose要求デリゲート
        /// </summary>
        public Action CloseDialogWindow { get; set; }

        /// <summary>
        /// Message Dialog の表示を要求するデリゲート
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }

        /// <summary>
        /// Warningダイアログの表示を要求するデリゲート
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }

        /// <summary>
        /// スプラッシュ画面の表示を要求するデリゲート
        /// </summary>
        public Action<string, Action> ShowSplash { get; set; }

        /// <summary>
        /// スプラッシュ非表示を要求するデリゲート
        /// </summary>
        public Action CloseSplash { get; set; }

        /// <summary>
        /// スプラッシュ画面が閉じるまで待つ非同期関数
        /// </summary>
        public Func<Task> WaitSplash { get; set; }

        /// <summary>
        /// ダイアログ表示を要求するデリゲート
        /// </summary>
        public Action<IDialogVm> ShowDialogWindow { get; set; }

        /// <summary>
        /// 戻り値取得用プロパティ
        /// </summary>
        public bool Result { get; private set; }

        /// <summary>
        /// 登録済みリスト取得用プロパティ
        /// </summary>
        public ObservableCollection<string> RegisteredList
        {
            // Builds a new collection from the keys in IODDManager on every get. The view sees
            // changes only when RegisteredList is raised, which happens after a successful import
            // and after a delete.
            get
            {
                ObservableCollection<string> list = new ObservableCollection<string>();
                IODDManager.Instance.Iodds.ForEach(iodd => { list.Add(iodd.Key); });
                return list;
            }
        }

        /// <summary>
        /// 選択アイテム取得用プロパティ
        /// </summary>
        public string SelectedItem { get; set; }

        /// <summary>
        /// ダイアログ表示時の処理
        /// </summary>
        public void EnterDialog()
        {
        }

        /// <summary>
        /// ダイアログ終了時の処理
        /// </summary>
        public void ExitDialog()
        {
        }

        /// <summary>
        /// 選択デバイス変更時の処理
        /// </summary>
        public void SelectedDeviceChanged()
        {
        }


        /// <summary>
        /// IODD読込ボタン押下時の処理
        /// </summary>
        private void ExecuteIODDReadCommand()
        {

            OpenFileDialog fildDialog = new OpenFileDialog();
            // ShowDialog returns a nullable bool, and only an explicit false aborts here.
            if (fildDialog.ShowDialog() == false)
            {
                // キャンセル時は抜ける
                return;
            }
            string filePath = fildDialog.FileName;

            // 所持状態を取得
            IODDManager.RegisterStates state = IODDManager.Instance.GetRegisterStates(filePath);

            // ダイアログ内での動作が異なるため個別に処理
            switch (state)
            {
                // When an older or newer version is already present, the import continues only on
                // Yes; any other answer aborts with nothing registered.
                case IODDManager.RegisterStates.OlderAvailable:
                    if (ShowMessageDialog(Resources.IOLinkIODDOlderAvailable, MessageTypes.YesNo) != MessageBoxResult.Yes)
                    {
                        // キャンセル時は抜ける
                        return;
                    }
                    break;
                case IODDManager.RegisterStates.NewerAvailable:
                    if (ShowMessageDialog(Resources.IOLinkIODDOlderNewerAvailable, MessageTypes.YesNo) != MessageBoxResult.Yes)
                    {
                        // キャンセル時は抜ける
                        return;
                    }
                    break;
                // An identical registration is refused with an OK message, and no import is
                // attempted.
                case IODDManager.RegisterStates.Registered:
                    ShowMessageDialog(Resources.IOLinkIODDOlderRegistered, MessageTypes.OK);
                    return;
                case IODDManager.RegisterStates.NotRegisterd:
                    break;
                // An unlisted state only asserts, then falls through to registration in the same
                // way as NotRegisterd.
                default:
                    ConetLog.Assert(false, LogTypes.METHODIN, "設計上、ここに来ることはあり得ない。");
                    break;
            }

            // 登録処理
            bool result = IODDManager.Instance.RegistIODD(filePath);

            // The list is raised only after a successful registration; a failure shows a message
            // and leaves the notification unraised.
            if (result)
            {
                ShowMessageDialog(Resources.IOLinkIODDImportSuccess, MessageTypes.OK);
                OnPropertyChanged(() => RegisteredList);
            }
            else
            {
                ShowMessageDialog(Resources.IOLinkIODDImportFailure, MessageTypes.OK);
            }
        }

        /// <summary>
        /// マスタ作成ボタン押下時の処理
        /// </summary>
        private void ExecuteCreateMasterCommand()
        {
            // This is the only place Result becomes true; it starts false, and cancel sets it
            // false again.
            Result = true;
            CloseDialogWindow();
        }

        /// <summary>
        /// 削除ボタン押下時の処理
        /// </summary>
        private void ExecuteDeleteCommand()
        {
            // With nothing selected the button does nothing. Otherwise the key is deleted only
            // after a Yes to a confirmation that names the selected key, and the list is raised
            // afterwards.
            if (SelectedItem != null)
            {
                if (ShowMessageDialog(string.Format(Resources.IOLinkIODDImportDeleteCheck, SelectedItem), MessageTypes.YesNo) != MessageBoxResult.Yes)
                {
                    // キャンセル時は抜ける
                    return;
                }
                IODDManager.Instance.Delete(SelectedItem);
                OnPropertyChanged(() => RegisteredList);
            }
        }

        /// <summary>
        /// キャンセルボタン押下時の処理
        /// </summary>
        private void ExecuteCancelCommand()
        {
            Result = false;
            CloseDialogWindow();
        }
    }
}
