/*
 * View model for a dialog that chooses a serial unit type, line settings and a set of bus
 * addresses on one COM port, then probes each chosen address and registers every unit that
 * answers. The address list is rebuilt when the unit type changes and resized when the protocol
 * changes. Addresses that AppManager already reports as scanned on this port are added as disabled
 * items. The address check commands keep the select-all checkbox, the address button caption,
 * SelectedAddressCount and OkCommand's enabled state in step. The OK command asks for
 * confirmation, pauses PollingManager, shows a cancellable splash, runs the probe loop on a worker
 * task, restores polling, reports how many units were found and closes the dialog.
 */
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;
using BelriNor.Drivers.HGT;
using BelriNor.Drivers.HLG;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.Properties;
using BelriNor.ViewModel.Items;
using Solriro.Models;
using static Solriro.Types.ConetEnums;
using AldaTia.Logs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Enums = Solriro.Types.ConetEnums;

namespace BelriNor.ViewModel.Dialogs
{
    /// <summary>
    /// RS-485機器検索ダイアログのViewModel
    /// </summary>
    public class UnitSearchDialogVm : ViewModelBase, IDialogVm
    {
        #region [private Member]
        #region [表示目的メンバ]
        /// <summary>
        /// Tri-state backing for the select-all checkbox. The single-address check and uncheck
        /// commands set it to true when every enabled item is selected, to false when none is, and
        /// to null for a mix.
        /// </summary>
        private bool? isAddressAllCheck;
        private StopBits selectedStopbitType;
        private bool isDropDownOpenBaudrate;
        private bool isDropDownOpenParityBit = false;
        private bool isDropDownOpenDataBit = false;
        private bool isDropDownOpenStopBit = false;
        /// <summary>
        /// Starts at the enum's default value. Both the constructor and the SelectedTargetUnit
        /// setter compare it with MODBUS to size the HGT address range.
        /// </summary>
        private SerialProtocolTypes serialProtocolType = new SerialProtocolTypes();
        private SerialTransferTypes serialTransferType = new SerialTransferTypes();
        private bool isDropDownOpenProtocol;
        private bool isDropDownOpenTransfer;
        #endregion
        /// <summary>
        /// The same instance is cleared and refilled, never replaced, so bindings stay attached.
        /// Items are added in address order from 1 with no gaps, so Count equals the highest
        /// address held, which the SerialProtocolType setter relies on.
        /// </summary>
        private readonly ObservableCollection<UnitAddressItem> addressCollection = new ObservableCollection<UnitAddressItem>();
        private string addressButtonContent = string.Empty;
        /// <summary>
        /// The initial unit type. The constructor uses it to size the first address list, so the
        /// dialog opens with the HLG2 range.
        /// </summary>
        private SerialUnitTypes selectedTargetUnit = SerialUnitTypes.HLG2;
        private Baudrates selectedBaudrate = Enums.Baudrates.Br38400bps;
        private ParityBits selectedParityBit = Enums.ParityBits.Even;
        private DataBits selectedDataBit = Enums.DataBits.Bit8;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UnitSearchDialogVm(string comPort)
        {
            ComPort = comPort;

            // HGTの対象アドレス範囲は(1..99)または(1..64)
            // HLG2の対象アドレス範囲は(1..247)
            int targetAddress = 248;
            switch (selectedTargetUnit)
            {
                case SerialUnitTypes.HGT:
                    // For example, MODBUS gives 100 and addresses 1 to 99; any other protocol
                    // gives 65 and addresses 1 to 64.
                    targetAddress = serialProtocolType == SerialProtocolTypes.MODBUS ? 100 : 65;
                    break;
                case SerialUnitTypes.HLG2:
                    targetAddress = 248;
                    break;
                default:
                    ConetLog.Print(LogLevels.DEBUG, LogTypes.CONFIG, "設計上ここへは来ない。");
                    break;
            }
            // Unlike the SelectedTargetUnit setter, the constructor does not query scanned
            // addresses, so every initial item is created enabled.
            for (int i = 1; i < targetAddress; i++)
            {
                AddressCollection.Add(new UnitAddressItem(i, true));
            }

            // Selects only the first enabled item, which here is address 1, so OK can be pressed
            // as soon as the dialog opens.
            foreach (var item in AddressCollection)
            {
                if (item.IsEnabled)
                {
                    item.IsSelected = true;
                    break;
                }
            }

            // Built after the selection above so that the caption starts as "1" rather than empty.
            UpdateAddressButtonContent();

            // CanExecuteOkCommand is re-read when the address commands call
            // OkCommand.RaiseCanExecuteChanged after changing selections.
            OkCommand = new DelegateCommand(ExecuteOkCommandAsync, CanExecuteOkCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);

            // チェックボックスアイテムコマンド
            DeviceAddressAllCheckCommand = new DelegateCommand(ExecuteDeviceAddressAllCheckCommand);
            DeviceAddressAllUnCheckCommand = new DelegateCommand(ExecuteDeviceAddressAllUnCheckCommand);
            DeviceAddressCheckCommand = new DelegateCommand(ExecuteDeviceAddressCheckCommand, false);
            DeviceAddressUnCheckCommand = new DelegateCommand(ExecuteDeviceAddressUnCheckCommand, false);

        }

        #region [Command Property]
        /// <summary>
        /// OKボタンに対応するコマンド
        /// </summary>
        public DelegateCommand OkCommand { get; private set; }

        /// <summary>
        /// Cancelボタンに対応するコマンド
        /// </summary>
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// アドレス一覧表示のドロップダウンボタンをEnterキー押下でドロップ・ダウン内のフォーカスを合わせるコマンド。
        /// </summary>
        public DelegateCommand DeviceAddressButtonFocusCommand { get; private set; }

        /// <summary>
        /// アドレス一覧表示のドロップダウンボタンで「全てチェックオン」種別のを押下した際のコマンド
        /// </summary>
        public DelegateCommand DeviceAddressAllCheckCommand { get; private set; }

        /// <summary>
        /// アドレス一覧表示のドロップダウンボタンで「全てチェックオフ」種別のを押下した際のコマンド
        /// </summary>
        public DelegateCommand DeviceAddressAllUnCheckCommand { get; private set; }

        /// <summary>
        /// アドレス一覧表示のドロップダウンボタンで「デバイスID」種別のチェックオンを押下した際のコマンド
        /// </summary>
        public DelegateCommand DeviceAddressCheckCommand { get; private set; }

        /// <summary>
        /// アドレス一覧表示のドロップダウンボタンで「デバイスID」種別のチェックオフを押下した際のコマンド
        /// </summary>
        public DelegateCommand DeviceAddressUnCheckCommand { get; private set; }

        /// <summary>
        /// 通信設定 通信速度をコンボボックスでEnterキー押下もしくは、ドロップダウンでEnterキー押下した際のコマンド。
        /// キーボードのみで操作した際、Enterキー押下でドロップダウンリストを表示し、ドロップダウンリスト内の
        /// アイテムがフォーカスしたうえでドロップダウンリストを閉じる。
        /// </summary>
        public DelegateCommand BaudrateComboBoxFocusCommand { get; private set; }

        /// <summary>
        /// 通信設定 パリティビットをコンボボックスでEnterキー押下もしくは、ドロップダウンでEnterキー押下した際のコマンド。
        /// キーボードのみで操作した際、Enterキー押下でドロップダウンリストを表示し、ドロップダウンリスト内の
        /// アイテムがフォーカスしたうえでドロップダウンリストを閉じる。
        /// </summary>
        public DelegateCommand ParityBitComboBoxFocusCommand { get; private set; }

        /// <summary>
        /// 通信設定 ストップビットをコンボボックスでEnterキー押下もしくは、ドロップダウンでEnterキー押下した際のコマンド。
        /// キーボードのみで操作した際、Enterキー押下でドロップダウンリストを表示し、ドロップダウンリスト内の
        /// アイテムがフォーカスしたうえでドロップダウンリストを閉じる。
        /// </summary>
        public DelegateCommand StopBitComboBoxFocusCommand { get; private set; }

        /// <summary>
        /// ボーレートコンボボックスの選択変更時のコマンド（主にキーボード入力で選択変更時に使用する。）
        /// </summary>
        public DelegateCommand BaudrateSelectionChangedCommand { get; private set; }

        /// <summary>
        /// パリティコンボボックスの選択変更時のコマンド（主にキーボード入力で選択変更時に使用する。）
        /// </summary>
        public DelegateCommand ParityBitSelectionChangedCommand { get; private set; }

        /// <summary>
        /// ストップビットコンボボックスの選択変更時のコマンド（主にキーボード入力で選択変更時に使用する。）
        /// </summary>
        public DelegateCommand StopBitSelectionChangedCommand { get; private set; }

        #endregion

        #region [Property]
        /// <summary>
        /// ダイアログタイトル
        /// </summary>
        public string Title
        {
            // For example, port "COM3" gives the resource title followed by " (COM3)".
            get { return Resources.UnitSearchDialogTitleForHLG2 + " (" + ComPort + ")"; }
        }

        /// <summary>
        /// 検索対象COMポート
        /// </summary>
        public string ComPort { get; }

        /// <summary>
        /// 選択機器ドロップダウンボタンのコンテンツ
        /// </summary>
        public string AddressButtonContent
        {
            get { return addressButtonContent; }
            set
            {
                addressButtonContent = value;
                OnPropertyChanged(() => AddressButtonContent);
            }
        }

        /// <summary>
        /// Bound to the select-all checkbox. A null value shows the indeterminate state.
        /// </summary>
        public bool? IsAddressAllChecked
        {
            get { return isAddressAllCheck; }
            set
            {
                isAddressAllCheck = value;
                OnPropertyChanged(() => IsAddressAllChecked);
            }
        }

        /// <summary>
        /// 機器アドレスリスト
        /// </summary>
        public ObservableCollection<UnitAddressItem> AddressCollection
        {
            get { return addressCollection; }
        }

        /// <summary>
        /// 機器アドレス一覧で選択したアドレス数
        /// </summary>
        public int SelectedAddressCount
        {
            // Recomputed on every read, so callers must raise its change notification after
            // changing selections, as the check commands do.
            get { return AddressCollection.Count(address => address.IsEnabled && address.IsSelected); }
        }

        /// <summary>
        /// 対象ユニット表示の定義
        /// </summary>
        public Visibility TargetUnitVisibility
        {
            // Always Collapsed, so the unit type selector stays hidden and the unit type stays at
            // its initial value unless it is set in code.
            get { return Visibility.Collapsed; }
        }

        /// <summary>
        /// 対象機器一覧
        /// </summary>
        public List<SerialUnitTypes> TargetUnits
        {
            // Returns a new list of every SerialUnitTypes member on each read.
            get { return ((IEnumerable<SerialUnitTypes>)Enum.GetValues(typeof(SerialUnitTypes))).ToList(); }
        }

        /// <summary>
        /// 選択された対象機器
        /// </summary>
        public SerialUnitTypes SelectedTargetUnit
        {
            get { return this.selectedTargetUnit; }
            set
            {
                selectedTargetUnit = value;
                OnPropertyChanged(() => SelectedTargetUnit);

                // Addresses already found on this port. They become disabled items below, so they
                // cannot be selected or probed again.
                var scannedAddresses = AppManager.Instance.GetScannedRs485DeviceAddresses(ComPort);

                // HGTの対象アドレス範囲は(1..99)または(1..64)
                // HLG2の対象アドレス範囲は(1..247)
                int targetAddress = 248;
                switch (value)
                {
                    case SerialUnitTypes.HGT:
                        targetAddress = serialProtocolType == SerialProtocolTypes.MODBUS ? 100 : 65;
                        break;
                    case SerialUnitTypes.HLG2:
                        targetAddress = 248;
                        break;
                    default:
                        ConetLog.Print(LogLevels.DEBUG, LogTypes.CONFIG, "設計上ここへは来ない。");
                        break;
                }
                // Clearing drops all prior selections. The loop then recreates the full range for
                // the new unit type.
                AddressCollection.Clear();
                for (int i = 1; i < targetAddress; i++)
                {
                    // Each address is checked against the scanned list, so an address present
                    // there becomes UnitAddressItem(i, false) and any other becomes
                    // UnitAddressItem(i, true).
                    AddressCollection.Add(scannedAddresses.Any(scannedAddress => scannedAddress == i)
                        ? new UnitAddressItem(i, false)
                        : new UnitAddressItem(i, true));
                }

                // 有効なアドレス（1つ目の検索対象デバイスの未登録のアドレス）を選択状態で表示する。
                foreach (var item in AddressCollection)
                {
                    if (item.IsEnabled)
                    {
                        item.IsSelected = true;
                        break;
                    }
                }

                // Refreshes the caption for the new selection, then makes the view re-read the
                // baud rate list for the new unit and IsEnabledDataBit. Reading IsEnabledDataBit
                // pins the data bits to 8 for HLG2.
                UpdateAddressButtonContent();
                OnPropertyChanged(() => Baudrates);
                OnPropertyChanged(() => IsEnabledDataBit);
            }
        }

        /// <summary>
        /// 対象プロトコル一覧
        /// </summary>
        public List<SerialProtocolTypes> TargetProtocols
        {
            get { return ((IEnumerable<SerialProtocolTypes>)Enum.GetValues(typeof(SerialProtocolTypes))).ToList(); }
        }

        /// <summary>
        /// ボーレート
        /// </summary>
        public List<Baudrates> Baudrates
        {
            get
            {
                // The list depends on the unit type: HGT offers eight rates, HLG2 offers five, and
                // the fallback repeats the HGT list.
                switch (selectedTargetUnit)
                {
                    case SerialUnitTypes.HGT:
                        return new List<Baudrates>()
                        {
                            Enums.Baudrates.Br2400bps,
                            Enums.Baudrates.Br300bps,
                            Enums.Baudrates.Br4800bps,
                            Enums.Baudrates.Br9600bps,
                            Enums.Baudrates.Br19200bps,
                            Enums.Baudrates.Br38400bps,
                            Enums.Baudrates.Br57600bps,
                            Enums.Baudrates.Br115200bps,
                        };
                    case SerialUnitTypes.HLG2:
                        return new List<Baudrates>()
                        {
                            Enums.Baudrates.Br9600bps,
                            Enums.Baudrates.Br19200bps,
                            Enums.Baudrates.Br38400bps,
                            Enums.Baudrates.Br115200bps,
                            Enums.Baudrates.Br230400bps,
                        };
                    default:
                        ConetLog.Print(LogLevels.DEBUG, LogTypes.CONFIG, "設計上ここへは来ない。");
                        return new List<Baudrates>()
                        {
                            Enums.Baudrates.Br2400bps,
                            Enums.Baudrates.Br300bps,
                            Enums.Baudrates.Br4800bps,
                            Enums.Baudrates.Br9600bps,
                            Enums.Baudrates.Br19200bps,
                            Enums.Baudrates.Br38400bps,
                            Enums.Baudrates.Br57600bps,
                            Enums.Baudrates.Br115200bps,
                        };
                }

            }
        }

        /// <summary>
        /// 選択された通信速度
        /// </summary>
        public Baudrates SelectedBaudrate
        {
            get { return this.selectedBaudrate; }
            set
            {
                selectedBaudrate = value;
                OnPropertyChanged(() => SelectedBaudrate);
            }
        }

        /// <summary>
        /// 対象転送種類
        /// </summary>
        public List<SerialTransferTypes> TargetTransfer
        {
            get { return ((IEnumerable<SerialTransferTypes>)Enum.GetValues(typeof(SerialTransferTypes))).ToList(); }
        }
        /// <summary>
        /// パリティビット
        /// </summary>
        public List<ParityBits> ParityBits
        {
            get
            {
                // Lists every ParityBits member except Unuspported. Remove deletes only the first
                // match.
                var tmpParityBits = ((IEnumerable<ParityBits>)Enum.GetValues(typeof(ParityBits))).ToList();
                tmpParityBits.Remove(Enums.ParityBits.Unuspported);
                return tmpParityBits;
            }
        }

        /// <summary>
        /// 選択されたパリティビット
        /// </summary>
        public ParityBits SelectedParityBit
        {
            get { return this.selectedParityBit; }
            set
            {
                selectedParityBit = value;
                OnPropertyChanged(() => SelectedParityBit);

                // For HLG2, parity and stop bits are coupled. Invalid parity forces two stop bits,
                // and any other parity forces one. Because the field is assigned before the
                // cross-set, the chain ends after one hop. For example, setting Even while the
                // stop bits are Two sets One, and the stop-bit setter then sees parity not Invalid
                // and changes nothing.
                if (selectedTargetUnit == SerialUnitTypes.HLG2)
                {
                    if (value == Enums.ParityBits.Invalid)
                    {
                        if (SelectedStopBit != Enums.StopBits.Two)
                        {
                            SelectedStopBit = Enums.StopBits.Two;
                        }
                    }
                    else
                    {
                        if (SelectedStopBit != Enums.StopBits.One)
                        {
                            SelectedStopBit = Enums.StopBits.One;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// データビット
        /// </summary>
        public List<DataBits> DataBits
        {
            get
            {
                var tmpDataBits = ((IEnumerable<DataBits>)Enum.GetValues(typeof(DataBits))).ToList();
                tmpDataBits.Remove(Enums.DataBits.Unuspported);
                return tmpDataBits;
            }
        }

        /// <summary>
        /// 選択されたデータビット
        /// </summary>
        public DataBits SelectedDataBit
        {
            get { return this.selectedDataBit; }
            set
            {
                selectedDataBit = value;
                OnPropertyChanged(() => SelectedDataBit);
            }
        }

        /// <summary>
        /// データビットを操作可能状態にするかを示す
        /// データビットを操作可能状態にするかを示す
        /// </summary>
        public bool IsEnabledDataBit
        {
            get
            {
                // For HLG2, this getter also assigns 8 data bits and raises SelectedDataBit's
                // change every time it is read, which is how a switch to HLG2 resets the data
                // bits.
                switch (selectedTargetUnit)
                {
                    case SerialUnitTypes.HGT:
                        return true;
                    case SerialUnitTypes.HLG2:
                        SelectedDataBit = Enums.DataBits.Bit8;
                        return false;
                    default:
                        ConetLog.Print(LogLevels.DEBUG, LogTypes.CONFIG, "設計上ここへは来ない。");
                        return true;
                }
            }
        }

        /// <summary>
        /// ストップビット
        /// </summary>
        public List<StopBits> StopBits
        {
            get
            {
                // Lists every StopBits member except Default and Unuspported.
                var tmpDataBits = ((IEnumerable<StopBits>)Enum.GetValues(typeof(StopBits))).ToList();
                tmpDataBits.Remove(Enums.StopBits.Default);
                tmpDataBits.Remove(Enums.StopBits.Unuspported);
                return tmpDataBits;
            }
        }

        /// <summary>
        /// 選択されたストップビット
        /// </summary>
        public StopBits SelectedStopBit
        {
            get { return this.selectedStopbitType; }
            set
            {
                this.selectedStopbitType = value;
                OnPropertyChanged(() => SelectedStopBit);

                // This is the mirror of the parity rule for HLG2. Two stop bits force Invalid
                // parity, and one stop bit with Invalid parity forces Odd. For example, choosing
                // One while parity is Invalid sets Odd, and the parity setter then finds One
                // already selected and stops.
                if (selectedTargetUnit == SerialUnitTypes.HLG2)
                {
                    if (value == Enums.StopBits.Two)
                    {
                        if (SelectedParityBit != Enums.ParityBits.Invalid)
                        {
                            SelectedParityBit = Enums.ParityBits.Invalid;
                        }
                    }
                    else
                    {
                        if (SelectedParityBit == Enums.ParityBits.Invalid)
                        {
                            SelectedParityBit = Enums.ParityBits.Odd;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 伝達種別
        /// </summary>
        public SerialProtocolTypes SerialProtocolType
        {
            get { return this.serialProtocolType; }
            set
            {
                serialProtocolType = value;
                OnPropertyChanged(() => SerialProtocolType);

                // Resizes the list in place so that existing items keep their selection. For
                // example, with 64 items, MODBUS gives target 100, so addresses 65 to 99 are
                // appended, each disabled if already scanned. Switching back gives target 65, so
                // items are removed from the end until 64 remain. The range used here is the HGT
                // one whatever unit is selected.
                var scannedAddresses = AppManager.Instance.GetScannedRs485DeviceAddresses(ComPort);

                // HGTの対象アドレス範囲は(1..99)または(1..64)
                int targetAddress = serialProtocolType == SerialProtocolTypes.MODBUS ? 100 : 65;

                for (int i = AddressCollection.Count + 1; i < targetAddress; i++)
                {
                    AddressCollection.Add(scannedAddresses.Any(scannedAddress => scannedAddress == i)
                        ? new UnitAddressItem(i, false)
                        : new UnitAddressItem(i, true));
                }
                // Stops when Count equals targetAddress − 1, which is the highest address kept.
                while (targetAddress - 1 < AddressCollection.Count)
                {
                    AddressCollection.Remove(AddressCollection.Last());
                }
                // Items removed above may have been selected, so the caption is rebuilt.
                UpdateAddressButtonContent();
            }
        }

        /// <summary>
        /// Modbus通信方式
        /// </summary>
        public SerialTransferTypes SerialTransferType
        {
            get { return this.serialTransferType; }
            set
            {
                serialTransferType = value;
                OnPropertyChanged(() => SerialTransferType);
            }
        }

        /// <summary>
        /// 機種種別ドロップダウン状態
        /// </summary>
        public bool IsDropDownOpenProtocol
        {
            get { return this.isDropDownOpenProtocol; }
            set
            {
                this.isDropDownOpenProtocol = value;
                OnPropertyChanged(() => IsDropDownOpenProtocol);
            }
        }

        /// <summary>
        /// ボーレートドロップダウン状態
        /// </summary>
        public bool IsDropDownOpenBaudrate
        {
            get { return this.isDropDownOpenBaudrate; }
            set
            {
                this.isDropDownOpenBaudrate = value;
                OnPropertyChanged(() => IsDropDownOpenBaudrate);
            }
        }

        /// <summary>
        /// 伝達種別ドロップダウン状態（HGT）
        /// </summary>
        public bool IsDropDownOpenTransfer
        {
            get { return this.isDropDownOpenTransfer; }
            set
            {
                this.isDropDownOpenTransfer = value;
                OnPropertyChanged(() => IsDropDownOpenTransfer);
            }
        }

        /// <summary>
        /// データビットドロップダウン状態
        /// </summary>
        public bool IsDropDownOpenDataBit
        {
            get { return this.isDropDownOpenDataBit; }
            set
            {
                this.isDropDownOpenDataBit = value;
                OnPropertyChanged(() => IsDropDownOpenDataBit);
            }
        }

        /// <summary>
        /// パリティビットドロップダウン状態
        /// </summary>
        public bool IsDropDownOpenParityBit
        {
            get { return this.isDropDownOpenParityBit; }
            set
            {
                this.isDropDownOpenParityBit = value;
                OnPropertyChanged(() => IsDropDownOpenParityBit);
            }
        }

        /// <summary>
        /// ストップビットドロップダウン状態
        /// </summary>
        public bool IsDropDownOpenStopBit
        {
            get { return this.isDropDownOpenStopBit; }
            set
            {
                this.isDropDownOpenStopBit = value;
                OnPropertyChanged(() => IsDropDownOpenStopBit);
            }
        }

        /// <summary>
        /// 機器に変更があったかを示す
        /// true : 変更あり false : 変更なし
        /// </summary>
        public bool IsUpdated { get; private set; }

        #endregion

        #region [IDialogVmImplementationMethods]
        //IDialogVmの実装
        public Action CloseDialogWindow { get; set; }
        /// <summary>
        /// The OK command calls ShowMessageDialog, ShowSplash, WaitSplash, CloseSplash and
        /// CloseDialogWindow directly, so the host must assign these delegates before OK can run.
        /// </summary>
        public Func<string, MessageTypes, MessageBoxResult> ShowMessageDialog { get; set; }
        public Func<string, MessageTypes, MessageBoxResult> ShowWarningDialog { get; set; }
        public Action<string, Action> ShowSplash { get; set; }
        public Action CloseSplash { get; set; }
        public Func<System.Threading.Tasks.Task> WaitSplash { get; set; }
        public Action<IDialogVm> ShowDialogWindow { get; set; }


        /// <summary>
        /// ダイアログがShowされた時の処理
        /// </summary>
        public void EnterDialog()
        {
        }

        /// <summary>
        /// ダイアログが閉じるとき(Closeで閉じた場合、暗黙的に閉じた場合の両方)の処理
        /// </summary>
        public void ExitDialog()
        {
        }

        /// <summary>
        /// 機器が切り替わった時に動作
        /// </summary>
        public void SelectedDeviceChanged()
        {
            // Only logs, because the selected device is not expected to change while this dialog
            // is open.
            ConetLog.Print(LogLevels.DEBUG, LogTypes.CONFIG, "本ダイアログ表示中に選択デバイスは変更されない。");
        }
        #endregion

        #region [ExecuteMethod]
        /// <summary>
        /// OKボタン押下時のコマンドメソッド
        /// </summary>
        private async void ExecuteOkCommandAsync()
        {
            // Starts with the HGT wording, and the switch below replaces it for HLG2.
            var message = string.Format(Resources.MsgSerialUnitSearch, ComPort);
            switch (selectedTargetUnit)
            {
                case SerialUnitTypes.HGT:
                    message = string.Format(Resources.MsgSerialUnitSearch, ComPort);
                    break;
                case SerialUnitTypes.HLG2:
                    message = string.Format(Resources.MsgHLGSerialUnitSearch, ComPort);
                    break;
                default:
                    ConetLog.Print(LogLevels.DEBUG, LogTypes.CONFIG, "設計上ここへは来ない。");
                    break;
            }
            // Any answer other than Yes returns before polling is paused or anything is probed.
            if (ShowMessageDialog(message, SolveRex.MessageDialog.MessageTypes.Question) != MessageBoxResult.Yes) return;

            // The token is shared by the splash's cancel callback, the Task.Run start and the
            // checks inside the probe loop.
            using (var tokenSource = new System.Threading.CancellationTokenSource())
            {
                var cancelToken = tokenSource.Token;
                var splashMessage = Resources.MsgSearchingComUnit;
                switch (selectedTargetUnit)
                {
                    case SerialUnitTypes.HGT:
                        splashMessage = Resources.MsgSearchingComUnit;
                        break;
                    case SerialUnitTypes.HLG2:
                        splashMessage = Resources.MsgHLGSearchingComUnit;
                        break;
                    default:
                        ConetLog.Print(LogLevels.DEBUG, LogTypes.CONFIG, "設計上ここへは来ない。");
                        break;
                }

                // Cancelling the splash only sets the token. The probe loop notices it between
                // addresses and while waiting on an HLG2 read.
                ShowSplash(splashMessage, () =>
                {
                    // 検索モードを終了させる
                    tokenSource.Cancel();
                });

                // Takes a snapshot of the enabled and selected addresses on the UI thread before
                // the worker starts, so the worker never walks the bound collection. The address
                // strings are parsed back to int.
                List<int> selectedAddressList = new List<int>();
                AddressCollection.ToList().ForEach(addressItem =>
                {
                    if (addressItem.IsEnabled && addressItem.IsSelected)
                        selectedAddressList.Add(int.Parse(addressItem.DeviceAddress));
                });

                // Set to true once any found unit's device code is already known to AppManager,
                // and never reset, so the final message uses the editing-included wording.
                bool isExistsEditDevices = false;

                // Runs on a worker thread. It probes each snapshot address in order and returns
                // the number of units found, which includes a partial count when the scan is
                // cancelled.
                Func<int> getScannedCount = () =>
                {
                    int scannedCount = 0;

                    foreach (var address in selectedAddressList)
                    {
                        // 途中で中断させるためにフラグを使用
                        if (cancelToken.IsCancellationRequested) break;

                        // A new SerialOptions is built for each address from the user's current
                        // line settings.
                        var op = new SerialOptions
                        {
                            Port = this.ComPort,
                            Baundrate = this.SelectedBaudrate,
                            ParityBit = this.SelectedParityBit,
                            DataBit = this.SelectedDataBit,
                            StopBit = this.SelectedStopBit,
                            DeviceAddress = address
                        };

                        switch (SelectedTargetUnit)
                        {
                            case SerialUnitTypes.HGT:
                                // Maps protocol and transfer type to the wire protocol: MODBUS
                                // with RTU gives ModbusRTU, MODBUS with ASCII gives ModbusASCII,
                                // and MEWTOCOL gives MewtocolCOM. Any other combination leaves
                                // ProtocolType at SerialOptions' default and falls through to the
                                // HgSerialPort branch.
                                if (SerialProtocolType == SerialProtocolTypes.MODBUS)
                                {
                                    if (SerialTransferType == SerialTransferTypes.RTU)
                                    {
                                        op.ProtocolType = ProtocolTypes.ModbusRTU;
                                    }
                                    else if (SerialTransferType == SerialTransferTypes.ASCII)
                                    {
                                        op.ProtocolType = ProtocolTypes.ModbusASCII;
                                    }
                                }
                                else if (SerialProtocolType == SerialProtocolTypes.MEWTOCOL)
                                {
                                    op.ProtocolType = ProtocolTypes.MewtocolCOM;
                                }

                                // Each probed address gets its own device with a new random ID
                                // from MakeScHg1485Device.
                                Device hgDevice = MakeScHg1485Device(op);
                                HGUnit tempUnit;
                                if (op.ProtocolType == ProtocolTypes.ModbusASCII)
                                {
                                    // Modbus ASCII overrides the user's data and stop bits: 7 data
                                    // bits, one stop bit with Even or Odd parity, and two with any
                                    // other parity value.
                                    op.DataBit = Enums.DataBits.Bit7;
                                    if (op.ParityBit == Enums.ParityBits.Even || op.ParityBit == Enums.ParityBits.Odd)
                                    {
                                        op.StopBit = Enums.StopBits.One;
                                    }
                                    else
                                    {
                                        op.StopBit = Enums.StopBits.Two;
                                    }
                                    tempUnit = new HGUnit(hgDevice, new HGModbusAsciiComm(op));
                                }
                                else if (op.ProtocolType == ProtocolTypes.ModbusRTU)
                                {
                                    // Modbus RTU uses 8 data bits with the same stop-bit rule as
                                    // the ASCII branch.
                                    op.DataBit = Enums.DataBits.Bit8;
                                    if (op.ParityBit == Enums.ParityBits.Even || op.ParityBit == Enums.ParityBits.Odd)
                                    {
                                        op.StopBit = Enums.StopBits.One;
                                    }
                                    else
                                    {
                                        op.StopBit = Enums.StopBits.Two;
                                    }
                                    tempUnit = new HGUnit(hgDevice, new HGModbusRtuComm(op));
                                }
                                else
                                {
                                    tempUnit = new HGUnit(hgDevice, new HgSerialPort(op));
                                }

                                // The device is registered with AppManager and counted only when
                                // the probe reports a unit at this address.
                                if (tempUnit.SearchForRs485Device())
                                {
                                    AppManager.Instance.AppendRs485Device(hgDevice);
                                    scannedCount++;
                                    isExistsEditDevices |= AppManager.Instance.IsDeviceContains(hgDevice.DeviceId.DeviceCodeString);
                                    this.IsUpdated = true;
                                }
                                break;

                            case SerialUnitTypes.HLG2:
                                op.ProtocolType = ProtocolTypes.ModbusRTU;

                                // The controller starts with a placeholder device from
                                // MakeHLG2Device with product code 0 and a random ID. The
                                // registered device is built later from the values read here.
                                HLGController tempHLGUnit = new HLGController(MakeHLG2Device(op), new HLGModbusRtuComm(op));
                                bool isCommunicationSuccess = false;
                                int productCode = 0;
                                byte[] serialNumber = new byte[0];
                                string label = "";
                                int seriesInfo = 0;

                                // Reads product code, serial number and label in that order on a
                                // separate task. The first failed read disposes the controller and
                                // skips the rest, and the captured locals carry the results out.
                                System.Threading.Tasks.Task tmpTask = System.Threading.Tasks.Task.Run(() =>
                                {
                                    productCode = tempHLGUnit.ReadProductCode(out isCommunicationSuccess, out seriesInfo);
                                    if (isCommunicationSuccess == false)
                                    {
                                        tempHLGUnit.Dispose();
                                        return;
                                    }
                                    serialNumber = tempHLGUnit.ReadSerialNumber(out isCommunicationSuccess);
                                    if (isCommunicationSuccess == false)
                                    {
                                        tempHLGUnit.Dispose();
                                        return;
                                    }
                                    label = tempHLGUnit.ReadLabel(out isCommunicationSuccess);
                                    tempHLGUnit.Dispose();
                                });
                                // Polls the task until it reaches RanToCompletion or the token is
                                // cancelled.
                                while (tmpTask.Status != System.Threading.Tasks.TaskStatus.RanToCompletion)
                                {
                                    if (cancelToken.IsCancellationRequested) break;
                                }
                                // isCommunicationSuccess holds the result of the last read that
                                // ran: the label read when all three ran, otherwise the read that
                                // failed. If cancellation broke the wait loop early, these captured
                                // locals are read only once the task has run to completion.
                                if (tmpTask.Status == System.Threading.Tasks.TaskStatus.RanToCompletion && isCommunicationSuccess == true && tempHLGUnit.IsHLGSeriesInfo(seriesInfo))
                                {
                                    // The real ID uses the product code and the first eight serial
                                    // number bytes, and the label becomes the device name.
                                    Device tempDevice = this.MakeHLG2Device(op, productCode, serialNumber, label);
                                    AppManager.Instance.AppendRs485Device(tempDevice);
                                    scannedCount++;
                                    isExistsEditDevices |= AppManager.Instance.IsDeviceContains(tempDevice.DeviceId.DeviceCodeString);
                                    this.IsUpdated = true;
                                }

                                break;
                        }
                    }
                    return scannedCount;
                };

                // Polling is disabled before the scan and re-disabled on every 50 ms pass while it
                // is still running. After 60,000 ms the wait gives up with a warning and the scan
                // starts anyway.
                PollingManager.Instance.IsEnabled = false;
                Stopwatch timeoutWatcher = new Stopwatch();
                timeoutWatcher.Start();
                while (PollingManager.Instance.IsRunning)
                {
                    PollingManager.Instance.IsEnabled = false;
                    if (timeoutWatcher.ElapsedMilliseconds > 60 * 1000)
                    {
                        ConetLog.Print(LogLevels.WARN, LogTypes.CONFIG, "(UnitSearchDialogVm.ExecuteOkCommandAsync) Polling停止待ち タイムアウト発生");
                        break;
                    }
                    await System.Threading.Tasks.Task.Delay(50);
                }

                int scannedDeviceCount = 0;
                try
                {
                    // Passing the token to Task.Run means a cancel before the task starts throws
                    // TaskCanceledException and leaves the count at 0. A cancel after it starts is
                    // seen only inside getScannedCount, which then returns normally.
                    scannedDeviceCount = await System.Threading.Tasks.Task.Run(() =>
                    {
                        return getScannedCount();
                    }, cancelToken);
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                    ConetLog.Print(LogLevels.INFO, LogTypes.CONFIG,
                        "TaskCanceledException RS-485デバイス検索時に検索タスク開始前にキャンセル済み");
                }
                catch (Exception ex)
                {
                    // Any other exception is logged and the count stays 0, but devices appended
                    // before the exception remain registered with AppManager.
                    ConetLog.Assert(false, LogTypes.CONFIG, "RS-485デバイス検索時に予期しない例外発生: " + ex.Message);
                }

                // Waits on the splash before polling is re-enabled and the splash is closed.
                await WaitSplash();

                // Reached after success, cancellation or a caught exception, so polling is always
                // restored once the scan ends.
                PollingManager.Instance.IsEnabled = true;
                CloseSplash();

                var completeMessage = string.Empty;
                // Picks the result text by unit type. For example, 3 units found with one already
                // known gives the editing-included success text with 3, and 0 units gives the
                // failure text.
                switch (selectedTargetUnit)
                {
                    case SerialUnitTypes.HGT:
                        if (scannedDeviceCount > 0)
                        {
                            completeMessage = string.Format(Resources.MsgSerialUnitSearchSuccess, scannedDeviceCount);
                            if (isExistsEditDevices)
                            {
                                completeMessage = string.Format(Resources.MsgSerialUnitSearchSuccessEditingIncluded, scannedDeviceCount);
                            }
                        }
                        else
                        {
                            completeMessage = Resources.MsgSerialUnitSearchFailure;
                        }
                        break;
                    case SerialUnitTypes.HLG2:
                        if (scannedDeviceCount > 0)
                        {
                            completeMessage = string.Format(Resources.MsgHLGSerialUnitSearchSuccess, scannedDeviceCount);
                            if (isExistsEditDevices)
                            {
                                completeMessage = string.Format(Resources.MsgHLGSerialUnitSearchSuccessEditingIncluded, scannedDeviceCount);
                            }
                        }
                        else
                        {
                            completeMessage = Resources.MsgHLGSerialUnitSearchFailure;
                        }
                        break;
                    default:
                        completeMessage = Resources.MsgSerialUnitSearchFailure;
                        ConetLog.Print(LogLevels.DEBUG, LogTypes.CONFIG, "設計上ここへは来ない。");
                        break;
                }
                // The result is shown as a notice, and the dialog then closes whatever the count
                // was.
                ShowMessageDialog(completeMessage, MessageTypes.Notice);

                // ダイアログを閉じる
                CloseDialogWindow();
            }
        }

        /// <summary>
        /// OKボタン実行可能判定メソッド
        /// </summary>
        private bool CanExecuteOkCommand()
        {
            // Returns true only when at least one item is both enabled and selected.
            if (SelectedAddressCount > 0)
            {
                // アドレスリスト内に有効で選択されたアドレスが存在するとき、OKボタンが押下可能となる。
                return AddressCollection.ToList().Any(addressItem => addressItem.IsEnabled && addressItem.IsSelected);
            }
            return false;
        }

        /// <summary>
        /// キャンセルボタン押下時のコマンドメソッド
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // ダイアログを閉じる
            CloseDialogWindow();
        }



        /// <summary>
        /// DataGrid内のヘッダクリックに対応するメソッド
        /// 「全てを検索対象とする」列でチェックをONにしたときのメソッド
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteDeviceAddressAllCheckCommand(object parameter)
        {
            // Selects every enabled item. Disabled, already scanned items keep their state, then
            // the caption, count and OK state are refreshed.
            AddressCollection.ToList().ForEach(item =>
            {
                // 有効なアドレスに対してチェックオンを行う。
                if (item.IsEnabled)
                {
                    item.IsSelected = true;
                }
            });
            UpdateAddressButtonContent();

            OnPropertyChanged(() => SelectedAddressCount);
            OkCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// DataGrid内のヘッダクリックに対応するメソッド
        /// 「全てを検索対象とする」列でチェックをOFFにしたときのメソッド
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteDeviceAddressAllUnCheckCommand(object parameter)
        {
            // Clears every enabled item, then refreshes the caption, count and OK state just as
            // the select-all command does.
            AddressCollection.ToList().ForEach(item =>
            {
                // 有効なアドレスに対してチェックオフを行う。
                if (item.IsEnabled)
                {
                    item.IsSelected = false;
                }
            });
            UpdateAddressButtonContent();

            OnPropertyChanged(() => SelectedAddressCount);
            OkCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// DataGrid内のアドレス別項目クリックに対応するメソッド
        /// 選択した検索対象アドレスの全てがONだった場合、「全てを検索対象とする」列のチェックをONにする。
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteDeviceAddressCheckCommand(object parameter)
        {
            // Enabled状態でなおかつチェックオフの機器が1つもなければ
            if (AddressCollection.FirstOrDefault(item => item.IsEnabled && !item.IsSelected) == null)
            {
                // True when no enabled item is left unselected. Otherwise null shows a mixed
                // state. This command never sets false.
                IsAddressAllChecked = true;
            }
            else
            {
                IsAddressAllChecked = null;
            }
            UpdateAddressButtonContent();

            OnPropertyChanged(() => SelectedAddressCount);
            OkCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// DataGrid内のアドレス別項目クリックに対応するメソッド
        /// 選択した検索対象アドレスにOFFのものがあった場合、「全てを検索対象とする」列のチェックをOFFにする。
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteDeviceAddressUnCheckCommand(object parameter)
        {
            // Enabled状態でなおかつチェックオンの機器が1つもなければ
            var target = AddressCollection.FirstOrDefault(item => item.IsEnabled && item.IsSelected);
            // False when no enabled item is selected, otherwise null. This command never sets
            // true.
            if (target == null)
            {
                IsAddressAllChecked = false;
            }
            else
            {
                IsAddressAllChecked = null;
            }

            UpdateAddressButtonContent();
            OnPropertyChanged(() => SelectedAddressCount);
            OkCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// 選択機器ドロップダウンボタンの表示名を変更させるメソッド
        /// </summary>
        private void UpdateAddressButtonContent()
        {
            // The caption is empty when nothing is selected, one address for one selection, and a
            // comma-joined list in list order otherwise. For example, addresses 3, 5 and 10 give
            // "3,5,10".
            var buttonContent = string.Empty;

            var selectedCount = AddressCollection.Count(address => address.IsEnabled && address.IsSelected);
            if (selectedCount > 1)
            {
                var tmpAddressCollections = AddressCollection.Where(address => address.IsEnabled && address.IsSelected).ToList();
                for (var i = 0; i < tmpAddressCollections.Count; i++)
                {
                    buttonContent += tmpAddressCollections[i].DeviceAddress;
                    if (i != tmpAddressCollections.Count - 1)
                    {
                        buttonContent += ",";
                    }
                }
            }
            else if (selectedCount == 1)
            {
                var selected = AddressCollection.FirstOrDefault(address => address.IsEnabled && address.IsSelected);
                // Logs an assertion if nothing matches, then reads DeviceAddress from the found
                // item.
                ConetLog.Assert(selected != null, LogTypes.CONFIG, "item != null");
                buttonContent = selected.DeviceAddress;
            }

            AddressButtonContent = buttonContent;
        }
        #endregion

        #region [Other]
        /// <summary>
        /// Device型のインスタンスを作成する
        /// </summary>
        /// <param name="option">通信設定</param>
        /// <returns>形成されたDevice型のインスタンスを返す</returns>
        Device MakeScHg1485Device(SerialOptions option)
        {
            // Builds a 12-byte ID. Bytes 0 to 3 are fixed, and bytes 4 to 11 are the first eight
            // bytes of a new GUID, so iresult[0] goes to devId[4]. Each call therefore yields a
            // different ID.
            byte[] devId = new byte[12];
            devId[0] = 0x02;        // ProductCode SC-HG1-485
            devId[1] = 0x03;        // SeriesCode  SC-HG1-485
            devId[2] = 0x00;        // FixVar      SC-HG1-485
            devId[3] = 0x00;        // (Reserved)
            System.Guid guid = Guid.NewGuid();
            var iresult = guid.ToByteArray();
            for (int i = 4; i < 12; i++) devId[i] = iresult[i - 4];

            ConnectionInfo ci = new ConnectionInfo
            {
                Type = ConnectionTypes.Rs485,
                SerialOptions = option
            };

            // The device name is a fixed string, with empty hardware info and status.
            return new Device(new DeviceId(devId), "SC-HG1-485", ci, new HardwareInfo(), new DeviceStatus());
        }

        /// <summary>
        /// Device型のインスタンスを作成する
        /// </summary>
        /// <param name="option">通信設定</param>
        /// <returns>形成されたDevice型のインスタンスを返す</returns>
        Device MakeHLG2Device(SerialOptions option, int productCode = 0, byte[] serialNumber = null, string label = "")
        {
            // Builds a 12-byte ID with a fixed prefix. Product codes 1 to 4 each choose a
            // different byte 2, and any other code, including the default 0, keeps the value set
            // above.
            byte[] devId = new byte[12];
            devId[0] = 0x03;        // ProductCode HLG2
            devId[1] = 0x40;        // SeriesCode  HLG2
            devId[2] = 0x10;        // FixVar      HLG2
            devId[3] = 0x00;        // (Reserved)
            switch (productCode)
            {
                case 1:
                    devId[2] = 0x11;        // FixVar      HLG3
                    break;
                case 2:
                    devId[2] = 0x12;        // FixVar      KEIKI　TEST
                    break;
                case 3:
                    devId[2] = 0x13;        // FixVar      12Mbps HLG
                    break;
                case 4:
                    devId[2] = 0x14;        // FixVar      10Mbps HLG
                    break;
            }
            // Without a serial number, bytes 4 to 11 come from a new GUID. Otherwise the first
            // eight serial number bytes are copied, so a non-null array must hold at least 8
            // bytes.
            if (serialNumber == null)
            {
                System.Guid guid = Guid.NewGuid();
                var iresult = guid.ToByteArray();
                for (int i = 4; i < 12; i++) devId[i] = iresult[i - 4];
            }
            else
            {
                for (int i = 0; i < 8; i++) devId[i + 4] = serialNumber[i];
            }

            ConnectionInfo ci = new ConnectionInfo();
            // Port "COM0" is recorded as a USB connection, and every other port as RS-485.
            if (option.Port == "COM0")
            {
                ci.Type = ConnectionTypes.Usb;
            }
            else
            {
                ci.Type = ConnectionTypes.Rs485;
            }
            ci.SerialOptions = option;

            // The label becomes the device name. It is empty for the placeholder device used while
            // probing.
            return new Device(new DeviceId(devId), label, ci, new HardwareInfo(), new DeviceStatus());
        }
        #endregion
    }
}
