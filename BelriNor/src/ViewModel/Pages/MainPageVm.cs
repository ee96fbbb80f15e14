/*
 * Decides which tab page of the main screen to show for the device selected in AppManager, and
 * passes enter and exit calls on to that page. It creates one view model per tab page up front and
 * keeps them all for its lifetime, so switching tabs only swaps which instance CurrentTabPageVm
 * points to. EnterPage reads the device, sets the tab visibility flags and may redirect
 * CurrentTabType. SetCurrentTabPageVm then maps the tab type and device type to a page, whose
 * EnterPage is called. Tab clicks arrive through TabClickCommand, and the current page's ExitPage
 * must agree before the tab changes. CurrentTabType has to be final before the mapping runs,
 * because the mapping reads it.
 */
using AldaTia.Logs;
using SolveRex;
using SolveRex.ViewModel;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;

namespace BelriNor.ViewModel.Pages
{
    /// <summary>
    /// Each tab page instance below lives as long as this object, so a page keeps its own state
    /// between visits to its tab.
    /// </summary>
    public class MainPageVm : ViewModelBase, IPageVm
    {
        /// <summary>
        /// コントローラーの監視タブ画面用のViewModel
        /// </summary>
        private readonly ControllerMonitorTabPageVm controllerMonitorTabVm = new ControllerMonitorTabPageVm();

        /// <summary>
        /// コントローラーの設定値画面用のViewModel
        /// </summary>
        private readonly ControllerSettingTabPageVm controllerSettingTabVm = new ControllerSettingTabPageVm();

        /// <summary>
        /// PXコントローラーの設定値画面用のViewModel
        /// </summary>
        private readonly PXControllerSettingTabPageVm pxControllerSettingTabVm = new PXControllerSettingTabPageVm();

        /// <summary>
        /// PXコントローラーの監視画面用のViewModel
        /// </summary>
        private readonly PXControllerMonitorTabPageVm pxControllerMonitorTabVm = new PXControllerMonitorTabPageVm();

        /// <summary>
        /// HLGコントローラーの設定値画面用のViewModel
        /// </summary>
        private readonly HLGControllerSettingTabPageVm hlgControllerSettingTabVm = new HLGControllerSettingTabPageVm();

        /// <summary>
        /// コントローラーの情報タブ画面用のViewModel
        /// </summary>
        private readonly ControllerInfomationTabPageVm controllerInfomationTabVm = new ControllerInfomationTabPageVm();

        /// <summary>
        /// ユニットの監視タブ画面用のViewModel
        /// </summary>
        private readonly UnitMonitorTabPageVm unitMonitorTabVm = new UnitMonitorTabPageVm();

        /// <summary>
        /// コントローラーの一括監視タブ画面用のViewModel
        /// </summary>
        private readonly MultiMonitorTabPageVm multiMonitorTabVm = new MultiMonitorTabPageVm();

        /// <summary>
        /// HLGコントローラーの一括監視タブ画面用のViewModel
        /// </summary>
        private readonly HLGMultiMonitorTabPageVm hlgMultiMonitorTabVm = new HLGMultiMonitorTabPageVm();

        /// <summary>
        /// IOLink Masterの設定値画面用のViewModel
        /// </summary>
        private readonly IOLinkMasterPortSettingTabPageVm ioLinkMasterSettingTabVm = new IOLinkMasterPortSettingTabPageVm();

        /// <summary>
        /// IOLink Deviceの設定値画面用のViewModel
        /// </summary>
        private readonly IOLinkDeviceSettingTabPageVm ioLinkDeviceSettingTabVm = new IOLinkDeviceSettingTabPageVm();

        /// <summary>
        /// HLGコントローラーのバルブ計算タブ画面用のViewModel
        /// </summary>
        private readonly HLGValuationTabPageVm hlgValuationTabPageVm = new HLGValuationTabPageVm();

        /// <summary>
        /// 表示しているタブのViewModel
        /// </summary>
        private IPageVm currentTabPageVm;

        /// <summary>
        /// 現在表示しているタブ画面
        /// </summary>
        private PageTypes currentTabType;

        /// <summary>
        /// 直前に表示していたタブ画面
        /// </summary>
        private PageTypes preTabType;

        /// <summary>
        /// コントローラーの監視タブのタブ名表示
        /// </summary>
        private bool isControllerMonitorVisible = true;

        /// <summary>
        /// コントローラーの設定値タブのタブ名表示
        /// </summary>
        private bool isControllerSettingVisible = true;
        
        /// <summary>
        /// コントローラーの情報タブのタブ名表示
        /// </summary>
        private bool isControllerInfomationVisible = true;

        /// <summary>
        /// コントローラーの設定値タブのタブ名
        /// </summary>
        private string settingTabName;

        /// <summary>
        /// HLGコントローラーのバルブ計算タブのタブ名表示
        /// </summary>
        private bool isHLGValuationVisible;

        /// <summary>
        /// コントローラーの各タブを操作可能か
        /// </summary>
        private bool isControllerMainTabsEnable = true;

        /// <summary>
        /// Becomes false only when EnterPage finds no selected device, and EnterPage sets it back
        /// to true on the next entry that has one.
        /// </summary>
        private bool isPageVisible = true;

        public MainPageVm()
        {
            // The command parameter must be the clicked tab's PageTypes value, because the handler
            // unboxes it to PageTypes.
            this.TabClickCommand = new DelegateCommand(this.ExecuteTabClickCommand);
            // Only the tab type is set here; no page is chosen, so CurrentTabPageVm stays null
            // until EnterPage runs.
            this.CurrentTabType = PageTypes.Monitor;
        }

        /// <summary>
        /// 画面タブのクリック用コマンド
        /// </summary>
        public DelegateCommand TabClickCommand { get; private set; }

        /// <summary>
        /// 現在表示しているタブ
        /// </summary>
        public PageTypes CurrentTabType
        {
            get
            {
                return this.currentTabType;
            }

            // This setter raises no change notification; the view learns of a new tab through the
            // CurrentTabPageVm setter or the explicit notifications in ExecuteTabClickCommand.
            private set
            {
                // Every assignment, even of the same value, shifts the old value into preTabType.
                this.preTabType = this.currentTabType;
                this.currentTabType = value;
            }
        }

        /// <summary>
        /// PageVmを設定
        /// </summary>
        public IPageVm CurrentTabPageVm
        {
            get
            {
                return this.currentTabPageVm;
            }

            private set
            {
                // Even an unchanged page raises both notifications, so the view rereads the tab
                // type each time a page is assigned.
                this.currentTabPageVm = value;
                this.OnPropertyChanged(() => this.CurrentTabPageVm);
                // If SetCurrentTabPageVm finds no matching page, this setter is never called, and
                // a changed CurrentTabType is not announced.
                this.OnPropertyChanged(() => this.CurrentTabType);
            }
        }

        /// <summary>
        /// Lets the view hide the whole page while no device is selected.
        /// </summary>
        public bool IsPageVisible
        {
            get { return this.isPageVisible; }
            private set
            {
                this.isPageVisible = value;
                this.OnPropertyChanged(() => this.IsPageVisible);
            }
        } 

        /// <summary>
        /// 監視タブをタブに表示するか
        /// </summary>
        public bool IsControllerMonitorVisible
        {
            get
            {
                return this.isControllerMonitorVisible;
            }

            private set
            {
                // Like the other visibility setters, it notifies on every assignment, even of an
                // unchanged value, since EnterPage sets these flags on each entry.
                this.isControllerMonitorVisible = value;
                this.OnPropertyChanged(() => this.IsControllerMonitorVisible);
            }
        }

        /// <summary>
        /// 設定値タブをタブに表示するか
        /// </summary>
        public bool IsControllerSettingVisible
        {
            get
            {
                return this.isControllerSettingVisible;
            }

            private set
            {
                this.isControllerSettingVisible = value;
                this.OnPropertyChanged(() => this.IsControllerSettingVisible);
            }
        }

        /// <summary>
        /// 情報タブをタブに表示するか
        /// </summary>
        public bool IsControllerInfomationVisible
        {
            get
            {
                return this.isControllerInfomationVisible;
            }

            private set
            {
                this.isControllerInfomationVisible = value;
                this.OnPropertyChanged(() => this.IsControllerInfomationVisible);
            }
        }

        /// <summary>
        /// コントローラーの主タブを操作できるか
        /// </summary>
        public bool IsControllerMainTabsEnable
        {
            get
            {
                return this.isControllerMainTabsEnable;
            }
            // Unlike the visibility flags, this has a public setter, and that setter is the only
            // way the value changes after initialization.
            set
            {
                this.isControllerMainTabsEnable = value;
                this.OnPropertyChanged(() => this.IsControllerMainTabsEnable);
            }
        }

        /// <summary>
        /// 設定値タブのタブ名
        /// </summary>
        public string SettingTabName
        {
            get
            {
                return this.settingTabName;
            }
            // EnterPage overwrites this on every entry, so a value set from elsewhere lasts only
            // until the next entry.
            set
            {
                this.settingTabName = value;
                this.OnPropertyChanged(() => this.SettingTabName);
            }
        }

        /// <summary>
        /// HLGコントローラーのバルブ計算タブをタブに表示するか
        /// </summary>
        public bool IsHLGValuationVisible
        {
            // EnterPage sets this to true only for an online HLGController.
            get
            {
                return this.isHLGValuationVisible;
            }

            private set
            {
                this.isHLGValuationVisible = value;
                this.OnPropertyChanged(() => this.IsHLGValuationVisible);
            }
        }

        #region IPageVm実装

        public void EnterPage()
        {
            // The device is read once here; a null device is handled by its own branch further
            // down.
            var device = AppManager.Instance.SelectedDevice;

            // The name is reset before the device checks, so the IOLink master name does not stay
            // after a switch to another device.
            this.SettingTabName = Resources.SettingTabName;

            // Reset on each entry because the MonitoringObject branch turns the information tab
            // off.
            this.IsControllerInfomationVisible = true;

            // Only the HL-G2 branch shows Valuation, so it is hidden for every other device, and a
            // device without it leaves that tab for Settings.
            this.IsHLGValuationVisible = false;
            if (!(device is HLGController) && this.CurrentTabType == PageTypes.Valuation)
            {
                this.CurrentTabType = PageTypes.Setting;
            }

            // Reset on each entry because the null-device branch hides the page.
            this.IsPageVisible = true;

            // HLGコントローラーかどうかで表示するタブを変更
            if (device is PXController)
            {
                // For a PX controller the Setting and Information selections are kept as they are.
                // Only an offline Monitor selection is redirected, for example Monitor to Setting.
                this.IsControllerSettingVisible = true;

                //オンライン時
                if (device.IsOnline)
                {
                    this.IsControllerMonitorVisible = true;
                }
                //オフライン時
                else
                {
                    this.IsControllerMonitorVisible = false;
                    //Monitorタブが表示されている状態だと何も表示されていない状態で画面に入るため、Settingを強制的に表示し直す。
                    if (this.CurrentTabType == PageTypes.Monitor)
                    {
                        this.CurrentTabType = PageTypes.Setting;
                    }
                }
            }
            else if (device is HLGController)
            {
                this.IsControllerSettingVisible = true;
                //オンライン時
                if (device.IsOnline)
                {
                    // Online, Monitor and Valuation are both shown, but the tab the user last
                    // chose stays selected.
                    this.IsControllerMonitorVisible = true;
                    this.IsHLGValuationVisible = true;
                }
                //オフライン時
                else
                {
                    this.IsControllerMonitorVisible = false;
                    this.IsHLGValuationVisible = false;
                    // Monitorタブ、バルブ計算タブが表示されている状態だと何も表示されていない状態で画面に入るため、Settingを強制的に表示し直す。
                    if (this.CurrentTabType == PageTypes.Monitor || this.currentTabType == PageTypes.Valuation)
                    {
                        // Example: an HLG controller that was on Valuation and is now offline
                        // enters on Setting, because both of the tabs it could have shown are
                        // hidden.
                        this.CurrentTabType = PageTypes.Setting;
                    }
                }
            }
            else if (device is HGController)
            {
                this.IsControllerSettingVisible = true;
                //オンライン時
                if (device.IsOnline)
                {
                    this.IsControllerMonitorVisible = true;
                    // Unlike the PX and HLG branches, an HG controller always gets a fixed tab:
                    // Monitor when online, Setting when offline, whatever was selected before.
                    this.CurrentTabType = PageTypes.Monitor;
                }
                //オフライン時
                else
                {
                    this.IsControllerMonitorVisible = false;
                    this.CurrentTabType = PageTypes.Setting;
                }
            }
            else if (device is HGUnit)
            {
                // An HG unit has no Setting tab at all, so offline it falls back to Information,
                // the only tab it still shows.
                this.IsControllerSettingVisible = false;
                //オンライン時
                if (device.IsOnline)
                {
                    this.IsControllerMonitorVisible = true;
                    this.CurrentTabType = PageTypes.Monitor;
                }
                //オフライン時
                else
                {
                    this.IsControllerMonitorVisible = false;
                    this.CurrentTabType = PageTypes.Infomation;
                }
            }
            else if (device is IOLinkMasterLG2)
            {
                // This device type gets its own Setting tab name. That is why the name was reset
                // to the default at the start of EnterPage.
                this.SettingTabName = Resources.SettingTabNameForIOLink;

                this.IsControllerMonitorVisible = false;
                this.IsControllerSettingVisible = true;

                // Settingタブ以外を表示してた場合はSettingタブにする。
                if (this.CurrentTabType == PageTypes.Monitor)
                {
                    // Only Monitor is redirected; Information stays.
                    this.CurrentTabType = PageTypes.Setting;
                }
            }
            else if (device is IOLinkDevice)
            {
                this.IsControllerMonitorVisible = false;
                // A Valuation selection was already turned into Setting above, so here only
                // Monitor needs redirecting.
                this.IsControllerSettingVisible = true;

                // Settingタブ以外を表示してた場合はSettingタブにする。
                if (this.CurrentTabType == PageTypes.Monitor)
                {
                    this.CurrentTabType = PageTypes.Setting;
                }
            }
            //モニター用デバイスだった場合、設定値と情報タブを非表示にする。
            else if (device is MonitoringObject)
            {
                // A monitoring object shows only the Monitor tab, and EnterPage always lands on
                // it.
                this.IsControllerMonitorVisible = true;
                this.IsControllerSettingVisible = false;
                this.IsControllerInfomationVisible = false;
                this.IsHLGValuationVisible = false;

                this.CurrentTabType = PageTypes.Monitor;
            }
            //それ以外のデバイスの場合何も表示されないように
            else if (device == null)
            {
                // The page is cleared without calling ExitPage on the page that was shown before.
                CurrentTabPageVm = null;

                IsPageVisible = false;

                // Returning here skips SetCurrentTabPageVm and the EnterPage call, so no page is
                // entered while no device is selected.
                return;
            }
            //ここまで来たらおかしい
            else
            {
                // After logging, control still goes on to SetCurrentTabPageVm, which logs again
                // and keeps the previous page.
                ConetLog.Print(LogLevels.Error, LogTypes.View, "設計上ここには来ない。");
            }

            // All redirects of CurrentTabType are done by now, so the mapping sees the final tab.
            this.SetCurrentTabPageVm(device);

            // The field is used directly, so whichever page SetCurrentTabPageVm left in place is
            // entered.
            this.currentTabPageVm.EnterPage();
        }

        public bool ExitPage()
        {
            // Returns whatever the current page decides; false means leaving is refused. With no
            // page set, for example after EnterPage ran with no selected device, leaving is allowed.
            return this.CurrentTabPageVm?.ExitPage() ?? true;
        }

        #endregion

        /// <summary>
        /// 現在表示しているタブのPageVmをセット
        /// </summary>
        /// <param name="device">現在選択されているデバイス</param>
        private void SetCurrentTabPageVm(ConetDevice device)
        {
            // The page is chosen by tab type first and device type second. Example: an
            // HLGController on Monitor shares the generic monitor page with HGController, but on
            // Setting it gets its own page.
            switch (this.CurrentTabType)
            {
                case PageTypes.Monitor:
                    //PXコントローラーの場合は専用の監視画面を表示する。
                    if (device is PXController)
                    {
                        this.CurrentTabPageVm = this.pxControllerMonitorTabVm;
                    }
                    //HGコントローラーの場合
                    else if (device is HGController || device is HLGController)
                    {
                        this.CurrentTabPageVm = this.controllerMonitorTabVm;
                    }
                    //HGユニットの場合
                    else if (device is HGUnit)
                    {
                        this.CurrentTabPageVm = this.unitMonitorTabVm;
                    }

                    //デバイスばらばら監視用の場合
                    else if (device is MonitoringObject)
                    {
                        // Devices monitored together use the HLG multi-monitor page.
                        this.CurrentTabPageVm = this.hlgMultiMonitorTabVm;
                    }
                    //ここまで来たらおかしい
                    else
                    {
                        // Nothing is assigned in this branch, so the previously shown page stays
                        // current.
                        ConetLog.Print(LogLevels.Error, LogTypes.View, "設計上ここには来ない。");
                    }
                    break;
                case PageTypes.Setting:
                    //PXコントローラーの場合は専用の設定値画面を表示する。
                    if (device is PXController)
                    {
                        this.CurrentTabPageVm = this.pxControllerSettingTabVm;
                    }
                    //HLGコントローラーの場合は専用の設定値画面を表示する。
                    else if (device is HLGController)
                    {
                        // HLGController is tested before HGController so that it gets its own
                        // settings page.
                        this.CurrentTabPageVm = this.hlgControllerSettingTabVm;
                    }
                    //HGコントローラーの場合
                    else if (device is HGController)
                    {
                        this.CurrentTabPageVm = this.controllerSettingTabVm;
                    }
                    //IOLink Masterの場合専用の物を表示
                    else if (device is IOLinkMasterLG2)
                    {
                        this.CurrentTabPageVm = this.ioLinkMasterSettingTabVm;
                    }
                    //IOLink Deviceの場合専用の物を表示
                    else if (device is IOLinkDevice)
                    {
                        this.CurrentTabPageVm = this.ioLinkDeviceSettingTabVm;
                    }
                    //ここまで来たらおかしい
                    else
                    {
                        ConetLog.Print(LogLevels.Error, LogTypes.View, "設計上ここには来ない。");
                    }
                    break;
                case PageTypes.Valuation:
                    //HLGコントローラーの場合
                    if (device is HLGController)
                    {
                        // Valuation maps only to the HLG page; EnterPage moves any other device
                        // off this tab before the mapping runs.
                        this.CurrentTabPageVm = this.hlgValuationTabPageVm;
                    }
                    //ここまで来たらおかしい
                    else
                    {
                        ConetLog.Print(LogLevels.Error, LogTypes.View, "設計上ここには来ない。");
                    }
                    break;
                case PageTypes.Infomation:
                    if (device is PXController || device is HLGController || device is HGController ||
                        device is HGUnit || device is IOLinkMasterLG2 || device is IOLinkDevice)
                    {
                        // All six device types share the single information page instance.
                        this.CurrentTabPageVm = this.controllerInfomationTabVm;
                    }
                    else if (device is MonitoringObject)
                    {
                        // Null means no page for a monitoring object; EnterPage also hides the
                        // Information tab for such a device.
                        this.CurrentTabPageVm = null;
                    }
                    //ここまで来たらおかしい
                    else
                    {
                        ConetLog.Print(LogLevels.Error, LogTypes.View, "設計上ここには来ない。");
                    }
                    break;
                default:
                    // An unknown tab type only logs, and the current page is left as it is.
                    ConetLog.Print(LogLevels.Error, LogTypes.View, "設計上ここには来ない。");
                    break;
            }
        }

        /// <summary>
        /// 各タブをクリックしたときの処理
        /// </summary>
        /// <param name="sender"></param>
        private void ExecuteTabClickCommand(object sender)
        {
            //今立っているタブを選択した場合使うことはない
            if (this.CurrentTabType == (PageTypes)sender)
            {
                // The notification lets the view reselect the tab it already shows.
                this.OnPropertyChanged(() => this.CurrentTabType);

                // Clicking the tab already shown neither exits nor re-enters its page.
                return;
            }

            //タブの移動確認(画面によって何かあればfalseが帰ってくる)
            if (this.currentTabPageVm != null && !this.currentTabPageVm.ExitPage())
            {
                // The tab shown stays; the notification puts the view's check back on it.
                this.OnPropertyChanged(() => this.CurrentTabType);

                //確認取らない場合ずっと入ってしまうのでpreTabTypeは今のタブを入れとく
                this.preTabType = this.CurrentTabType;
                // The refused tab change leaves both CurrentTabType and the current page
                // untouched.
                return;
            }

            // ExitPage has already agreed to leave.
            this.CurrentTabType = (PageTypes)sender;

            // The device is read again at click time rather than reusing the one seen in
            // EnterPage.
            var device = AppManager.Instance.SelectedDevice;
            // CurrentTabType was updated just above, so the mapping picks the page for the clicked
            // tab.
            this.SetCurrentTabPageVm(device);

            // The new page is entered only after the old page's ExitPage has returned true, or
            // when no page was set, in which case ExitPage was skipped.
            this.currentTabPageVm.EnterPage();
        }
    }
}
