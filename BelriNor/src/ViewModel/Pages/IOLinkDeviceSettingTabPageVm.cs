/*
 * Backs a settings page for the IO-Link device that AppManager has selected. EnterPage stores that
 * device in Device and rebuilds its parameter list, and both commands then act on it, so they rely
 * on EnterPage having run first. Sending checks the global write lock and, unless IsAutoCheck is
 * set, asks the user to confirm; it then runs the device write on a worker thread behind a splash
 * screen and reports a communication error if the write fails. The receive command does not talk
 * to the device: it walks the parameter tree and shows each item flagged as changed, with its
 * setting value and display value.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using BelriNor.Model;
using TEConcept.IOLink.IODD.Types;
using AldaTia.Logs;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using CommonUI.UserControls.PropertyGrid;
using BelriNor.Properties;
using BelriNor.Model.Managers;
using System.Text;
using System.Threading.Tasks;
using BelriNor.ViewModel.Dialogs;

namespace BelriNor.ViewModel.Pages
{
    public class IOLinkDeviceSettingTabPageVm : ViewModelBase, IPageVm
    {
        #region Data
        #endregion


        #region Property
        #region Command
        public DelegateCommand SendDeviceCommand { get; private set; }
        public DelegateCommand ReceiveDeviceCommand { get; private set; }
        #endregion


        /// <summary>
        /// Set only by EnterPage, so it stays null until the page is first entered, and every
        /// command dereferences it without a check.
        /// </summary>
        public IOLinkDevice Device { get; private set; }

        /// <summary>
        /// ユーザー権限Level
        /// </summary>
        public List<UserRole> UserRoles
        {
            // IOLinkDevice here is the type, not the Device property, so the role list and the
            // selected role are static and shared by every instance rather than held per page.
            get { return IOLinkDevice.UserRoles; }
        }

        /// <summary>
        /// 選択されているユーザー権限Level
        /// </summary>
        public UserRole SelectedUserRole
        {
            get { return IOLinkDevice.UserRole; }
            set {
                // The rebuild goes through Device, so this setter assumes EnterPage has already
                // assigned it.
                IOLinkDevice.UserRole = value; OnPropertyChanged(() => SelectedUserRole);
                //権限レベルを変更すると、表示項目が変わるので
                Device.RebuildParameters();
            }
        }

        /// <summary>
        /// オンライン
        /// </summary>
        public bool IsOnline
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 変更有無
        /// </summary>
        public bool IsModified
        {
            get
            {
                bool isModified = true;
                return isModified;
            }
        }

        /// <summary>
        /// AutoCheck
        /// </summary>
        public bool IsAutoCheck
        {
            get;
            set;
        }

        #endregion

        #region constructor
        public IOLinkDeviceSettingTabPageVm()
        {
            SendDeviceCommand = new DelegateCommand(ExecuteSendDeviceCommand);
            ReceiveDeviceCommand = new DelegateCommand(ExecuteReceiveDeviceCommandAsync);
        }
        #endregion

        #region implementation of IPageVm
        public void EnterPage()
        {
            ConetLog.Assert(AppManager.Instance.SelectedDevice != null, LogTypes.Person, "設計上ここには来ない。");
            // Cast without a type check: the selected device must be an IOLinkDevice or an
            // InvalidCastException is thrown.
            Device = (IOLinkDevice)AppManager.Instance.SelectedDevice;

            // Notifies every bound property because Device has just been replaced.
            RaiseAllPropertyChanged();

            //ボーレートを確実に反映しないと、取得に失敗する。
            Device.RebuildParameters();
        }

        public bool ExitPage()
        {
            return true;
        }
        #endregion

        #region command
        /// <summary>
        /// 書込
        /// </summary>
        private void ExecuteSendDeviceCommand()
        {
            // The write lock blocks every send, whatever IsAutoCheck is set to.
            if (AppSettings.Instance.IsWriteLock)
            {
                var mainWindowVm = (MainWindowVm)Application.Current.MainWindow.DataContext;
                mainWindowVm.ShowMessageDialog(Resources.MsgWriteLock, MessageTypes.OK);
                return;
            }
            // IsAutoCheck skips only this confirmation prompt; any answer other than Yes cancels
            // the send.
            if (IsAutoCheck == false)
            {
                var mainWindow = Application.Current.MainWindow;
                var mainWindowVm = (MainWindowVm)mainWindow.DataContext;
                var result = mainWindowVm.ShowMessageDialog(Resources.MsgSendSettingSelectController, MessageTypes.YesNo);
                if (result != MessageBoxResult.Yes) return;
            }

            // SendDeviceAsync is async void and cannot be awaited, so this method returns before
            // the write has finished.
            SendDeviceAsync();
        }

        private async void SendDeviceAsync()
        {

            var mainWindow = Application.Current.MainWindow;
            var mainWindowVm = (MainWindowVm)mainWindow.DataContext;
            mainWindowVm.ShowSplash(Resources.MsgWritingSetting);
            // WriteSettings runs on a thread-pool thread so the UI thread stays free while the
            // splash is shown; its bool result says whether the write succeeded.
            var sendTask = Task.Run(() =>
            {
                return Device.WriteSettings();
            });
            // WhenAll over one task just awaits sendTask; execution then resumes on the captured
            // UI context, so the notification and dialogs below run there.
            await Task.WhenAll(sendTask);

            OnPropertyChanged(() => IsModified);

            //変更検知のリセット
            mainWindowVm.CancelCopyCommand.Execute(null);

            // Reading Result does not block here because the task has already completed; the error
            // text comes from the device itself.
            if (!sendTask.Result)
            {
                mainWindowVm.ShowMessageDialog(Device.GetComErrorMessage(), MessageTypes.OK);
            }
            // Reached on both success and failure, after any error dialog call has returned.
            mainWindowVm.CloseSplash();
        }

        /// <summary>
        /// 読込
        /// </summary>
        private void ExecuteReceiveDeviceCommandAsync()
        {

            var result = string.Empty;
            // Only the local parameter state is inspected; nothing is read from the device.
            result = CheckChangedParameter(Device.Parameters);
     
            // An empty string means no item anywhere in the tree is flagged as changed.
            if (string.IsNullOrEmpty(result) == false)
            {
                var mainWindow = Application.Current.MainWindow;
                var mainWindowVm = (MainWindowVm)mainWindow.DataContext;
                mainWindowVm.ShowMessageDialog(result, MessageTypes.OK);
            }
            else
            {
                var mainWindow = Application.Current.MainWindow;
                var mainWindowVm = (MainWindowVm)mainWindow.DataContext;
                mainWindowVm.ShowMessageDialog("変更されたパラメータは存在しません。", MessageTypes.OK);
            }


        }

        /// <summary>
        /// 変更されたパラメータをチェックする
        /// </summary>
        /// <param name="propertyGridItems"></param>
        /// <returns>変更された内容</returns>
        private string CheckChangedParameter(ObservableCollection<PropertyGridItemBase> propertyGridItems)
        {
            // Recursive depth-first walk: a changed item is written before its children, and
            // children are always checked, whether or not the parent changed. For an item named
            // Gain changed from 10 to 20 the line is "Gain: 変更前 ：10 ⇒ 変更後 :20" followed by CRLF.
            var result = new StringBuilder();

            foreach (var prop in propertyGridItems)
            {
                if (prop.IsValueChanged == true)
                {
                    result.Append(prop.Name);
                    result.Append(": 変更前 ：");
                    result.Append(prop.SettingValue);
                    result.Append(" ⇒ 変更後 :");
                    result.Append(prop.DisplayValue);
                    result.Append("\r\n");
                }
                // Null Children marks a leaf; the nested call returns an empty string when no
                // descendant changed, so appending it then adds nothing.
                if (prop.Children != null)
                {
                    result.Append(CheckChangedParameter(prop.Children));
                }
            }
            return result.ToString();
        }
        #endregion
    }
}
