/*
 * Lists the ports of the selected IO-Link master as editable rows and lets the user read settings,
 * write settings or assign a device to a port. EnterPage stores the master, refills Items with one
 * IOLinkMasterPortSettingItem per port in Ports order, and re-queries the read and write commands,
 * whose availability follows IsOnline. Read and write run the master's blocking calls on a worker
 * thread behind a splash screen, then re-raise change notification on every row so the grid shows
 * the master's current values. Choosing a device in the IODD selection dialog writes its identity
 * into the port's DisplaySettings and, when the master is offline, also prepares the port for that
 * device.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

using AldaTia.Logs;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.ViewModel.Items;
using BelriNor.ViewModel.Dialogs;
using System.Threading.Tasks;
using BelriNor.Properties;

namespace BelriNor.ViewModel.Pages
{
    public class IOLinkMasterPortSettingTabPageVm : ViewModelBase, IPageVm
    {
        #region Datas
        /// <summary>
        /// 機器選択メニュー
        /// </summary>
        public ObservableCollection<IOLinkMasterPortSettingItem> Items { get; } = new ObservableCollection<IOLinkMasterPortSettingItem>();

        /// <summary>
        /// Stays null until EnterPage runs; the page binds the commands before that, so IsOnline
        /// reads it as offline until EnterPage refreshes the commands.
        /// </summary>
        IOLinkMasterLG2 master;

        #endregion

        #region Property
        #region Command
        public DelegateCommand ReadCommand { get; private set; }
        public DelegateCommand WriteCommand { get; private set; }
        public DelegateCommand DeviceSelectCommand { get; private set; }
        #endregion

       

        /// <summary>
        /// オンライン
        /// </summary>
        public bool IsOnline
        { get{ return master?.DeviceInfo != null; } }
        

       


 

        /// <summary>
        /// AutoCheck
        /// </summary>
        public bool IsAutoCheck
        {
            get;
            set;
        }

        #endregion

        #region Constructor
        public IOLinkMasterPortSettingTabPageVm()
        {
            // Read and write are enabled only while IsOnline is true; EnterPage raises
            // CanExecuteChanged on both so they are re-evaluated once master is set.
            ReadCommand = new DelegateCommand(ExecuteReadCommand,CanExecuteReadCommand);
            WriteCommand = new DelegateCommand(ExecuteWriteCommand,CanExecuteWriteCommand);
            // Device selection is always enabled and also works while the master is offline.
            DeviceSelectCommand = new DelegateCommand(ExecuteDeviceSelectCommand, CanExecuteDeviceSelectCommand);
        }
        #endregion

        #region implementation of IPageVm
        public void EnterPage()
        {
            ConetLog.Assert(AppManager.Instance.SelectedDevice != null, LogTypes.Person, "設計上ここには来ない。");
            // Cast without a type check: the selected device must be an IOLinkMasterLG2.
            master = (IOLinkMasterLG2)AppManager.Instance.SelectedDevice;
  
            // Clearing first drops any rows that were built from a previously selected master's
            // ports.
            Items.Clear();
            
            foreach (var port in master.Ports)
            {
                Items.Add(new IOLinkMasterPortSettingItem(port));
            }
            OnPropertyChanged(()=> Items);
            ReadCommand.RaiseCanExecuteChanged();
            WriteCommand.RaiseCanExecuteChanged();
           
        }

        public bool ExitPage()
        {
            return true;
        }
        #endregion

        #region Command
        private async void ExecuteReadCommand()
        {
            var mainWindow = Application.Current.MainWindow;
            var mainWindowVm = (MainWindowVm)mainWindow.DataContext;
            // A read overwrites the displayed settings, so the user confirms first; any answer
            // other than Yes cancels.
            var result = mainWindowVm.ShowMessageDialog(Resources.MsgRecvSetting, MessageTypes.YesNo);
            if (result != MessageBoxResult.Yes) return;


            mainWindowVm.ShowSplash(Resources.MsgReadingSetting);
            // Items are refreshed only when the read succeeded.
            var succeeded = await Task.Run(() => master.ReadSettings());
            // The splash is closed before the result is checked, so both outcomes leave it closed.
            mainWindowVm.CloseSplash();
            if (!succeeded)
            {
                mainWindowVm.ShowMessageDialog(Resources.MsgComErrorController, MessageTypes.Error);
                return;
            }

            // Each row was built from one of the master's ports; re-raising its notifications
            // makes the bindings re-read the values just loaded.
            foreach (var item in Items)
            {
                item.OnPropertyChanged();
            }
        }
        private bool CanExecuteReadCommand()
        {
            return IsOnline;
        }
        private async void ExecuteWriteCommand()
        {
            // The write lock is checked before the confirmation prompt, so it blocks the write
            // even when IsAutoCheck is set.
            if (AppSettings.Instance.IsWriteLock)
            {
                ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Resources.MsgWriteLock, MessageTypes.OK);
                return;
            }
            // The confirmation is skipped only when IsAutoCheck is set.
            if (!IsAutoCheck)
            {
                var mainWindow = Application.Current.MainWindow;
                var mainWindowVm = (MainWindowVm)mainWindow.DataContext;
                var result = mainWindowVm.ShowMessageDialog(Resources.MsgSendSettingSelectController, MessageTypes.YesNo);
                if (result != MessageBoxResult.Yes) return;
            }
            var mainWindow2 = Application.Current.MainWindow;
            var mainWindowVm2 = (MainWindowVm)mainWindow2.DataContext;
            mainWindowVm2.ShowSplash(Resources.MsgWritingSetting);
            // WriteSettings blocks, so it runs on the thread pool; execution resumes on the UI
            // context afterwards.
            var resultWrite = await Task.Run(() => master.WriteSettings());
            // On failure the method stops without reading back, so the rows keep their current
            // values.
            if (!resultWrite)
            {
                mainWindowVm2.CloseSplash();
                mainWindowVm2.ShowMessageDialog(Resources.MsgComErrorWriteSetting, MessageTypes.Error);
                return;
            }
            System.Threading.Thread.Sleep(2000);
            // After a successful write the settings are read back from the master, and the rows
            // are then refreshed to show them.
            var succeeded = await Task.Run(() => master.ReadSettings());
            foreach (var item in Items)
            {
                item.OnPropertyChanged();
            }
            mainWindowVm2.CloseSplash();
        }
        private bool CanExecuteWriteCommand()
        {
            return IsOnline;
        }
        private bool CanExecuteDeviceSelectCommand(object parameter)
        {
            return true;
        }
        /// <summary>
        /// parameter is the row the command was invoked for; it is cast to
        /// IOLinkMasterPortSettingItem without a check.
        /// </summary>
        private void ExecuteDeviceSelectCommand(object parameter)
        {
            var vmDialog = new IOLinkIODDSelectDialogVm();
            //ダイアログを開いて
            var mainWindow = Application.Current.MainWindow;
            var mainWindowVm = (MainWindowVm)mainWindow.DataContext;
            mainWindowVm.ShowDialogWindow(vmDialog);

            // Only an explicit Cancel aborts; any other DialogResult continues and uses the
            // dialog's SelectedItem.
            if (vmDialog.DialogResult == System.Windows.Forms.DialogResult.Cancel) { return; }
       
            //編集中の値として保存する
            var selectedItem = (IOLinkMasterPortSettingItem)parameter;
            // SequenceNo is 1-based: SequenceNo 1 selects Ports[0] and SequenceNo 4 selects
            // Ports[3].
            var port = master.Ports[selectedItem.SequenceNo - 1];



            // Device ID, vendor ID and vendor name come from the IODD's device identity,
            // ProductName from the selected list entry, and IODDVersion from the IO-Link revision
            // in the communication profile.
            port.DisplaySettings.DeviceId = vmDialog.SelectedItem.IODD.CurrentDescription.DeviceIdentity.DeviceId;
            port.DisplaySettings.VendorId = vmDialog.SelectedItem.IODD.CurrentDescription.DeviceIdentity.VendorId;
            port.DisplaySettings.VendorName = vmDialog.SelectedItem.IODD.CurrentDescription.DeviceIdentity.VendorName;
            port.DisplaySettings.ProductName = vmDialog.SelectedItem.ProductName;
            port.DisplaySettings.IODDVersion = vmDialog.SelectedItem.IODD.CurrentDescription.CommNetworkProfile.IoLinkRevision;

            if (master.IsOnline == false)
            {
                //オフラインの場合、ここでポート設定値を更新しておかないとSaveLG2Fileの時に失敗する
                master.Ports[selectedItem.SequenceNo - 1].SetOfflineDevice(vmDialog.SelectedItem.IODD, vmDialog.SelectedItem.ProductId);
                master.ChildPropertyChanged();
            }
            // Only the edited row re-raises its notifications.
            selectedItem.OnPropertyChanged();
        }
        #endregion
    }
}
