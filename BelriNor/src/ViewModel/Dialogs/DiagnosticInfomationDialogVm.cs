/*
 * Shows the diagnostic flags of the online devices while this dialog is open, refreshing them on
 * each slow polling tick. EnterDialog attaches UpdateDiagnosticInfomation to PollingManager's
 * EventSlow and ExitDialog detaches it. Each tick reads the IoT flags of every online
 * HLGController and turns each set bit of its error, warning and alarm flag enums into a code
 * offset by 1000, 2000 or 3000. Each code is looked up in ConetManager's notification table by
 * product key; codes with no entry get generic labels and are also recorded on the device's
 * status. The collected items replace ErrorItems only when they differ from the current list.
 */
using Solriro.Models;
using Solriro.Models.Managers;
using Solriro.Types;
using BelriNor.Drivers.HLG.Command;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.ViewModel.Items;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BelriNor.ViewModel.Dialogs
{
    public class DiagnosticInfomationDialogVm : SolveRex.ViewModel.ViewModelBase, IDialogVm
    {
        #region Properties

        /// <summary>
        /// A List raises no change events, so the update swaps in a whole new list and raises
        /// PropertyChanged. It starts empty so that the SequenceEqual check at the end of a poll
        /// has a list to compare against.
        /// </summary>
        public List<DeviceIoTItem> ErrorItems { get; set; } = new List<DeviceIoTItem>();
        #endregion

        #region Commands
        public SolveRex.ViewModel.DelegateCommand CancelCommand { get; private set; }

        #endregion

        #region Constructors
        public DiagnosticInfomationDialogVm()
        {
            CancelCommand = new SolveRex.ViewModel.DelegateCommand(ExecuteCancelCommand);
        }
        #endregion

        #region Methods

        #region IDialogVm

        /// <summary>
        /// These delegates are assigned by the code that shows the dialog. This class itself only
        /// calls CloseDialogWindow, from the Cancel command, so that delegate must be set before
        /// the command runs.
        /// </summary>
        public Action CloseDialogWindow { get; set; }
        public Func<string, SolveRex.MessageDialog.MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }
        public Func<string, SolveRex.MessageDialog.MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }
        public Action<string, Action> ShowSplash { get; set; }
        public Action CloseSplash { get; set; }
        public Func<System.Threading.Tasks.Task> WaitSplash { get; set; }
        public Action<IDialogVm> ShowDialogWindow { get; set; }
        /// <summary>
        /// Each read builds a new list of the edited devices whose IsOnline is true, so a poll
        /// works on a snapshot taken when its foreach starts.
        /// </summary>
        public List<ConetDevice> ConetDevices { get => AppManager.Instance.EditDevices.Where(x => x.IsOnline).ToList(); }
        public void EnterDialog()
        {
            // Removing the handler before adding it keeps one subscription even if EnterDialog
            // runs twice; without the removal every tick would run the update twice.
            PollingManager.Instance.EventSlow -= UpdateDiagnosticInfomation;
            PollingManager.Instance.EventSlow += UpdateDiagnosticInfomation;
        }
        public void ExitDialog()
        {
            // The singleton PollingManager holds this handler until it is removed here, so
            // skipping ExitDialog keeps the polling going after the dialog closes.
            PollingManager.Instance.EventSlow -= UpdateDiagnosticInfomation;
        }

        public void SelectedDeviceChanged()
        {
            //何もしない。
        }
        #endregion

        #region Commands
        /// <summary>
        ///   キャンセルボタンを押下した際の処理。
        /// </summary>
        private void ExecuteCancelCommand()
        {
            this.CloseDialogWindow();
        }

        #endregion
        private void UpdateDiagnosticInfomation(object sender, PollingEventArgs arg)
        {
            // When polling is not running, the tick is ignored and ErrorItems keeps whatever it
            // last showed.
            if (!arg.Running)
            {
                return;
            }

            // Filled only inside the synchronous Dispatcher.Invoke calls below, so it is complete
            // before the final comparison reads it.
            List<DeviceIoTItem> iotItems = new List<DeviceIoTItem>();
            foreach (ConetDevice conetDevice in ConetDevices)
            {
                // Devices of any other type add no items, so they never appear in the list.
                if (conetDevice is HLGController hlgDevice)
                {
                    // The flags are read on the thread that raises EventSlow, before the switch to
                    // the UI thread. The ErrorStatus, WarnStatus and AlarmStatus checks below
                    // depend on this read.
                    hlgDevice.ReadIoTFlg();
                    // Invoke blocks until the lambda finishes, so the items for each device are
                    // added in device order before the next device's flags are read.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (hlgDevice.ErrorStatus != 0)
                        {
                            // note: 複数のErrorの可能性があるのでループ対象とする。
                            foreach (var value in Enum.GetValues(typeof(ErrorStatus)))
                            {
                                // The zero member is skipped because HasFlag of zero is always
                                // true. For example, if the members with values 2 and 8 are both
                                // set, codes 1002 and 1008 are produced in the enum's declared
                                // order.
                                if ((short)value != 0 && hlgDevice.ErrorStatus.HasFlag((ErrorStatus)value))
                                {
                                    // note: Errorの場合は1000で決め打ちされている。
                                    var code = (short)value + 1000;
                                    // The table is indexed first by product key and then by code.
                                    // A missing product key falls through to the same generic
                                    // handling as a missing code.
                                    if (ConetManager.Instance.NotificationInfo.ContainsKey(hlgDevice.ProductInfo.Key))
                                    {
                                        if (ConetManager.Instance.NotificationInfo[hlgDevice.ProductInfo.Key].ContainsKey(code))
                                        {
                                            var noti = ConetManager.Instance.NotificationInfo[hlgDevice.ProductInfo.Key][code];
                                            List<string> lines = null;
                                            // Content is split on '\n' into display lines. Null or
                                            // empty content leaves lines as null rather than an
                                            // empty list.
                                            if (!string.IsNullOrEmpty(noti.Content))
                                            {
                                                lines = new List<string>(noti.Content.Split('\n'));
                                            }
                                            // A defined code takes its notify type, display code
                                            // and title from the table entry and is not added to
                                            // the device's status.
                                            var error = new DeviceError(hlgDevice.ProductInfo.Key, code, int.MaxValue, null, noti.Type);
                                            iotItems.Add(new DeviceIoTItem(hlgDevice.SerialNo, hlgDevice.Label, error, noti.DisplayCode, noti.Title, lines));
                                        }
                                        else
                                        {
                                            // An undefined error code is shown as "Abnormal" with
                                            // the Error notify type.
                                            var error = new DeviceError(hlgDevice.ProductInfo.Key, code, int.MaxValue, null, Solriro.Types.ConetEnums.DeviceNotifyTypes.Error);
                                            // Only undefined codes are also added to the device's
                                            // own error list, once while the flag stays set.
                                            hlgDevice.DeviceInfo.Status.AddError(error);
                                            iotItems.Add(new DeviceIoTItem(hlgDevice.SerialNo, hlgDevice.Label, error, "Abnormal", "Undefined Abnormal", null));
                                        }
                                    }
                                    else
                                    {
                                        // The whole product key is absent, so the code is handled
                                        // exactly as an undefined error code.
                                        var error = new DeviceError(hlgDevice.ProductInfo.Key, code, int.MaxValue, null, Solriro.Types.ConetEnums.DeviceNotifyTypes.Error);
                                        hlgDevice.DeviceInfo.Status.AddError(error);
                                        iotItems.Add(new DeviceIoTItem(hlgDevice.SerialNo, hlgDevice.Label, error, "Abnormal", "Undefined Abnormal", null));
                                    }
                                }
                            }
                        }

                        if (hlgDevice.WarnStatus != 0)
                        {
                            foreach (var value in Enum.GetValues(typeof(WarnStatus)))
                            {
                                // Warning codes use a 2000 offset. For example, a set member with
                                // value 4 becomes code 2004.
                                if ((short)value != 0 && hlgDevice.WarnStatus.HasFlag((WarnStatus)value))
                                {
                                    // note: Warningの場合は2000で決め打ちされている。
                                    var code = (short)value + 2000;
                                    if (ConetManager.Instance.NotificationInfo.ContainsKey(hlgDevice.ProductInfo.Key))
                                    {
                                        if (ConetManager.Instance.NotificationInfo[hlgDevice.ProductInfo.Key].ContainsKey(code))
                                        {
                                            var noti = ConetManager.Instance.NotificationInfo[hlgDevice.ProductInfo.Key][code];
                                            List<string> lines = null;
                                            if (!string.IsNullOrEmpty(noti.Content))
                                            {
                                                lines = new List<string>(noti.Content.Split('\n'));
                                            }
                                            var error = new DeviceError(hlgDevice.ProductInfo.Key, code, int.MaxValue, null, noti.Type);
                                            iotItems.Add(new DeviceIoTItem(hlgDevice.SerialNo, hlgDevice.Label, error, noti.DisplayCode, noti.Title, lines));
                                        }
                                        else
                                        {
                                            // An undefined warning code is shown as "Caution" with
                                            // the Warning notify type and is recorded on the
                                            // device status.
                                            var warning = new DeviceError(hlgDevice.ProductInfo.Key, code, int.MaxValue, null, Solriro.Types.ConetEnums.DeviceNotifyTypes.Warning);
                                            hlgDevice.DeviceInfo.Status.AddError(warning);
                                            iotItems.Add(new DeviceIoTItem(hlgDevice.SerialNo, hlgDevice.Label, warning, "Caution", "Undefined Caution", null));
                                        }
                                    }
                                    else
                                    {
                                        // The product key is absent, so the code is handled
                                        // exactly as an undefined warning code.
                                        var warning = new DeviceError(hlgDevice.ProductInfo.Key, code, int.MaxValue, null, Solriro.Types.ConetEnums.DeviceNotifyTypes.Warning);
                                        hlgDevice.DeviceInfo.Status.AddError(warning);
                                        iotItems.Add(new DeviceIoTItem(hlgDevice.SerialNo, hlgDevice.Label, warning, "Caution", "Undefined Caution", null));
                                    }
                                }
                            }
                        }

                        if (hlgDevice.AlarmStatus != 0)
                        {
                            foreach (var value in Enum.GetValues(typeof(AlarmStatus)))
                            {
                                // Alarm codes use a 3000 offset. For example, a set member with
                                // value 1 becomes code 3001.
                                if ((short)value != 0 && hlgDevice.AlarmStatus.HasFlag((AlarmStatus)value))
                                {
                                    // note: Alermの場合は3000で決め打ちされている。
                                    var code = (short)value + 3000;
                                    if (ConetManager.Instance.NotificationInfo.ContainsKey(hlgDevice.ProductInfo.Key))
                                    {
                                        if (ConetManager.Instance.NotificationInfo[hlgDevice.ProductInfo.Key].ContainsKey(code))
                                        {
                                            var noti = ConetManager.Instance.NotificationInfo[hlgDevice.ProductInfo.Key][code];
                                            List<string> lines = null;
                                            if (!string.IsNullOrEmpty(noti.Content))
                                            {
                                                lines = new List<string>(noti.Content.Split('\n'));
                                            }
                                            var error = new DeviceError(hlgDevice.ProductInfo.Key, code, int.MaxValue, null, noti.Type);
                                            iotItems.Add(new DeviceIoTItem(hlgDevice.SerialNo, hlgDevice.Label, error, noti.DisplayCode, noti.Title, lines));
                                        }
                                        else
                                        {
                                            // An undefined alarm code is shown as "Notification"
                                            // with the Notification notify type and is recorded on
                                            // the device status.
                                            var alarm = new DeviceError(hlgDevice.ProductInfo.Key, code, int.MaxValue, null, Solriro.Types.ConetEnums.DeviceNotifyTypes.Notification);
                                            hlgDevice.DeviceInfo.Status.AddError(alarm);
                                            iotItems.Add(new DeviceIoTItem(hlgDevice.SerialNo, hlgDevice.Label, alarm, "Notification", "Undefined Notification", null));
                                        }
                                    }
                                    else
                                    {
                                        // The product key is absent, so the code is handled
                                        // exactly as an undefined alarm code.
                                        var alarm = new DeviceError(hlgDevice.ProductInfo.Key, code, int.MaxValue, null, Solriro.Types.ConetEnums.DeviceNotifyTypes.Notification);
                                        hlgDevice.DeviceInfo.Status.AddError(alarm);
                                        iotItems.Add(new DeviceIoTItem(hlgDevice.SerialNo, hlgDevice.Label, alarm, "Notification", "Undefined Notification", null));
                                    }
                                }
                            }
                        }
                    });
                }
            }
            // ErrorItems is compared and replaced on the UI thread, where the view reads it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // SequenceEqual compares item by item with DeviceIoTItem's equality. An unchanged
                // poll, including an empty result over an empty list, raises no notification.
                if (!ErrorItems.SequenceEqual(iotItems))
                {
                    this.ErrorItems = iotItems;
                    this.OnPropertyChanged(() => ErrorItems);
                }
            });
        }
        #endregion
    }
}
