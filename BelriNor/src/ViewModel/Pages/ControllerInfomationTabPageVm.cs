/*
 * Shows the product information and maintenance rows for the device selected in AppManager.
 * EnterPage takes that device, builds both lists once, and subscribes to the slow polling event.
 * On each slow tick, ReadInfoFunc reads fresh data from the device on the polling side and then
 * rebuilds the lists on the UI thread. ExitPage unsubscribes, so reads stop once the page is left.
 * The lists are replaced whole on every rebuild rather than edited in place.
 */
using System.Collections.Generic;
using System.Windows;
using AldaTia.Logs;
using AldaTia.Utilities.Attributes;
using CommonUI.UserControls.DeviceTree;
using Solriro.Models;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.ViewModel.Items;

namespace BelriNor.ViewModel.Pages
{
    /// <summary>
    /// 選択中のデバイスの情報タブのViewModel
    /// </summary>
    public class ControllerInfomationTabPageVm : ViewModelBase, IPageVm
    {
        #region プロパティ

        /// <summary>
        /// 選択中のデバイス
        /// </summary>
        public ConetDevice ConetDevice { get; private set; }

        /// <summary>
        /// 情報タブのタイトル
        /// </summary>
        public string Title
        {
            get
            {
                // Any device type not listed here gets an empty title.
                switch (this.ConetDevice)
                {
                    case HLGController _:
                        return Resources.HLG2ControllerInfomationTabPageTitle;
                    case HGController _:
                        return Resources.HgtControllerInfomationTabPageTitle;
                    case HGUnit _:
                        return Resources.HgtComUnitInfomationTabPageTitle;
                    case PXController _:
                        return Resources.PXControllerInfomationTabPageTitle;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// 製品情報の項目(モデル名、シリアル番号、バージョン、ラベル、インターフェース)
        /// </summary>
        public List<ConetDeviceMaintenanceInfomationItem> InfomationItems { get; private set; } = new List<ConetDeviceMaintenanceInfomationItem>();

        /// <summary>
        /// 保守情報の項目(累積稼働時間)
        /// </summary>
        public List<ConetDeviceMaintenanceInfomationItem> MaintenanceInfomationItems { get; private set; } = new List<ConetDeviceMaintenanceInfomationItem>();

        #endregion

        #region IPageVm実装

        /// <summary>
        /// ページに入場時に行う処理
        /// </summary>
        public void EnterPage()
        {
            // The assert only logs. Execution continues, so a null device would reach UpdateItems.
            ConetLog.Assert(AppManager.Instance.SelectedDevice != null, LogTypes.Application, "設計上ここには来ない。");

            // This must be set before UpdateItems, which dereferences ConetDevice.
            this.ConetDevice = AppManager.Instance.SelectedDevice;
            this.UpdateItems();

            // Removing before adding leaves exactly one subscription, even if EnterPage runs twice
            // without ExitPage in between.
            PollingManager.Instance.EventSlow -= this.ReadInfoFunc;
            PollingManager.Instance.EventSlow += this.ReadInfoFunc;
        }

        /// <summary>
        /// ページ退場時に行う処理
        /// </summary>
        /// <returns>常にtrue</returns>
        public bool ExitPage()
        {
            // Detaching stops further device reads after the page is left.
            PollingManager.Instance.EventSlow -= this.ReadInfoFunc;
            return true;
        }

        #endregion

        #region プライベートメソッド

        /// <summary>
        /// デバイスから情報・保守情報を読み込み、表示を更新する
        /// </summary>
        private void ReadInfoFunc(object sender, PollingEventArgs arg)
        {
            // A local copy keeps the whole tick working on one device, even if ConetDevice is
            // replaced during the call.
            var device = this.ConetDevice;
            if (!arg.Running || device == null || !device.IsOnline)
            {
                return;
            }

            switch (device)
            {
                // PXController is matched before IMaintenance, so a PX device gets only ReadInfo
                // even if it also implemented IMaintenance.
                case PXController pxController:
                    pxController.ReadInfo();
                    break;
                // A device that matches neither case skips the reads, but its rows are still
                // rebuilt from the values it already holds.
                case IMaintenance maintenance:
                    maintenance.ReadInfo();
                    maintenance.ReadMaintenanceInfo();
                    break;
            }

            // The handler runs from the polling event, so the rebuild and its property
            // notifications are sent to the UI dispatcher and waited on.
            Application.Current.Dispatcher.Invoke(this.UpdateItems);
        }

        /// <summary>
        /// 表示項目を作り直す
        /// </summary>
        private void UpdateItems()
        {
            var infomationItems = new List<ConetDeviceMaintenanceInfomationItem>();
            var maintenanceItems = new List<ConetDeviceMaintenanceInfomationItem>();

            // Model name and interface come only from IDeviceTreeItem. A device that is not one
            // gets three rows (serial, version, label); a tree item gets five rows in the order
            // model, serial, version, label, interface.
            var treeItem = this.ConetDevice as IDeviceTreeItem;
            if (treeItem != null)
            {
                infomationItems.Add(new ConetDeviceMaintenanceInfomationItem(Resources.OutputDataModelName, treeItem.ModelName));
            }

            infomationItems.Add(new ConetDeviceMaintenanceInfomationItem(Resources.OutputDataSerial, this.ConetDevice.SerialNo));
            infomationItems.Add(new ConetDeviceMaintenanceInfomationItem(Resources.OutputDataVersion, this.ConetDevice.Version));
            infomationItems.Add(new ConetDeviceMaintenanceInfomationItem(Resources.OutputDataReceivedWaveLabel, this.ConetDevice.Label));

            if (treeItem != null)
            {
                infomationItems.Add(new ConetDeviceMaintenanceInfomationItem(Resources.OutputDataInterface, EnumDisplayNameBaseAttribute.GetLabel(treeItem.ConnectionType)));
            }

            // Only HL-G2 and HG controllers, and IO-Link devices flagged as Lorvolin maintenance
            // devices, get an operating-time row. Every other device leaves the maintenance list
            // empty.
            switch (this.ConetDevice)
            {
                case HLGController hlgController:
                    maintenanceItems.Add(new ConetDeviceMaintenanceInfomationItem(Resources.OtherMainteCumulativeOperatingTimeController, hlgController.OperatingTime.ToString()));
                    break;
                case HGController hgController:
                    maintenanceItems.Add(new ConetDeviceMaintenanceInfomationItem(Resources.OtherMainteCumulativeOperatingTimeController, hgController.OperatingTime.ToString()));
                    break;
                case IOLinkDevice ioLinkDevice when ioLinkDevice.IsLorvolinMaintenanceDevice:
                    maintenanceItems.Add(new ConetDeviceMaintenanceInfomationItem(Resources.ControllerOperatingTimeTitle, ioLinkDevice.OperatingTime.ToString()));
                    break;
            }

            // Plain List instances raise no change events, so new lists are assigned and then
            // announced through the notification below.
            this.InfomationItems = infomationItems;
            this.MaintenanceInfomationItems = maintenanceItems;
            this.RaiseAllPropertyChanged();
        }

        #endregion
    }
}
