using CommonUI.UserControls.DeviceTree;
using CommonUI.UserControls.PropertyGrid;
using Solriro.Drivers.EZSocket;
using Solriro.Models;
using Solriro.Types;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using BelriNor.Model.Managers;
using BelriNor.Utilities.BitExtractors;
using BelriNor.View;
using BelriNor.ViewModel;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using TEConcept.IOLink.IODD.Datatypes;
using TEConcept.IOLink.IODD.Models;
using TEConcept.IOLink.IODD.Types;

namespace BelriNor.Model
{
    public class IOLinkDevice : ConetDevice,
        IMonitor, IMaintenance, ISetting,
        IDeviceTreeItem
    {
        #region 定数

        // Index: 0xA3 Subindex: 0x00 稼働時間
        private const ushort OperatingTimeIndex = 0xA3;
        // Index: 0xA4 Subindex: 0x00 書込み回数
        private const ushort WriteCountIndex = 0xA4;

        // 通知ビットマスク
        private const byte NotificationMask = 0b_0010_0000;
        // 通知ビットマスク
        private const byte NotificationStateMask = 0b11000000;

        // Index: 0x25 Subindex: 0x00 異常事象
        private const ushort ErrorEventIndex = 0x25;
        // Index: 0x0FFA Subindex: 0x00 情報事象
        private const ushort ExchangeEventIndex = 0x0FFA;
        // Index: 0xA9 Subindex: 0x00 通知数値
        private const ushort NotificationEventIndex = 0xA9;

        #endregion

        #region メンバー
        private BelriNor.Model.Managers.IODDInfo iodd;
        private Func<EZSCommandBase, bool> sendCommand;

        private bool isParentSelected = false;
        private bool isSelected = false;
        private string productId;
        private bool isClipping;
        private bool isLastItem;
        private DeviceVariant_t deviceVariant;
        private byte[] processDataIn;
        private byte[] processDataOut;
        private System.Windows.Visibility visibility = System.Windows.Visibility.Visible;
        private ConetEnums.DeviceTypes deviceType = ConetEnums.DeviceTypes.Sensor;
        #endregion

        #region プロパティ
        /// <summary>
        /// The role is static, so changing it affects every device the next time its parameters are
        /// rebuilt.
        /// </summary>
        public static UserRole UserRole { get; set; } = UserRole.Specialist;

        public ObservableCollection<PropertyGridItemBase> Parameters { get; } = new ObservableCollection<PropertyGridItemBase>();
        #endregion

        #region コンストラクタ
        public IOLinkDevice(Func<EZSCommandBase, bool> sendCommand, Device device, Managers.IODDInfo iodd, string productId, int port) : base(device)
        {
            this.Id = device.DeviceId.Key;
            // These product keys take their label from the product name instead of saved settings.
            // IsEnabled uses the same list, so keep both in sync.
            if (this.ProductInfo.Key == 0xFEE001
                || this.ProductInfo.Key == 0xFEE002
                || this.ProductInfo.Key == 0xFEE003
                || this.ProductInfo.Key == 0xFEE004
                || this.ProductInfo.Key == 0xFEE005)
            {
                this.Label = ProductInfo.Name;
            }
            else
            {
                this.Label = AppSettings.Instance.GetLabel(this.Id);
            }
            // The field is set directly rather than through IODD, so constructing a device does
            // not build the parameter list.
            this.iodd = iodd;
            this.ProductId = productId;
            this.sendCommand = sendCommand;

            // 既存センサーとの考慮 Comtroller8ch前提
            if (this.IODD != null)
            {
                // IODDがある場合は
                string deviceImagePath = System.IO.Path.Combine(this.IODD.ImageFileDirectoryName, this.DeviceVariant?.DeviceIcon ?? string.Empty);
                string vendorImagePath = System.IO.Path.Combine(this.IODD.ImageFileDirectoryName, this.IODD.CurrentDescription.DeviceIdentity.VendorLogo ?? string.Empty);
                // Bitmap images are created on the UI thread so the tree can bind to them. Invoke
                // blocks the constructor until this is done.
                Application.Current.Dispatcher.Invoke(() => 
                {
                    if (System.IO.File.Exists(deviceImagePath))
                    {
                        this.DeviceImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(deviceImagePath));
                    }
                    else
                    {
                        // When the device icon is missing, a placeholder image from the cache
                        // folder is used. The vendor logo is simply left empty.
                        this.DeviceImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.Combine(AppPath.Instance.PortalCachePath, "_System/ProductImg/_dummy.png")));
                    }
                    if (System.IO.File.Exists(vendorImagePath))
                    {
                        this.VendorImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(vendorImagePath));
                    }
                    else
                    {
                        this.VendorImage = null;
                    }
                });
            }
            else
            {
                string imagePath = System.IO.Path.Combine(AppPath.Instance.PortalCachePath, this.ProductInfo.Thumbnail);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (System.IO.File.Exists(imagePath))
                    {
                        this.DeviceImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(imagePath));
                    }
                    else
                    {
                        // Without a description file, the product thumbnail is used. This
                        // placeholder path differs from the one used in the description file
                        // branch.
                        this.DeviceImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.Combine(AppPath.Instance.PortalCachePath, "_dummy.png")));
                    }
                });
            }
            this.Port = port;
        }

        /// <summary>
        /// DeviceListから作りに来る場合はこちらのコンストラクタを使用
        /// </summary>
        /// <param name="iodd"></param>
        /// <param name="product"></param>
        /// <param name="productId"></param>
        /// <param name="port"></param>
        public IOLinkDevice(Managers.IODDInfo iodd, Product product, string productId, int port) : base(product)
        {
            // Devices created from the device list have no controller connection. sendCommand
            // stays null here.
            this.Id = this.GetUniqueId();
            this.iodd = iodd;
            this.ProductId = productId;
            this.Port = port;
            // 既存センサーとの考慮 Comtroller8ch前提
            if (this.IODD != null)
            {
                // IODDがある場合は
                string deviceImagePath = System.IO.Path.Combine(this.IODD.ImageFileDirectoryName, this.DeviceVariant?.DeviceIcon ?? string.Empty);
                string vendorImagePath = System.IO.Path.Combine(this.IODD.ImageFileDirectoryName, this.IODD.CurrentDescription.DeviceIdentity.VendorLogo ?? string.Empty);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (System.IO.File.Exists(deviceImagePath))
                    {
                        this.DeviceImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(deviceImagePath));
                    }
                    else
                    {
                        this.DeviceImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.Combine(AppPath.Instance.PortalCachePath, "_System/ProductImg/_dummy.png")));
                    }
                    if (System.IO.File.Exists(vendorImagePath))
                    {
                        this.VendorImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(vendorImagePath));
                    }
                    else
                    {
                        this.VendorImage = null;
                    }
                });
            }
            else
            {
                string imagePath = System.IO.Path.Combine(AppPath.Instance.PortalCachePath, this.ProductInfo.Thumbnail);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (System.IO.File.Exists(imagePath))
                    {
                        this.DeviceImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(imagePath));
                    }
                    else
                    {
                        this.DeviceImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.Combine(AppPath.Instance.PortalCachePath, "_dummy.png")));
                    }
                });
            }
        }
        #endregion

        #region パブリックメソッド
        public static List<UserRole> UserRoles
        {
            get
            {
                return Enum.GetValues(typeof(UserRole)).Cast<UserRole>().ToList();
            }
        }

        public BelriNor.Model.Managers.IODDInfo IODD
        {
            get
            {
                return iodd;
            }
            set
            {
                // Assigning a description file rebuilds the whole parameter list, discarding
                // unsaved edits.
                iodd = value;
                this.RebuildParameters();
            }
        }
        /// <summary>
        /// プロダクトIDに該当するVariantを取得します。
        /// 取得できない場合、nullを返却する場合あり。
        /// </summary>
        public DeviceVariant_t DeviceVariant
        {
            get
            {
                if (this.deviceVariant == null)
                {
                    // A found variant is cached. If no variant matches, the search repeats on
                    // every access and null is returned.
                    foreach (var variant in this.iodd.CurrentDescription.DeviceBasicInfo.DeviceVariantCollection.DeviceVariants)
                    {
                        if (variant.ProductId == this.ProductId)
                        {
                            this.deviceVariant = variant;
                            break;
                        }
                    }
                }
                return this.deviceVariant;
            }
        }
        public int Port { get; private set; }
        public string ProductId
        {
            get
            {
                // Only an empty string falls back to the first variant in the description file; a
                // null productId is returned as is.
                if (this.productId == string.Empty)
                {
                    if (this.IODD != null)
                    {
                        return this.IODD.CurrentDescription.DeviceIdentity.DeviceVariantCollection.DeviceVariants.First().ProductId;
                    }
                }
                return this.productId;
            }
            set
            {
                this.productId = value;
            }
        }

        public ImageSource VendorImage { get; private set; }

        public int XyTop { get; set; }
        public int ReadIndexIn { get; set; }
        public int ReadIndexOut { get; set; }
        public int WriteIndexOut { get; set; }

        public DeviceTreeItemTypes DeviceTreeItemTypes
        {
            get { return DeviceTreeItemTypes.Device; }
        }

        public int SequenceNo
        {
            // Sequence numbers are one-based while ports are zero-based.
            get { return this.Port + 1; }
        }

        public string ModelName
        {
            get
            {
                if (this.IODD == null || this.DeviceVariant == null)
                {
                    return this.ProductInfo.Name;
                }
                return this.DeviceVariant.Name.Value;
            }
        }

        public int ErrorCount { get; private set; }

        public int WarningCount { get; private set; }

        public ConetEnums.ConnectionTypes ConnectionType
        {
            get { return ConetEnums.ConnectionTypes.IoLink; }
        }

        public ConetEnums.ConnectionStatus ConnectionState
        {
            get
            {
                if (!this.IsOnline)
                {
                    return ConetEnums.ConnectionStatus.Unknown;
                }
                return this.DeviceInfo.ConnectionInfo.ConnectionState;
            }
            set
            {
                // Writes while offline are ignored. Otherwise display state and text are refreshed
                // together with the connection state.
                if (this.IsOnline)
                {
                    this.DeviceInfo.ConnectionInfo.ConnectionState = value;
                    this.OnPropertyChanged(() => this.ConnectionState);
                    this.OnPropertyChanged(() => DisplayState);
                    this.OnPropertyChanged(() => DisplayStateText);
                }
            }
        }
        public bool HasChildrenItem
        {
            get { return false; }
        }

        public bool IsClipping
        {
            get { return isClipping; }
            set
            {
                isClipping = value;
                this.OnPropertyChanged(() => IsClipping);
            }
        }

        public DisplayStates DisplayState
        {
            get
            {
                // Precedence runs offline, then disconnected, then maintenance status, then
                // generic event. The same order is repeated in DisplayStateText and must stay
                // aligned.
                if (!this.IsOnline)
                {
                    return DisplayStates.None;
                }
                else if (this.ConnectionState == ConetEnums.ConnectionStatus.Disconnected)
                {
                    return DisplayStates.Error;
                }
                else if (this.IsLorvolinMaintenanceDevice == true)
                {
                    if (this.LorvolinCensorStatue == IOLinkLorvolinCensorStatus.Error)
                    {
                        return DisplayStates.Error;
                    }
                    else if (this.LorvolinCensorStatue == IOLinkLorvolinCensorStatus.Warning)
                    {
                        return DisplayStates.Warning;
                    }
                    else if (this.LorvolinCensorStatue == IOLinkLorvolinCensorStatus.Caution)
                    {
                        return DisplayStates.Warning;
                    }
                    else if (this.IsNotification)
                    {
                        return DisplayStates.Notification;
                    }
                    else
                    {
                        return DisplayStates.Normal;
                    }
                }
                else if (this.IsEvent)
                {
                    return DisplayStates.Notification;
                }
                return DisplayStates.Normal;
            }
        }

        public string DisplayStateText
        {
            get
            {
                if (!this.IsOnline)
                {
                    return string.Empty;
                }
                else if (this.ConnectionState == ConetEnums.ConnectionStatus.Disconnected)
                {
                    return BelriNor.Properties.Resources.IOLinkDeviceDisplayStateDisconnect;
                }
                else if (this.IsLorvolinMaintenanceDevice == true)
                {
                    if (this.LorvolinCensorStatue == IOLinkLorvolinCensorStatus.Error)
                    {
                        return BelriNor.Properties.Resources.IOLinkDeviceDisplayStateError;
                    }
                    else if (this.LorvolinCensorStatue == IOLinkLorvolinCensorStatus.Warning)
                    {
                        return BelriNor.Properties.Resources.IOLinkDeviceDisplayStateWarning;
                    }
                    else if (this.LorvolinCensorStatue == IOLinkLorvolinCensorStatus.Caution)
                    {
                        return BelriNor.Properties.Resources.IOLinkDeviceDisplayStateCaution;
                    }
                    else if (this.IsNotification)
                    {
                        return BelriNor.Properties.Resources.IOLinkDeviceDisplayStateNotification;
                    }
                    else
                    {
                        return BelriNor.Properties.Resources.IOLinkDeviceDisplayStateNormal;
                    }
                }
                else if (this.IsEvent)
                {
                    return BelriNor.Properties.Resources.IOLinkDeviceDisplayStateEvent;
                }
                return BelriNor.Properties.Resources.IOLinkDeviceDisplayStateNormal;
            }
        }
        public string OperationAppText
        {
            get
            {
                return null;
            }
        }
        public string MeasuredValueText { get; private set; }

        public string MeasuredValueDetailText
        {
            get
            {
                return string.Empty;
            }
        }

        public IoTFlagTypes IoTFlagType
        {
            get
            {
                if (this.IsOnline)
                {
                    return this.DeviceInfo.Status.IotFlagType;
                }
                return IoTFlagTypes.Error;
            }
        }

        public string HeadTypeText
        {
            get
            {
                return null;
            }
        }

        public bool IsAddDeviceButtonEnabled
        {
            get
            {
                return false;
            }
        }

        public bool IsEnabled
        {
            get
            {
                if (this.ProductInfo.Key == 0xFEE001
                    || this.ProductInfo.Key == 0xFEE002
                    || this.ProductInfo.Key == 0xFEE003
                    || this.ProductInfo.Key == 0xFEE004
                    || this.ProductInfo.Key == 0xFEE005)
                {
                    return false;
                }
                return true;
            }
            set { }
        }

        public bool IsExpanded
        {
            get
            {
                return false;
            }
            set { }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                this.isSelected = value;
                this.OnPropertyChanged(() => IsSelected);
            }
        }

        public bool IsLastItem
        {
            get { return isLastItem; }
            set
            {
                isLastItem = value;
                this.OnPropertyChanged(() => IsLastItem);
            }
        }

        public bool IsParentSelected
        {
            get { return this.isParentSelected; }
            set
            {
                this.isParentSelected = value;
                this.OnPropertyChanged(() => IsParentSelected);
            }
        }

        public bool IsMaster { get { return false; } }

        public List<IDeviceTreeItem> Children { get; private set; } = new List<IDeviceTreeItem>();

        /// <summary>
        /// 保守対象デバイスの場合に通知が発生しているかどうか
        /// </summary>
        public bool IsNotification { get; private set; }
        public ushort EventCode { get; private set; }

        public string EventText { get; private set; }

        /// <summary>
        /// 稼働時間
        /// </summary>
        public uint OperatingTime { get; private set; }
        /// <summary>
        /// 書き込み回数
        /// </summary>
        public uint WriteCount { get; private set; }

        public bool IsLorvolinMaintenanceDevice
        {
            get
            {
                if (this.ProductInfo.Key == 0xC0100
                    || this.ProductInfo.Key == 0xC0101
                    || this.ProductInfo.Key == 0xC0102
                    || this.ProductInfo.Key == 0xC0103
                    || this.ProductInfo.Key == 0xC0104
                    || this.ProductInfo.Key == 0xC0300
                    || this.ProductInfo.Key == 0xC0F01
                    || this.ProductInfo.Key == 0xC0F02)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 保守対象デバイスの場合の状態
        /// </summary>
        public IOLinkLorvolinCensorStatus LorvolinCensorStatue { get; private set; }

        /// <summary>
        /// 事象が発生しているかどうか
        /// </summary>
        public bool IsEvent { get; set; }

        public Visibility Visibility
        {
            get { return this.visibility; }
            set
            {
                this.visibility = value;
                this.OnPropertyChanged(() => Visibility);
            }
        }

        public bool IsLabelError { get; set; } = false;

        /// <inheritdoc />
        public DeviceTreeDeviceTypes DeviceTreeDeviceTypes
        {
            get { return DeviceTreeDeviceTypes.IOLink; }
        }

        #region 更新
        public bool ReadTreeValue()
        {
            if (this.IODD != null)
            {
                ProcessDataInOut_t pdIn = null;
                // The first process data entry that has an input part is used. Devices without one
                // leave MeasuredValueText unchanged.
                foreach (var pd in this.IODD.CurrentDescription.ProcessDataCollection.Items)
                {
                    if (pd.ProcessDataIn != null)
                    {
                        pdIn = pd.ProcessDataIn;
                        break;
                    }
                }
                if (pdIn != null)
                {
                    if (this.ReadProcessData())
                    {
                        Datatype_t dataType = pdIn.Datatype;
                        if (dataType is Record_t recordType)
                        {
                            // Only the first record item is shown in the tree, at its own bit
                            // offset. Other items are not displayed.
                            RecordItem_t recordItem = recordType.RecordItems.First();
                            if (recordItem != null)
                            {
                                MeasuredValueText = this.GetProcessDataText(recordItem.SimpleDatatype, recordItem.BitOffset);
                                OnPropertyChanged(() => MeasuredValueText);
                            }
                        }
                        else if (dataType is Array_t arrayType)
                        {
                            // Array items are read from bit offset 0, so only the first element is
                            // shown.
                            ArrayItem_t arrayItem = arrayType.Items.First();
                            if (arrayItem != null)
                            {
                                MeasuredValueText = this.GetProcessDataText(arrayItem.SimpleDatatype, 0);
                                OnPropertyChanged(() => MeasuredValueText);
                            }
                        }
                        else
                        {
                            MeasuredValueText = this.GetProcessDataText(pdIn.Datatype, 0);
                            OnPropertyChanged(() => MeasuredValueText);
                        }
                    }
                }
            }
            return true;
        }

        public bool ReadIoIndicator()
        {
            return true;
        }

        public LoggingStatus ReadLoggingValue()
        {
            return LoggingStatus.Stop;
        }

        public void ClearLoggingValue()
        {
        }

        public bool ReadErrorAndAlarm()
        {
            // 保守対象デバイスの場合のみ実行する
            if (this.IsLorvolinMaintenanceDevice)
            {
                // 事象が発生しているか読む
                // 通知要求が発生しているか
                if (!this.ReadProcessData())
                {
                    // If process data cannot be read, status, notification and event fields keep
                    // their values from the previous poll.
                    return false;
                }
                // The masks below are applied to pdIn[0] after this reversal, so the byte order
                // here must match what the masks expect. For example, if pdIn[0] is 0b1010_0000,
                // the notification bit is set and the status becomes (0xA0 & 0xC0) >> 6 = 2.
                var pdIn = ByteHelper.Reverse(this.processDataIn, true);
                this.IsNotification = (pdIn[0] & NotificationMask) != 0;
                // 検査ステータス(異常/警報)
                int number = (pdIn[0] & NotificationStateMask) >> 6;
                this.LorvolinCensorStatue = (IOLinkLorvolinCensorStatus)number;

                // Event text and code are cleared on every poll. A status that returns to normal,
                // or a failed index read below, then leaves no stale event on display.
                this.EventText = string.Empty;
                this.EventCode = 0;

                // Exactly one event index is read per poll, chosen by priority. Error or Warning
                // reads 0x25, Caution reads 0x0FFA, and a bare notification reads 0xA9. Reordering
                // these branches changes which event is shown when several conditions hold.
                if (this.LorvolinCensorStatue == IOLinkLorvolinCensorStatus.Error
                    || this.LorvolinCensorStatue == IOLinkLorvolinCensorStatus.Warning)
                {
                    // 異常
                    // デバイス側のイベント取得 通常は0x25で拾う
                    IOLinkParameterCommand command = new IOLinkParameterCommand
                    {
                        Port = this.Port,
                        Index = ErrorEventIndex,
                        SubIndex = 0,
                    };
                    if (this.sendCommand(command))
                    {
                        var readData = ByteHelper.Reverse(command.Data, true);
                        // ToUInt16 at offset 0 needs at least two bytes in the reversed reply, or
                        // it throws.
                        this.EventCode = BitConverter.ToUInt16(readData, 0);
                        // 未定義事象対応
                        var evnt = this.IODD.CurrentDescription.GetEvent(this.EventCode);
                        if (evnt != null)
                        {
                            this.EventText = evnt.Name.Value;
                        }
                    }
                }
                else if (this.LorvolinCensorStatue == IOLinkLorvolinCensorStatus.Caution)
                {
                    // デバイス側のイベント取得 通常は0xFFAで拾う
                    IOLinkParameterCommand command = new IOLinkParameterCommand
                    {
                        Port = this.Port,
                        Index = ExchangeEventIndex,
                        SubIndex = 0,
                    };
                    if (this.sendCommand(command))
                    {
                        var readData = ByteHelper.Reverse(command.Data, true);
                        this.EventCode = BitConverter.ToUInt16(readData, 0);
                        // 未定義事象対応
                        var evnt = this.IODD.CurrentDescription.GetEvent(this.EventCode);
                        if (evnt != null)
                        {
                            this.EventText = evnt.Name.Value;
                        }
                    }
                }
                else if (this.IsNotification)
                {
                    // デバイス側のイベント取得 通常は0xA9で拾う
                    IOLinkParameterCommand command = new IOLinkParameterCommand
                    {
                        Port = this.Port,
                        Index = NotificationEventIndex,
                        SubIndex = 0,
                    };
                    if (this.sendCommand(command))
                    {
                        var readData = ByteHelper.Reverse(command.Data, true);
                        this.EventCode = BitConverter.ToUInt16(readData, 0);
                        // 未定義事象対応
                        var evnt = this.IODD.CurrentDescription.GetEvent(this.EventCode);
                        if (evnt != null)
                        {
                            this.EventText = evnt.Name.Value;
                        }
                    }
                }
            }
            // These notifications are raised for every device type, not only maintenance devices,
            // so the tree always refreshes after a poll.
            this.OnPropertyChanged(() => DisplayState);
            this.OnPropertyChanged(() => DisplayStateText);

            return true;
        }

        public bool ReadInfo()
        {
            return true;
        }

        public bool ReadIoTFlg()
        {
            return true;
        }

        public bool ReadMaintenanceInfo()
        {
            // 保守対象デバイスの場合のみ実行する
            if (this.IsLorvolinMaintenanceDevice)
            {
                // 稼働時間（稼働時間 Index=0xA3 Subindex=0x00）
                IOLinkParameterCommand operatingTime = new IOLinkParameterCommand
                {
                    Port = this.Port,
                    Index = OperatingTimeIndex,
                    SubIndex = 0,
                };
                if (this.sendCommand(operatingTime))
                {
                    var readData = ByteHelper.Reverse(operatingTime.Data, true);
                    // ToUInt32 needs at least four bytes in the reply. If a read fails, the
                    // previous value is kept.
                    this.OperatingTime = BitConverter.ToUInt32(readData, 0);
                }
                // 書込み回数（Index=0xA4 Subindex=0x00）
                IOLinkParameterCommand writeCount = new IOLinkParameterCommand
                {
                    Port = this.Port,
                    Index = WriteCountIndex,
                    SubIndex = 0,
                };
                if (this.sendCommand(writeCount))
                {
                    var readData = ByteHelper.Reverse(writeCount.Data, true);
                    this.WriteCount = BitConverter.ToUInt32(readData, 0);
                }
            }
            return true;
        }

        public bool Initialize()
        {
            return true;
        }

        public bool Restart()
        {
            return true;
        }

        public bool WriteLabel(string label)
        {
            if (this.Label != label)
            {
                this.Label = label;
                OnPropertyChanged(() => Label);

                // The label is saved under the device id, matching the lookup the first
                // constructor does with AppSettings.GetLabel.
                AppSettings.Instance.SetLabel(this.Id, this.Label);
            }
            return true;
        }
        #endregion

        /// <summary>
        /// IODのリビルドによるRebuild
        /// </summary>
        public void RebuildParameters()
        {
            Parameters.Clear();
            var roles = this.IODD.CurrentDescription.BuildMenuRole(UserRole);
            foreach (var role in roles)
            {
                var item = new PropertyGridItemMenu(string.Empty, role.GetName(), "")
                {
                    Condition = CreatePropertyGridCondition(role.MenuModel.Condition)
                };
                if (role.Childs().Count > 0)
                {
                    item.Children = CreatePropertyGridItems(role.Childs());
                }
                this.Parameters.Add(item);
            }
        }

        /// <summary>
        /// PropertyGridのシリアライズ用テストメソッド
        /// </summary>
        /// <returns></returns>
        public bool TestSerializeParameter()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "XMLファイル|*.xml";
            if (sfd.ShowDialog() == false)
            {
                ConetLog.Assert(false, LogTypes.IOLink, "OKボタンが押されませんでした。");
                // A cancelled dialog returns true so it is not treated as an error.
                return true; //OKが押されなかった場合は Trueにしたい  Falseは、ProgramIsError扱いになる気がする。
            }
            return FileHelper.Serialize(this.Parameters, sfd.FileName);
        }

        /// <summary>
        /// PropertyGridのデシリアルライズ用テストメソッド
        /// </summary>
        /// <returns></returns>
        public bool TestDeSerializeParameter()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "XMLファイル|*.xml";
            if (ofd.ShowDialog() == false)
            {
                ConetLog.Assert(false, LogTypes.IOLink, "OKボタンが押されませんでした。");
                return true; //OKが押されなかった場合は Trueにしたい  Falseは、ProgramIsError扱いになる気がする。
            }

            object deSerializedItem = null;
            var errors = FileHelper.Deserialize<ObservableCollection<PropertyGridItemBase>>(ofd.FileName, ref deSerializedItem);

            // The current parameters are replaced only when deserialization produced an object.
            // Otherwise they are kept and the errors are logged.
            if (deSerializedItem != null)
            {
                this.Parameters.Clear();

                var items = (ObservableCollection<PropertyGridItemBase>)deSerializedItem;
                foreach (var item in items)
                {
                    // Cloning alone loses children after deserialization, so the whole subtree is
                    // cloned again. Button commands are then reattached, because delegates are not
                    // serialized.
                    var addItem = (PropertyGridItemBase)item.Clone();
                    //シリアライゼーションより、子要素がnullで保存されてしまうため、 ObservableCollection形式にかえるとともに、シリアライズで消えた子要素に
                    // ClonePropertyItemで直接子要素の参照を持たせます
                    addItem.Children = ClonePropertyGridItems(item.Children);
                    RestorePropertyGridItem(addItem);          //RestorePropertyItemsで、PropertyGridItemButtonのシリアライズしたButtonCommandを取得もしくは作成したりなどの処理を行う
                    this.Parameters.Add(addItem);
                }
                return true;
            }
            else
            {
                ConetLog.Assert(false, LogTypes.IOLink, $"デシリアライズエラーです：{errors.ToString()}");
                return false;
            }
        }
        #endregion

        #region ProsessData
        /// <summary>
        /// 入出力のプロセスデータを読み込む
        /// </summary>
        /// <returns></returns>
        public bool ReadProcessData()
        {
            // IOControl devices skip process data access entirely. The method still returns true
            // for them.
            if (this.deviceType != ConetEnums.DeviceTypes.IOControl)
            {
                // 入力データの読み出し
                ushort inlength = this.iodd.CurrentDescription.ProcessDataCollection.GetProcessDataInLength();
                if (inlength > 0)
                {
                    var command = new CPUBufferMemoryCommand
                    {
                        Code = EZSCommandBase.CommandCodeTypes.RD,
                        FirstWordNo = (uint)this.ReadIndexIn,
                        WordSize = (int)Math.Ceiling((decimal)inlength / 2),
                        XyTop = this.XyTop,
                    };

                    // A failed read keeps the last data and reports the failure.
                    if (!this.sendCommand(command))
                    {
                        return false;
                    }
                    this.processDataIn = command.Data;
                }

                // 出力データの読み出し
                ushort outlength = this.iodd.CurrentDescription.ProcessDataCollection.GetProcessDataOutLength();
                if (outlength > 0)
                {
                    var command = new CPUBufferMemoryCommand
                    {
                        Code = EZSCommandBase.CommandCodeTypes.RD,
                        FirstWordNo = (uint)this.ReadIndexOut,
                        WordSize = (int)Math.Ceiling((decimal)outlength / 2),
                        XyTop = this.XyTop,
                    };

                    if (!this.sendCommand(command))
                    {
                        return false;
                    }
                    this.processDataOut = command.Data;
                }
            }
            return true;
        }

        /// <summary>
        /// 入出力のプロセスデータを書き込む
        ///【注意】プロトコルに定められたFirstWordNoとLength以外はエラーを返すのでunkownフラグを確認する必要があります。
        /// </summary>
        /// <returns></returns>
        public bool WriteProcessData(byte[] data)
        {
            if (this.deviceType != ConetEnums.DeviceTypes.IOControl)
            {
                // 出力データの書き込み
                ushort outlength = this.iodd.CurrentDescription.ProcessDataCollection.GetProcessDataOutLength();
                if (outlength > 0)
                {
                    var command = new CPUBufferMemoryCommand
                    {
                        Code = EZSCommandBase.CommandCodeTypes.WD,
                        FirstWordNo = (uint)this.WriteIndexOut,
                        Data = data,
                        WordSize = (int)Math.Ceiling((decimal)data.Length / 2),
                    };
                    this.sendCommand(command);
                }
            }
            return true;
        }
        #endregion

        #region ISetting

        public bool ReadSettings()
        {
            throw new NotSupportedException();
        }

        public bool WriteSettings()
        {
            return SetDeviceParameter(this.Parameters);
        }

        public bool ReadBank(BankNumbers number)
        {
            throw new NotSupportedException();
        }

        public bool WriteBank(BankNumbers number)
        {
            throw new NotSupportedException();
        }

        public CopyStatus CanCopy()
        {
            return CopyStatus.Possibility;
        }

        public object Copy()
        {
            throw new NotSupportedException();
        }

        public PasteStatus CanPaste(object sourceObject)
        {
            IOLinkDevice sourceDevice = sourceObject as IOLinkDevice;
            if (sourceDevice == null)
                return PasteStatus.Impossible;
            if (sourceDevice.IODD == null || this.IODD == null)
                return PasteStatus.Impossible;

            // Pasting is allowed only between devices with the same vendor and device id in their
            // description files.
            if (IODD.CurrentDescription.DeviceIdentity.VendorId == sourceDevice.IODD.CurrentDescription.DeviceIdentity.VendorId
                && IODD.CurrentDescription.DeviceIdentity.DeviceId == sourceDevice.IODD.CurrentDescription.DeviceIdentity.DeviceId)
                return PasteStatus.Possibility;
            else
                return PasteStatus.Impossible;
        }

        public bool Paste(object sourceObject)
        {
            throw new NotSupportedException();
        }

        public bool SelectPaste(object sourceObject, List<Enum> pasteList)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region protected
        /// <summary>
        /// Communication errors for this device are reported as controller errors.
        /// </summary>
        public override string GetComErrorMessage()
        {
            return BelriNor.Properties.Resources.MsgComErrorController;
        }
        #endregion

        #region メソッド

        /// <summary>
        /// PropertyGridで使用できるPropertyGridConditionオブジェクトを生成する。
        /// </summary>
        /// <param name="ioddCondition"></param>
        /// <returns></returns>
        private static PropertyGridCondition CreatePropertyGridCondition(Condition_t ioddCondition)
        {
            if (ioddCondition == null)
            {
                return null;
            }
            //iddConditionからId作る必要あり。
            uint index = (uint)(ioddCondition.Variable?.Index ?? 0);
            uint subIndex = (uint)(ioddCondition.RecordItem?.Subindex ?? 0);
            // The id is the decimal index followed by the decimal subindex, for example index 64
            // and subindex 1 give "641". This must stay in the same form as GetPropertyGridId so
            // conditions find their items.
            string conditionId = index.ToString() + subIndex.ToString();
            return new PropertyGridCondition(conditionId, ioddCondition.Value);
        }

        /// <summary>
        /// PropertyGridItemsをもとにS-TRACEに書込み値を設定する。
        /// </summary>
        /// <param name="propertyGridItems"></param>
        /// <returns></returns>
        private bool SetDeviceParameter(ObservableCollection<PropertyGridItemBase> propertyGridItems)
        {
            foreach (var item in propertyGridItems)
            {
                // Only changed and enabled items are written. Children are still visited even when
                // their parent is unchanged or disabled.
                if (item.IsValueChanged && item.IsEnabled)
                {
                    try
                    {
                        //S-TRACEへパラメータをセットする。
                        var command = (IOLinkParameterCommand)new IOLinkParameterCommand
                        {
                            Port = this.Port,
                            Index = item.Identity.Index,
                            SubIndex = item.Identity.Subindex,
                            Code = EZSCommandBase.CommandCodeTypes.WD,
                            Data = GetParameterData(item),
                        };
                        // The first failed write stops all remaining items, including those in
                        // outer levels.
                        if (!this.sendCommand(command))
                        {
                            ConetLog.Print(LogLevels.Error, LogTypes.IOLink, string.Format("could not write {0}, Index={1}, Subindex={2}", item.Name, item.Identity.Index, item.Identity.Subindex), 2);
                            return false;
                        }
                        //変更検知のリセット: 書き込んだ項目は、次の書込みで送り直さない
                        item.ResetValueChanged();
                    }
                    catch (Exception)
                    {

                    }
                }
                // Recursion follows the menu tree, so nested items are written depth-first in
                // display order.
                if (item.Children != null && !SetDeviceParameter(item.Children))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 編集後の値を書込みデータにする。
        /// Numeric and enum items hold their raw value in the type chosen from the datatype's bit
        /// length; it goes out big-endian, the reverse of how the ISDU replies above are read.
        /// Bool and string items are put into bytes by the BitExtractors that read process data
        /// (a string in its own character order). Other items give no data.
        /// </summary>
        private static byte[] GetParameterData(PropertyGridItemBase item)
        {
            var extractor = item is PropertyGridItemBool ? new BitExtractorBoolean(0)
                : item is PropertyGridItemString ? new BitExtractorString(Math.Max(1, Encoding.UTF8.GetByteCount((string)item.DisplayValue)), 0, Encoding.UTF8) : (BitExtractorBase)null;
            if (extractor != null)
            {
                extractor.SetValue(item.DisplayValue);
                return extractor.Data;
            }

            // The numeric editor stores value / Gradient as a double, so the value is brought back
            // to the item's type first.
            var value = item.GetType().IsGenericType
                ? Convert.ChangeType(item.DisplayValue, item.GetType().GetGenericArguments()[0], System.Globalization.CultureInfo.InvariantCulture)
                : null;
            byte[] bytes;
            switch (value)
            {
                case sbyte v: bytes = new[] { (byte)v }; break;
                case byte v: bytes = new[] { v }; break;
                case short v: bytes = BitConverter.GetBytes(v); break;
                case ushort v: bytes = BitConverter.GetBytes(v); break;
                case int v: bytes = BitConverter.GetBytes(v); break;
                case uint v: bytes = BitConverter.GetBytes(v); break;
                case long v: bytes = BitConverter.GetBytes(v); break;
                case ulong v: bytes = BitConverter.GetBytes(v); break;
                case float v: bytes = BitConverter.GetBytes(v); break;
                default: bytes = new byte[0]; break;
            }
            return ByteHelper.Reverse(bytes, true);
        }

        /// <summary>
        /// 名前からボタンコマンドを復元する。
        /// </summary>
        /// <param name="propertyGridItem"></param>
        private void RestorePropertyGridItem(PropertyGridItemBase propertyGridItem)
        {
            // Button commands are restored at every depth, since buttons can sit inside menus.
            if (propertyGridItem is PropertyGridItemButton)
            {
                ((PropertyGridItemButton)propertyGridItem).ClickCommand = new SolveRex.ViewModel.DelegateCommand(ExecutePropGridItemButtonCommand);
            }
            if (propertyGridItem.Children != null)
            {
                foreach (var child in propertyGridItem.Children)
                {
                    this.RestorePropertyGridItem(child);
                }
            }
        }

        /// <summary>
        /// IODDから取得できるAbstractModelBase_tのリストから、PropertyGrid用のItemリストを作る。
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        private ObservableCollection<PropertyGridItemBase> CreatePropertyGridItems(List<AbstractModelBase_t> models)
        {
            var items = new ObservableCollection<PropertyGridItemBase>();

            foreach (var model in models)
            {
                PropertyGridItemBase item;
                // Any model with children becomes a menu, whatever its type. Only leaf models get
                // a typed editor and an Identity.
                if (model.Childs().Count > 0)
                {
                    //子要素を持っている　mebuModel、ArrayItemModel、RecordItemModel、ButtonModelの場合
                    string id = GetPropertyGridId(model);
                    item = new PropertyGridItemMenu(id, model.GetName(), "")
                    {
                        Children = this.CreatePropertyGridItems(model.Childs()),
                        Condition = model is MenuModel_t ? CreatePropertyGridCondition(((MenuModel_t)model).Condition)
                                        : (model is TopLevelMenuModel_t) ? CreatePropertyGridCondition(((TopLevelMenuModel_t)model).MenuModel.Condition)
                                        : null
                    };
                }
                else
                {
                    //子要素をもっていない Buttonか VariableModelの場合
                    string id = GetPropertyGridId(model);
                    switch (model)
                    {
                        case TopLevelMenuModel_t topmenuitem:
                        case MenuModel_t menuitem:
                            ConetLog.Assert(false, LogTypes.IOLink, "子要素がいないのに、TopLevelMenuModel_tやMenuModel_tが来るのはおかしい。IODDファイルを確認してください。");
                            item = new PropertyGridItemMenu(id, model.GetName(), "");
                            break;
                        case ButtonModel_t button:
                            item = new PropertyGridItemButton(id, button.GetName(), new SolveRex.ViewModel.DelegateCommand(ExecutePropGridItemButtonCommand), "");
                            break;
                        case VariableModel_t variableitem:
                        case RecordItemModel_t recorditem:
                        case ArrayItemModel_t arrayitem:
                            item = this.CategorizeParameterClassInDataType(id, (AbstractParameterBase_t)model);
                            break;
                        default:
                            ConetLog.Assert(false, LogTypes.IOLink, "上記以外の型は来ない想定。IODDファイルを確認してください。");
                            item = new PropertyGridItemString(id, model.GetName(), string.Empty, "");
                            break;
                    }
                    // Identity carries the index and subindex used by SetDeviceParameter. Menus
                    // get none.
                    var idt = GetPropertyGridIdentity(model);
                    item.Identity = idt;
                }

                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// Propertygriditem　配下を再帰的に全Cloneして返します
        /// </summary>
        /// <param name="propGridItems"></param>
        /// <returns></returns>
        private ObservableCollection<PropertyGridItemBase> ClonePropertyGridItems(ObservableCollection<PropertyGridItemBase> propGridItems)
        {
            if (propGridItems == null)
                return new ObservableCollection<PropertyGridItemBase>();

            ObservableCollection<PropertyGridItemBase> retItems = new ObservableCollection<PropertyGridItemBase>();
            foreach (PropertyGridItemBase item in propGridItems)
            {
                PropertyGridItemBase addItem = (PropertyGridItemBase)item.Clone();
                addItem.Children = ClonePropertyGridItems(item.Children);
                retItems.Add(addItem);
            }
            return retItems;
        }

        /// <summary>
        /// VariableModelItem、RecordItemModelItem、ArrayItemModelItemのDatatypeに応じてPropertyGridItemSomethingを生成する。
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private PropertyGridItemBase CategorizeParameterClassInDataType(string id, AbstractParameterBase_t model)
        {
            PropertyGridItemBase item;
            var dataType = model.GetDatatype();

            switch (dataType)
            {
                case TimeSpan_t timespanType:
                case Time_t timeType:
                case String_t stringType:
                case OctetString_t octetStringType:
                    item = new PropertyGridItemString(id, model.GetName(), model.GetValue(), "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                    break;
                case Float32_t floatType:
                case Integer_t integerType:
                case UInteger_t unsignedType:
                    // A combo box is used only when the datatype lists single values and no
                    // ranges. Any range, even alongside single values, gives a free numeric entry.
                    if (dataType.GetSingleValues().Count > 0 && dataType.GetValueRanges().Count == 0)
                    {
                        item = CreatePropertyGridEnumItem(id, model, dataType);
                    }
                    else
                    {
                        item = CreatePropertyGridNumericItem(id, model, dataType);
                    }
                    break;
                case Boolean_t booleanType:
                    var valueComboItems = new Dictionary<bool, string>();
                    foreach (SingleValue_t sv in booleanType.SingleValues)
                    {
                        if (sv.Name != null)
                        {
                            // Add throws if two named single values map to the same bool. Single
                            // values without a name are left out of the combo.
                            valueComboItems.Add(PropertyGridItemBool.StringValueToBool(sv.Value), sv.Name.Value);
                        }
                    }
                    item = new PropertyGridItemBool(id, model.GetName(), PropertyGridItemBool.StringValueToBool(model.GetValue()), valueComboItems, "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                    break;
                case Record_t recordType:
                case Array_t arrayType:
                    item = new PropertyGridItemString(id, model.GetName(), model.GetValue(), "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                    break;
                default:
                    ConetLog.Assert(false, LogTypes.IOLink, "上記以外のDataTypeは来ない想定。IODDファイルを確認してください。");
                    item = new PropertyGridItemString(id, model.GetName(), string.Empty, "");
                    break;
            }
            return item;
        }
        private PropertyGridItemBase CreatePropertyGridNumericItem(string id, AbstractParameterBase_t model, Datatype_t datatype)
        {
            int decimalPrecision = 0;
            string unit = (model as IDisplayFormat).GetUnit();
            DisplayFormat_t displayIt = (model as IDisplayFormat).GetDisplayFormat();
            if (displayIt != null)
            {
                decimalPrecision = displayIt.DecimalPrecision;
            }

            decimal gradient = (model as IDisplayFormat).GetGradient();

            if (datatype is Integer_t)
            {
                int bitLength = ((Integer_t)datatype).BitLength;
                // Bit length selects the smallest CLR type that holds it. For example, a 12-bit
                // integer becomes short and a 20-bit one becomes int.
                if (bitLength >= 1 && bitLength <= 8)
                {
                    // When the current value does not parse, value stays 0 and the item shows 0.
                    sbyte.TryParse(model.GetValue(), out var value);
                    sbyte[] limits = { sbyte.MinValue, sbyte.MaxValue };
                    this.GetNumericItemLimits(datatype, ref limits);
                    return new PropertyGridItemNumeric<sbyte>(id, model.GetName(), value, unit, decimalPrecision, (double)gradient, limits, "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                }
                else if (bitLength >= 9 && bitLength <= 16)
                {
                    short.TryParse(model.GetValue(), out var value);
                    short[] limits = { short.MinValue, short.MaxValue };
                    this.GetNumericItemLimits(datatype, ref limits);
                    return new PropertyGridItemNumeric<short>(id, model.GetName(), value, unit, decimalPrecision, (double)gradient, limits, "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                }
                else if (bitLength >= 17 && bitLength <= 32)
                {
                    int.TryParse(model.GetValue(), out var value);
                    int[] limits = { int.MinValue, int.MaxValue };
                    this.GetNumericItemLimits(datatype, ref limits);
                    return new PropertyGridItemNumeric<int>(id, model.GetName(), value, unit, decimalPrecision, (double)gradient, limits, "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                }
                else if (bitLength >= 13 && bitLength <= 64)
                {
                    long.TryParse(model.GetValue(), out var value);
                    long[] limits = { long.MinValue, long.MaxValue };
                    this.GetNumericItemLimits(datatype, ref limits);
                    return new PropertyGridItemNumeric<long>(id, model.GetName(), value, unit, decimalPrecision, (double)gradient, limits, "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                }
            }
            else if (datatype is UInteger_t)
            {
                int bitLength = ((UInteger_t)datatype).BitLength;
                if (bitLength >= 1 && bitLength <= 8)
                {
                    byte.TryParse(model.GetValue(), out var value);
                    byte[] limits = { byte.MinValue, byte.MaxValue };
                    this.GetNumericItemLimits(datatype, ref limits);
                    return new PropertyGridItemNumeric<byte>(id, model.GetName(), value, unit, decimalPrecision, (double)gradient, limits, "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                }
                else if (bitLength >= 9 && bitLength <= 16)
                {
                    ushort.TryParse(model.GetValue(), out var value);
                    ushort[] limits = { ushort.MinValue, ushort.MaxValue };
                    this.GetNumericItemLimits(datatype, ref limits);
                    return new PropertyGridItemNumeric<ushort>(id, model.GetName(), value, unit, decimalPrecision, (double)gradient, limits, "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                }
                else if (bitLength >= 17 && bitLength <= 32)
                {
                    uint.TryParse(model.GetValue(), out var value);
                    uint[] limits = { uint.MinValue, uint.MaxValue };
                    this.GetNumericItemLimits(datatype, ref limits);
                    return new PropertyGridItemNumeric<uint>(id, model.GetName(), value, unit, decimalPrecision, (double)gradient, limits, "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                }
                else if (bitLength >= 13 && bitLength <= 64)
                {
                    ulong.TryParse(model.GetValue(), out var value);
                    ulong[] limits = { ulong.MinValue, ulong.MaxValue };
                    this.GetNumericItemLimits(datatype, ref limits);
                    return new PropertyGridItemNumeric<ulong>(id, model.GetName(), value, unit, decimalPrecision, (double)gradient, limits, "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                }
            }
            else if (datatype is Float32_t)
            {
                float.TryParse(model.GetValue(), out var value);
                float[] limits = { float.MinValue, float.MaxValue };
                this.GetNumericItemLimits(datatype, ref limits);
                return new PropertyGridItemNumeric<float>(id, model.GetName(), value, unit, decimalPrecision, (double)gradient, limits, "")
                {
                    IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                };
            }
            ConetLog.Assert(false, LogTypes.IOLink, "上記以外は来ないはず・・・もし来たら検討が必要");
            return new PropertyGridItemString(id, model.GetName(), model.GetValue(), "");
        }

        /// <summary>
        /// DatatypeのValueRangesからPropertyGridItemNumericのコンストラクタのlimitsを生成する。
        /// DatatypeのValueRangesにUpperValueが設定されていなくても、Lowervalueが有効であれば採用する
        /// DatatypeとUpperValueが両方が設定されていない限りdefaultのlimitを返す。
        /// </summary>
        /// <param name="datatype"></param>
        /// <param name="limits"></param>
        private void GetNumericItemLimits<T>(Datatype_t datatype, ref T[] limits)
        {
            // limits must hold exactly lower and upper. A wrong-sized array is replaced, and
            // because it is passed by ref the caller sees the new array.
            if (limits.Length != 2)
            {
                ConetLog.Assert(false, LogTypes.IOLink, "limitsの要素数は、2つ必要です。");
                limits = new T[2];
            }

            var valueRanges = datatype.GetValueRanges();
            //ValueRangesが空やnullの場合は、limitsはそのまま返す。strtingの型とか。
            if (valueRanges != null && valueRanges.Count > 0)
            {
                T lowerLimit = default(T);
                T upperLimit = default(T);

                // The first range seeds both limits. Later ranges only widen them, so the result
                // is the overall span of all ranges. For example, ranges 0..10 and 20..30 give
                // limits 0..30.
                AldaTia.Utilities.Helpers.ConvertHelper.TryParse(valueRanges[0].LowerValue, ref lowerLimit);
                AldaTia.Utilities.Helpers.ConvertHelper.TryParse(valueRanges[0].UpperValue, ref upperLimit);
                limits[0] = lowerLimit;
                limits[1] = upperLimit;

                //要素0以降について、下限か上限のほうが、limisのような[0] [1]の制限ならば、置き換える。
                for (int i = 1; i < valueRanges.Count; i++)
                {
                    AldaTia.Utilities.Helpers.ConvertHelper.TryParse(valueRanges[i].LowerValue, ref lowerLimit);
                    if (Comparer<T>.Default.Compare(lowerLimit, limits[0]) < 0)
                    {
                        limits[0] = lowerLimit;
                    }
                    AldaTia.Utilities.Helpers.ConvertHelper.TryParse(valueRanges[i].UpperValue, ref upperLimit);
                    if (Comparer<T>.Default.Compare(upperLimit, limits[1]) > 0)
                    {
                        limits[1] = upperLimit;
                    }
                }
            }
        }

        private PropertyGridItemBase CreatePropertyGridEnumItem(string id, AbstractParameterBase_t model, Datatype_t datatype)
        {
            if (datatype is Integer_t)
            {
                int bitLength = ((Integer_t)datatype).BitLength;
                if (bitLength >= 1 && bitLength <= 8)
                {
                    var comboItems = new List<PropertyGridItemEnum<sbyte>.TComboBoxItem>();
                    foreach (SingleValue_t singleValue in ((Integer_t)datatype).SingleValues)
                    {
                        string name = string.Empty;
                        if (singleValue.Name != null)
                        {
                            name = singleValue.Name.Value;
                        }
                        // Single values are parsed with Parse, so a value that does not fit the
                        // chosen type throws here. The current value uses TryParse and falls back
                        // to 0.
                        comboItems.Add(new PropertyGridItemEnum<sbyte>.TComboBoxItem(name, sbyte.Parse(singleValue.Value)));
                    }
                    sbyte.TryParse(model.GetValue(), out var value);
                    return new PropertyGridItemEnum<sbyte>(id, model.GetName(), value, comboItems, "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                }
                else if (bitLength >= 9 && bitLength <= 16)
                {
                    var comboItems = new List<PropertyGridItemEnum<short>.TComboBoxItem>();
                    foreach (SingleValue_t singleValue in ((Integer_t)datatype).SingleValues)
                    {
                        string name = string.Empty;
                        if (singleValue.Name != null)
                        {
                            name = singleValue.Name.Value;
                        }
                        comboItems.Add(new PropertyGridItemEnum<short>.TComboBoxItem(name, short.Parse(singleValue.Value)));
                    }
                    short.TryParse(model.GetValue(), out var value);
                    return new PropertyGridItemEnum<short>(id, model.GetName(), value, comboItems, "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                }
                else if (bitLength >= 17 && bitLength <= 32)
                {
                    var comboItems = new List<PropertyGridItemEnum<int>.TComboBoxItem>();
                    foreach (SingleValue_t singleValue in ((Integer_t)datatype).SingleValues)
                    {
                        string name = string.Empty;
                        if (singleValue.Name != null)
                        {
                            name = singleValue.Name.Value;
                        }
                        comboItems.Add(new PropertyGridItemEnum<int>.TComboBoxItem(name, int.Parse(singleValue.Value)));
                    }
                    int.TryParse(model.GetValue(), out var value);
                    return new PropertyGridItemEnum<int>(id, model.GetName(), value, comboItems, "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                }
                else if (bitLength >= 13 && bitLength <= 64)
                {
                    var comboItems = new List<PropertyGridItemEnum<long>.TComboBoxItem>();
                    foreach (SingleValue_t singleValue in ((Integer_t)datatype).SingleValues)
                    {
                        string name = string.Empty;
                        if (singleValue.Name != null)
                        {
                            name = singleValue.Name.Value;
                        }
                        comboItems.Add(new PropertyGridItemEnum<long>.TComboBoxItem(name, long.Parse(singleValue.Value)));
                    }
                    long.TryParse(model.GetValue(), out var value);
                    return new PropertyGridItemEnum<long>(id, model.GetName(), value, comboItems, "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                }
            }
            else if (datatype is UInteger_t)
            {
                int bitLength = ((UInteger_t)datatype).BitLength;
                if (bitLength >= 1 && bitLength <= 8)
                {
                    var comboItems = new List<PropertyGridItemEnum<byte>.TComboBoxItem>();
                    foreach (SingleValue_t singleValue in ((UInteger_t)datatype).SingleValues)
                    {
                        string name = string.Empty;
                        if (singleValue.Name != null)
                        {
                            name = singleValue.Name.Value;
                        }
                        comboItems.Add(new PropertyGridItemEnum<byte>.TComboBoxItem(name, byte.Parse(singleValue.Value)));
                    }
                    byte.TryParse(model.GetValue(), out var value);
                    return new PropertyGridItemEnum<byte>(id, model.GetName(), value, comboItems, "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                }
                else if (bitLength >= 9 && bitLength <= 16)
                {
                    var comboItems = new List<PropertyGridItemEnum<ushort>.TComboBoxItem>();
                    foreach (SingleValue_t singleValue in ((UInteger_t)datatype).SingleValues)
                    {
                        string name = string.Empty;
                        if (singleValue.Name != null)
                        {
                            name = singleValue.Name.Value;
                        }
                        comboItems.Add(new PropertyGridItemEnum<ushort>.TComboBoxItem(name, ushort.Parse(singleValue.Value)));
                    }
                    ushort.TryParse(model.GetValue(), out var value);
                    return new PropertyGridItemEnum<ushort>(id, model.GetName(), value, comboItems, "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                }
                else if (bitLength >= 17 && bitLength <= 32)
                {
                    var comboItems = new List<PropertyGridItemEnum<uint>.TComboBoxItem>();
                    foreach (SingleValue_t singleValue in ((UInteger_t)datatype).SingleValues)
                    {
                        string name = string.Empty;
                        if (singleValue.Name != null)
                        {
                            name = singleValue.Name.Value;
                        }
                        comboItems.Add(new PropertyGridItemEnum<uint>.TComboBoxItem(name, uint.Parse(singleValue.Value)));
                    }
                    uint.TryParse(model.GetValue(), out var value);
                    return new PropertyGridItemEnum<uint>(id, model.GetName(), value, comboItems, "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                }
                else if (bitLength >= 13 && bitLength <= 64)
                {
                    var comboItems = new List<PropertyGridItemEnum<ulong>.TComboBoxItem>();
                    foreach (SingleValue_t singleValue in ((UInteger_t)datatype).SingleValues)
                    {
                        string name = string.Empty;
                        if (singleValue.Name != null)
                        {
                            name = singleValue.Name.Value;
                        }
                        comboItems.Add(new PropertyGridItemEnum<ulong>.TComboBoxItem(name, ulong.Parse(singleValue.Value)));
                    }
                    ulong.TryParse(model.GetValue(), out var value);
                    return new PropertyGridItemEnum<ulong>(id, model.GetName(), value, comboItems, "")
                    {
                        IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                    };
                }
            }
            else if (datatype is Float32_t)
            {
                var comboItems = new List<PropertyGridItemEnum<float>.TComboBoxItem>();
                foreach (SingleValue_t singleValue in ((Float32_t)datatype).SingleValues)
                {
                    string name = string.Empty;
                    if (singleValue.Name != null)
                    {
                        name = singleValue.Name.Value;
                    }
                    comboItems.Add(new PropertyGridItemEnum<float>.TComboBoxItem(name, float.Parse(singleValue.Value)));
                }
                float.TryParse(model.GetValue(), out var value);
                return new PropertyGridItemEnum<float>(id, model.GetName(), value, comboItems, "")
                {
                    IsEnabled = (model as AbstractParameterBase_t).CanWrite(),
                };
            }
            ConetLog.Assert(false, LogTypes.IOLink, "上記以外は来ないはず・・・もし来たら検討が必要");
            return new PropertyGridItemString(id, model.GetName(), model.GetValue(), "");
        }

        /// <summary>
        /// IODDから取得できるModelから、UniqueなIDを作る
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private string GetPropertyGridId(AbstractModelBase_t model)
        {
            switch (model)
            {
                case ButtonModel_t button:
                    return button.Index.ToString() + button.Subindex.ToString();
                case VariableModel_t variableitem:
                    return variableitem.Index.ToString() + variableitem.Subindex.ToString();
                case RecordItemModel_t recorditem:
                    return recorditem.Index.ToString() + recorditem.Subindex.ToString();
                case ArrayItemModel_t arrayitem:
                    return arrayitem.Index.ToString() + arrayitem.Subindex.ToString();
                case TopLevelMenuModel_t topmenuitem:
                case MenuModel_t menuitem:
                    // Menus have no index, so their id is empty. Several menus can therefore share
                    // the same id.
                    return string.Empty;
                default:
                    ConetLog.Assert(false, LogTypes.IOLink, "上記以外の型は来ない想定。IODDファイルを確認してください。");
                    return string.Empty;
            }
        }

        /// <summary>
        /// IODDから取得できる
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private IOLinkIdentity GetPropertyGridIdentity(AbstractModelBase_t model)
        {
            switch (model)
            {
                case ButtonModel_t button:
                    return new IOLinkIdentity(button.GetName(), button.Index, button.Subindex, false);
                case VariableModel_t variableitem:
                    return new IOLinkIdentity(variableitem.GetName(), variableitem.Index, variableitem.Subindex, false);
                case RecordItemModel_t recorditem:
                    return new IOLinkIdentity(recorditem.GetName(), recorditem.Index, recorditem.Subindex, false);
                case ArrayItemModel_t arrayitem:
                    return new IOLinkIdentity(arrayitem.GetName(), arrayitem.Index, arrayitem.Subindex, false);
                case TopLevelMenuModel_t topmenuitem:
                case MenuModel_t menuitem:
                    return null;
                default:
                    ConetLog.Assert(false, LogTypes.IOLink, "上記以外の型は来ない想定。IODDファイルを確認してください。");
                    return null;
            }
        }

        /// <summary>
        /// Parameterのボタンがクリックされた時に実行されるメソッド
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecutePropGridItemButtonCommand(object parameter)
        {
            // Button clicks only show a message naming the button. No parameter is sent to the
            // device.
            if (parameter is PropertyGridItemButton)
            {
                ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog($"{((PropertyGridItemButton)parameter).Name}がクリックされました。", SolveRex.MessageDialog.MessageTypes.Information);
            }
            else
            {
                ConetLog.Assert(false, LogTypes.IOLink, "ボタンタイプ以外のアイテムは来ない想定です。");
            }
        }

        private string GetProcessDataText(Datatype_t dataType, ushort offset)
        {
            // offset is a bit offset into the process data. Datatypes not handled below leave
            // extractor null and yield an empty string.
            BitExtractorBase extractor = null;

            if (dataType is Boolean_t booleanType)
            {
                extractor = new BitExtractorBoolean(offset);
            }
            else if (dataType is Integer_t integerType)
            {
                if (integerType.BitLength <= 8)
                {
                    extractor = new BitExtractorInteger8(integerType.BitLength, offset);
                }
                else if (integerType.BitLength <= 16)
                {
                    extractor = new BitExtractorInteger16(integerType.BitLength, offset);
                }
                else if (integerType.BitLength <= 32)
                {
                    extractor = new BitExtractorInteger32(integerType.BitLength, offset);
                }
                else
                {
                    extractor = new BitExtractorInteger64(integerType.BitLength, offset);
                }
            }
            else if (dataType is UInteger_t uintegerType)
            {
                if (uintegerType.BitLength <= 8)
                {
                    extractor = new BitExtractorUInteger8(uintegerType.BitLength, offset);
                }
                else if (uintegerType.BitLength <= 16)
                {
                    extractor = new BitExtractorUInteger16(uintegerType.BitLength, offset);
                }
                else if (uintegerType.BitLength <= 32)
                {
                    extractor = new BitExtractorUInteger32(uintegerType.BitLength, offset);
                }
                else
                {
                    extractor = new BitExtractorUInteger64(uintegerType.BitLength, offset);
                }
            }
            else if (dataType is Float32_t floatType)
            {
                extractor = new BitExtractorFloat32(offset);
            }
            else if (dataType is String_t stringType)
            {
                extractor = new BitExtractorString(stringType.FixedLength, offset, Encoding.UTF8);
            }
            else if (dataType is Time_t timeType)
            {
                extractor = new BitExtractorTime(offset);
            }
            else if (dataType is TimeSpan_t)
            {
                extractor = new BitExtractorTimeSpan(offset);
            }
            else if (dataType is OctetString_t octetStringType)
            {
                extractor = new BitExtractorOctetString(octetStringType.FixedLength, offset);
            }

            if (extractor != null)
            {
                // The extractor reads from a reversed copy of the last input buffer, the same
                // order ReadErrorAndAlarm uses.
                extractor.Data = AldaTia.Utilities.Helpers.ByteHelper.Reverse(this.processDataIn, true);
                string valueString = string.Empty;
                if (dataType is Boolean_t)
                {
                    // Booleans are lowered to "true" or "false" so the string comparison with
                    // single value entries below can match.
                    valueString = extractor.GetValue<object>().ToString().ToLower();
                }
                else
                {
                    valueString = extractor.GetValue<object>().ToString();
                }

                // SingleValues があれば Name を取得
                var singleValues = dataType.GetSingleValues();
                if (singleValues != null)
                {
                    foreach (var sv in singleValues)
                    {
                        // Matching is by exact string, so a single value written in another number
                        // format does not match and the raw value is shown.
                        if (sv.Value == valueString)
                        {
                            return sv.Name.Value;
                        }
                    }
                    return valueString;
                }
                return valueString;
            }
            return string.Empty;
        }
        #endregion
    }
}
