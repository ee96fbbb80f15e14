/*
 * Models one HG unit and its chain of controllers for the device tree. A unit is built from a live
 * device, which picks a serial or Modbus driver by connection type and protocol; from a catalog
 * product, which stays offline with no driver; or by deserialization, which rebuilds Id, image,
 * connection type and child wiring. UpdateUnit asks the unit how many controllers it has and
 * creates an HGController child for each, handing them this unit's SendCommand so their traffic
 * shares one lock, one controller-switch cache and one connection state. Tree and monitoring reads
 * fan out to the children, and most stop at the first failure.
 */
using CommonUI.UserControls.DeviceTree;
using Solriro.Models;
using static Solriro.Types.ConetEnums;
using BelriNor.Drivers.HGT;
using BelriNor.Drivers.HGT.Command;
using BelriNor.Model.Managers;
using BelriNor.Utilities.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;

namespace BelriNor.Model
{
    /// <summary>
    /// Hg本体のModelクラス
    /// flashにシリアルナンバー情報があるものは、ProductInfoも取れている。
    /// flashにシリアルナンバー情報がないものは、ConetDeviceのProductInfoが使われる。
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class HGUnit : ConetDevice, IDeviceTreeItem, IMonitor, IMaintenance
    {
        /// <summary>
        /// ひげコン・USBのプロダクトID
        /// </summary>
        private const int UsbProductId = 0x020200;

        /// <summary>
        /// ひげコン・RS485のプロダクトID
        /// </summary>
        private const int RS485ProductId = 0x020300;

        /// <summary>
        /// 通信クラス
        /// </summary>
        private readonly BelriNor.Drivers.HGT.IHGComm comm;

        /// <summary>
        /// 接続方式
        /// </summary>
        public ConnectionTypes ConnectionType { get; private set; } = ConnectionTypes.Unknown;


        /// <summary>
        /// 子供はController
        /// </summary>
        [DataMember]
        public List<HGController> Children_ { get; private set; } = new List<HGController>();

        #region カタログDTT用プロパティ
        [DataMember]
        public HGCatalog Catalog { get; protected set; }

        /// <summary>
        /// ラベル
        /// </summary>
        [DataMember(Name = "Label")]
        public string OldLabel { get; protected set; } = string.Empty;

        /// <summary>
        /// シリアル番号
        /// </summary>
        [DataMember(Name = "SerialNo")]
        public string OldSerialNo { get; protected set; } = "-";

        #endregion

        /// <summary>
        /// 計測値取得対象の機器一覧
        /// </summary>
        public List<HGController> MonitorControllers { get; } = new List<HGController>();

        /// <summary>
        /// Online construction from a detected device. The Id is the device's code string, so the
        /// label stored in the application settings under that Id is picked up again each time the
        /// same device connects.
        /// </summary>
        public HGUnit(Device device) : base(device)
        {
            Id = device.DeviceId.DeviceCodeString;
            Label = AppSettings.Instance.GetLabel(Id);
            IsEnabled = true;

            // The thumbnail bitmap is built through the application dispatcher, because a WPF
            // BitmapImage belongs to the thread that creates it and this constructor may run off
            // the UI thread. This needs the base constructor to have found ProductInfo.
            Application.Current.Dispatcher.Invoke(() =>
            {
                DeviceImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri(System.IO.Path.Combine(AppPath.Instance.PortalCachePath, ProductInfo.Thumbnail)));
            });

            // When the product key is missing from the mapping, TryGetValue leaves connectionType
            // at the default value of ConnectionTypes, and that value is still assigned below.
            if (!AppManager.ConnectionTypeMapping.TryGetValue(ProductInfo.Key, out var connectionType))
            {
                AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.ERROR, AldaTia.Logs.LogTypes.ERROR, "Productが取れていて、ここで非対応と判断されるのは、設計上ありえない。");
            }

            ConnectionType = connectionType;
            switch (ConnectionType)
            {
                case ConnectionTypes.Rs485:
                    // RS485 units talk through the serial-port driver; the serial number is read
                    // from bytes 4 to 11 of the device code as eight ASCII characters.
                    comm = new Drivers.HGT.HgSerialPort(DeviceInfo.ConnectionInfo.SerialOptions);
                    try
                    {
                        SerialNo = System.Text.Encoding.ASCII.GetString(device.DeviceId.DeviceCode, 4, 8);
                    }
                    catch
                    {
                        // Reached for example when the device code is null or shorter than 12
                        // bytes, since GetString then throws; the serial number becomes a
                        // 32-character random hex string instead.
                        AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.ERROR, AldaTia.Logs.LogTypes.ERROR, "シリアルナンバーが不正です。暫定的にGUIDをセットします。正しい値を本体に設定してください。");
                        //正しいシリアルナンバーがセットされていないということはありえるので、クラッシュさせない。
                        //メインモデルコードも、従属モデルコードも取れない。
                        SerialNo = GetUniqueId();
                    }                    
                    break;
                case ConnectionTypes.Usb:
                    // USB units pick the driver by protocol type; a protocol other than the three
                    // listed leaves comm unset.
                    if (DeviceInfo.ConnectionInfo.SerialOptions.ProtocolType == ProtocolTypes.Tp1_Lt)
                    {
                        // 内蔵USBのコマンドはRS485の物と等価
                        comm = new Drivers.HGT.HgSerialPort(DeviceInfo.ConnectionInfo.SerialOptions);
                    }
                    else if (DeviceInfo.ConnectionInfo.SerialOptions.ProtocolType == ProtocolTypes.ModbusRTU)
                    {
                        comm = new HGModbusRtuComm(DeviceInfo.ConnectionInfo.SerialOptions);
                    }
                    else if (DeviceInfo.ConnectionInfo.SerialOptions.ProtocolType == ProtocolTypes.ModbusASCII)
                    {
                        comm = new HGModbusAsciiComm(DeviceInfo.ConnectionInfo.SerialOptions);
                    }
                    break;
                // Other connection types get no driver and no serial number, so SerialNo keeps the
                // base default.
                default:
                    AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.ERROR, AldaTia.Logs.LogTypes.ERROR, "対応していない機器です。シリアルNoは振りません。");
                    break;
            }
            // The shared connection record is marked Connected whichever branch ran above.
            DeviceInfo.ConnectionInfo.ConnectionState = ConnectionStatus.Connected;

        }

        /// <summary>
        /// カタログから作るシステムの場合こっちを使う。
        /// </summary>
        /// <param name="productInfo"></param>
        public HGUnit(Product productInfo) : base(productInfo)
        {
            // Catalog construction: there is no device record, so the unit is offline and has no
            // driver; the Id is random rather than tied to a device code, and the label starts
            // empty.
            Id = GetUniqueId();
            Label = string.Empty;
            Application.Current.Dispatcher.Invoke(() =>
            {
                DeviceImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri(System.IO.Path.Combine(AppPath.Instance.PortalCachePath, ProductInfo.Thumbnail)));
            });
            if (!AppManager.ConnectionTypeMapping.TryGetValue(ProductInfo.Key, out var connectionType))
            {
                AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.ERROR, AldaTia.Logs.LogTypes.ERROR, "対応していない機器です。");
            }
            ConnectionType = connectionType;
            IsEnabled = true;

        }
        /// <summary>
        /// 通信クラスを指定して作る場合。
        /// </summary>
        public HGUnit(Device device, BelriNor.Drivers.HGT.IHGComm serialComm) : base(device)
        {
            // Only the driver is set here; Id, label, image and ConnectionType are left as the
            // base constructor and the property initializers leave them.
            comm = serialComm;
        }

        /// <summary>
        /// デシリアライズで復帰したときの読み込み完了事象ハンドラ
        /// </summary>
        /// <param name="sc"></param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext sc)
        {
            // Id is not a data member, so a fresh random Id is generated on every load and the
            // same saved unit gets a different Id each time.
            Id = GetUniqueId();
            if (ProductInfo != null)
            {
                DeviceImage = new System.Windows.Media.Imaging.BitmapImage(
                      new Uri(System.IO.Path.Combine(AppPath.Instance.PortalCachePath, ProductInfo.Thumbnail)));
                if (!AppManager.ConnectionTypeMapping.TryGetValue(ProductInfo.Key, out var connectionType))
                {
                    AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.ERROR, AldaTia.Logs.LogTypes.ERROR, "Productが取れていて、ここで非対応と判断されるのは、設計上ありえない。");
                }
                ConnectionType = connectionType;
                // Only when a product was loaded are the children rewired: each gets the
                // controller numbered 0 as its parent and this unit's connection type.
                Children_.ForEach(HandOnToController);
            }
        }

        #region IDeviceTreeItemのポリモーフィック型へアクセッサ

        /// <summary>
        /// シーケンス番号を取得
        /// </summary>
        public int SequenceNo => 0;

        /// <summary>
        /// クリッピング状態を取得・設定します。
        /// </summary>
        public bool IsClipping { get; set; }

        /// <summary>
        /// 警告数
        /// </summary>
        public int WarningCount { get; }

        /// <summary>
        /// エラー数
        /// </summary>
        public int ErrorCount { get; }

        /// <summary>
        /// IDeviceTreeItemのDeviceTreeItemType値を取得
        /// </summary>
        public DeviceTreeItemTypes DeviceTreeItemTypes => DeviceTreeItemTypes.Unit;

        /// <summary>
        /// ツリー上で下位のアイテムがあるかどうか。
        /// </summary>
        public bool HasChildrenItem { get { return Children_.Count > 0; } }

        /// <summary>
        /// 型番
        /// </summary>
        public string ModelName { get { return ProductInfo.Name; } }
        
        /// <summary>
        /// 接続状態
        /// </summary>
        public ConnectionStatus ConnectionState
        {
            // Offline units always report Disconnected; online ones report the state stored in the
            // shared connection record.
            get
            {
                if (!IsOnline)
                {
                    return ConnectionStatus.Disconnected;
                }
                return DeviceInfo.ConnectionInfo.ConnectionState;
            }
            set
            {
                // Setting is ignored while offline. Online, the value is written to the shared
                // record, announced, and pushed to every child controller.
                if (IsOnline)
                {
                    DeviceInfo.ConnectionInfo.ConnectionState = value;
                    OnPropertyChanged(() => ConnectionState);
                    Children_.ForEach((HGController controller) =>
                    {
                        controller.ConnectionState = value;
                    });
                }
            }
        }

        /// <summary>
        /// オブジェクトのアクティブ状態を示す値を取得・設定します。
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Starts expanded; setting it also tells each child whether its tree parent is expanded.
        /// </summary>
        private bool isExpanded = true;
        /// <summary>
        /// 展開状態
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                isExpanded = value;
                foreach (var tObj in Children_)
                {
                    tObj.IsTreeParentExpanded = value;
                }
                OnPropertyChanged(() => IsExpanded);
            }
        }
        bool isSelected = false;

        /// <summary>
        /// 選択状態
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                OnPropertyChanged(() => IsSelected);
                // Goes through the Children copy rather than Children_; the order is reversed
                // there, which does not matter for this broadcast.
                Children.ForEach((IDeviceTreeItem childItem) => { childItem.IsParentSelected = value; });
            }
        }


        ///<summary>
        /// ツリー上で自分の親グループの一番下のアイテムかどうか。
        ///</summary>
        public bool IsLastItem { get; set; }

        /// <summary>
        /// 親がセレクテッドアイテムかどうか
        /// </summary>
        public bool IsParentSelected { get; set; }

        /// <summary>
        /// マスターフラグを取得・設定します。
        /// </summary>
        public bool IsMaster { get; }

        /// <summary>
        /// DisplayState値を取得。
        /// </summary>
        public DisplayStates DisplayState { get; }

        /// <summary>
        /// 表示状態のTextBlockに直接バインドしたい文字列を取得。
        /// </summary>
        public string DisplayStateText { get; }


        /// <summary>
        /// 動作アプリを表すTextBlockに直接バインドしたい文字列を取得。
        /// </summary>
        public string OperationAppText { get; }


        /// <summary>
        /// 計測値を表すTextBlockに直接バインドしたい文字列を取得。
        /// </summary>
        public string MeasuredValueText { get; }

        /// <summary>
        /// The unit has no detail text of its own, so this is always empty.
        /// </summary>
        public string MeasuredValueDetailText { get => string.Empty; }


        /// <summary>
        /// IoTのデータ収集モードを取得。
        /// </summary>
        public IoTFlagTypes IoTFlagType { get; }


        /// <summary>
        /// ヘッド種名を表すTextBlockに直接バインドしたい文字列を取得。
        /// </summary>
        public string HeadTypeText { get; }

        /// <summary>
        /// 機器追加ボタンを押せるかどうかを表すフラグを取得
        /// </summary>
        public bool IsAddDeviceButtonEnabled { get { return !IsOnline; } }

        /// <summary>
        /// オブジェクトが所有しているItem一覧を取得。
        /// </summary>
        public List<IDeviceTreeItem> Children
        {
            get
            {
                // Builds a new list on every read, in reverse insertion order, so controllers
                // added as 0, 1, 2 are listed as 2, 1, 0; changes to the returned list do not
                // reach Children_.
                return Children_.Cast<IDeviceTreeItem>().Reverse().ToList();  // cast　型に依存しない汎用性がある。
            }
        }

        /// <summary>
        /// Default is Visible, the zero value of the Visibility enum.
        /// </summary>
        private Visibility visibility;
        /// <summary>
        /// マーカーなどを処理する場合に見えなくするのに使う。
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return visibility;
            }
            set
            {
                visibility = value;
                OnPropertyChanged(() => Visibility);
            }
        }
        public bool IsLabelError { get; set; }

        #endregion

        /// <summary>
        /// IDeviceTreeItemのDeviceTreeDeviceTypes値を取得
        /// </summary>
        public DeviceTreeDeviceTypes DeviceTreeDeviceTypes => DeviceTreeDeviceTypes.Hg;

        /// <summary>
        /// HGUnitで持っている設定情報のコピー
        /// </summary>
        /// <param name="dstUnit">コピー先</param>
        /// <returns>trueなら成功</returns>
        public bool Copy(HGUnit dstUnit)
        {
            // Only the label is copied; it goes through WriteLabel, so the target's stored label
            // is updated under the target's own Id.
            dstUnit.WriteLabel(Label);
            return true;
        }

        /// <summary>
        /// ラベルを書き込み
        /// </summary>
        /// <param name="label">新しいラベル</param>
        /// <returns>trueなら成功</returns>
        public bool WriteLabel(string label)
        {
            // Nothing is raised or stored when the label is unchanged; otherwise the new label is
            // saved in the application settings keyed by this unit's Id. Always returns true.
            if (Label != label)
            {
                Label = label;
                OnPropertyChanged(() => Label);
                AppSettings.Instance.SetLabel(Id, Label);
            }
            return true;
        }

        /// <summary>
        /// 本体と接続されているコントローラーの情報を更新する。
        /// </summary>
        /// <returns></returns>
        public bool UpdateUnit()
        {
            // コントローラー数 = 接続数 - 1
            int controllerCount;
            // The connection count is read with controller number 0. The unit itself counts as one
            // connection, so a count of 4 yields controllers 0 to 2, and a count of 0 or 1 yields
            // none.
            var comConnectionCount = new ComConnectionCount()
            {
                Code = CommandBase.CommandCodeTypes.RD,
                TargetControllerNo = 0
            };
            if (!SendCommand(comConnectionCount))
            {
                return false;
            }
            controllerCount = comConnectionCount.ConnectionCount - 1;


            //RS485の場合はここでバージョンを取得する。
            if (ConnectionType == ConnectionTypes.Rs485)
            {
                // Target -1 makes SendCommand skip the controller switch, so the version is read
                // from the unit rather than from one controller. Over USB the version is left as
                // it was.
                var cmdLoopVersion = new ComUnitVersion()
                {
                    Code = CommandBase.CommandCodeTypes.RD,
                    TargetControllerNo = -1
                };
                if (!SendCommand(cmdLoopVersion))
                {
                    return false;
                }
                Version = cmdLoopVersion.Version;
            }


            // Any failed command from here on returns false at once; controllers already added in
            // earlier turns stay in Children_.
            for (int conCount = 0; conCount < controllerCount; conCount++)
            {
                Int32 modelCode = 0;
                // For cloud connections no model code is read; by the pattern below, turns 0, 1,
                // 2, 3 get 512, 255, 513, 255.
                if (DeviceInfo.ConnectionInfo.Type.HasFlag(ConnectionTypes.Cloud))
                {
                    // 一番最初は512、以後、偶数なら513、奇数なら255を割り当てる。
                    if (conCount == 0)
                    {
                        modelCode = 512;
                    }
                    else if ((conCount % 2) == 0)
                    {
                        modelCode = 513;
                    }
                    else
                    {
                        modelCode = 255;
                    }
                }
                else
                {
                    // On direct connections the model code is read from the controller with this
                    // loop number, which also makes SendCommand switch the target controller to
                    // it.
                    var cmdControllerModelCode = new ComControllerModelCode()
                    {
                        Code = CommandBase.CommandCodeTypes.RD,
                        TargetControllerNo = conCount
                    };
                    if (!SendCommand(cmdControllerModelCode))
                    {
                        return false;
                    }

                    modelCode = cmdControllerModelCode.ModelCode;
                }

                //未対応デバイスかもしれないのでクラッシュしないようにしないといけない。
                HGController controller = null;
                // The model code is mapped to a product id and checked against the manager's
                // product table; an unknown id takes the placeholder branch instead of failing.
                var conetProductId = HGController.ModelCodeToConetProductId(modelCode);
                if (Solriro.Models.Managers.ConetManager.Instance.ProductInfo.TryGetValue(conetProductId, out var conetProductInfo))
                {
                    // Builds a 12-byte device code: bytes 0 to 2 hold the lower three bytes of the
                    // product id in big-endian order and byte 3 is zero. On a little-endian
                    // machine id 0x123456 gives 12 34 56 00.
                    byte[] devideCode = new byte[12];
                    byte[] tempBytes = BitConverter.GetBytes((Int32)conetProductId);
                    devideCode[0] = tempBytes[2];
                    devideCode[1] = tempBytes[1];
                    devideCode[2] = tempBytes[0];
                    devideCode[3] = 0;
                    // Bytes 4 to 11 are the first eight bytes of a new GUID, so each discovery run
                    // gives the controller a different code.
                    Guid guid = Guid.NewGuid();
                    byte[] guidBinary = guid.ToByteArray();
                    for (int ii = 4; ii < 12; ++ii)
                    {
                        devideCode[ii] = guidBinary[ii - 4];
                    }
                    var deviceId = new DeviceId(devideCode);
                    var controllerDevice = new Device(deviceId, conetProductInfo.Name, new ConnectionInfo(), new HardwareInfo(),
                        new DeviceStatus());

                    // The controller receives this unit's SendCommand, so its traffic goes through
                    // the same lock, target switching and connection-state updates.
                    controller = new HGController(controllerDevice, conetProductInfo, SendCommand)
                    {
                        ControllerNo = (byte)conCount
                    };
                    // Info, maintenance data and settings are read in this order; a failure in any
                    // one ends the whole update with false before this controller is added.
                    if (!controller.ReadInfo())
                    {
                        return false;
                    }

                    if (!controller.ReadMaintenanceInfo())
                    {
                        return false;
                    }

                    if (!controller.ReadSettings())
                    {
                        return false;
                    }
                }
                else
                {
                    // Unknown products still get a child so the controller numbering stays
                    // visible; it carries the unknown-controller label and is not read.
                    controller = new HGController() { ControllerNo = (byte)conCount };
                    controller.WriteLabel(Properties.Resources.ControllerLabelUnkown);
                }
                // AddController ignores a controller whose Id is already present.
                AddController(controller);
            }


            return true;
        }


        /// <summary>
        /// DTTから消すのに使う。
        /// </summary>
        public void ClearController()
        {
            // Change is only announced when there were children to remove.
            bool hasChildren = Children_.Count > 0;
            Children_.Clear();
            if (hasChildren)
            {
                OnPropertyChanged(() => Children);
            }
        }

        /// <summary>
        /// その本体の下に作るペアリングコントローラーを追加する。
        /// 再接続などで何度も同じものが追加されたりしないようにきます。
        /// </summary>
        /// <param name="controller">追加するコントローラー</param>
        public void AddController(HGController controller)
        {
            // Duplicates are detected by Id; a match drops the new controller without announcing
            // anything.
            if (Children_.Any((HGController connectController) => { return connectController.Id.Equals(controller.Id); }))
            {
                // 一致するデバイス情報があれば処理中断をして自身の処理を終了する
                return;
            }

            // The controller is added before HandOnToController runs, so a controller numbered 0
            // finds itself as its own ParentController.
            Children_.Add(controller);
            HandOnToController(controller);
            OnPropertyChanged(() => Children);
        }

        /// <summary>
        /// コントローラーに親機(番号0)とユニットの接続方式を渡す。
        /// コントローラーは番号順に追加されるので、親機は最初に入っている。
        /// </summary>
        private void HandOnToController(HGController controller)
        {
            // FirstOrDefault gives null when no child has number 0; if several do, the earliest
            // added wins.
            controller.ParentController = Children_.FirstOrDefault(child => child.ControllerNo == 0);
            controller.ConnectionType = ConnectionType;
        }

        /// <summary>
        /// Gives the unit a new random Id and has each child refresh its own offline settings.
        /// </summary>
        public void UpdateOfflineSetting()
        {
            Id = GetUniqueId();
            foreach (var child in Children_)
            {
                HGController controller = child as HGController;
                controller.UpdateOfflineSetting();
            }
        }

        /// <summary>
        /// IoTのフラグを読み込む
        /// </summary>
        public bool ReadIoTFlg()
        {
            // IoT flags are read once for the whole unit (target -1) and handed out by controller
            // number, so IoTFlags needs an entry at each child's ControllerNo.
            var cmdIoTFlg = new ComIoTFlg()
            {
                Code = CommandBase.CommandCodeTypes.RD,
                TargetControllerNo = -1
            };
            if (!SendCommand(cmdIoTFlg))
            {
                return false;
            }

            foreach (var child in Children_)
            {
                HGController controller = child as HGController;
                controller.DeviceInfo.Status.IotFlagType = cmdIoTFlg.IoTFlags[controller.ControllerNo];
            }
            return true;
        }
        /// <summary>
        /// ツリー表示値の読み込み
        /// </summary>
        /// <returns>trueなら成功</returns>
        public bool ReadTreeValue()
        {
            // Reads stop at the first child that fails and return false; later children are not
            // read. With no children the result is true.
            foreach (var child in Children_)
            {
                HGController controller = child as HGController;
                if (!controller.ReadTreeValue())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 記録中かどうかを取得
        /// </summary>
        /// <returns>記録中ならRecording</returns>
        public LoggingStatus ReadLoggingValue()
        {
            // Returns Continue as soon as one child reports it, skipping the rest; Stop means no
            // child reported Continue, including when there are no children.
            foreach (var child in Children_)
            {
                HGController controller = child as HGController;
                if (controller.ReadLoggingValue() == LoggingStatus.Continue)
                {
                    return LoggingStatus.Continue;
                }
            }
            return LoggingStatus.Stop;
        }

        public void ClearLoggingValue()
        {

        }

        /// <summary>
        /// IO表示値の読み込み
        /// </summary>
        public bool ReadIoIndicator()
        {
            foreach (var child in Children_)
            {
                HGController controller = child as HGController;
                if (!controller.ReadIoIndicator())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// RS485の芋づる式に下位を検出する。
        /// </summary>
        public bool SearchForRs485Device()
        {
            // Reads the model code of controller 0 and returns true only when the command succeeds
            // and that code is accepted as a parent device; a failed command also gives false.
            var cmdControllerModelCode = new ComControllerModelCode()
            {
                Code = CommandBase.CommandCodeTypes.RD,
                TargetControllerNo = 0
            };
            if (SendCommand(cmdControllerModelCode))
            {
                if (!HGController.CheckWhetherParentDeviceByModelCode(cmdControllerModelCode.ModelCode))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// アラーム・エラーの読み込み
        /// </summary>
        public bool ReadErrorAndAlarm()
        {
            foreach (var child in Children_)
            {
                HGController controller = child as HGController;
                if (!controller.ReadErrorAndAlarm())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 機器情報の読み込み
        /// </summary>
        public bool ReadInfo()
        {
            // The label is reloaded from the application settings under the current Id and
            // announced before the children are read; the first failing child ends the loop with
            // false.
            Label = AppSettings.Instance.GetLabel(Id);
            OnPropertyChanged(() => Label);

            foreach (var child in Children_)
            {
                HGController controller = child as HGController;
                if (!controller.ReadInfo())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 保守・点検情報の読み込み
        /// </summary>
        public bool ReadMaintenanceInfo()
        {
            // The unit itself has nothing to read, reset or restart here; this and the next two
            // methods always return true.
            return true;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// 再起動
        /// </summary>
        public bool Restart()
        {
            return true;
        }

        /// <summary>
        /// ファイルのバージョンに応じて情報を更新する。
        /// </summary>
        /// <param name="version"></param>
        public void UpdateFileVersion(Version version)
        {
            // Ver1.0.0.0の時のみ更新を行う.プロトタイプ用の特殊処理対応です
            if (version.CompareTo(new Version("1.0.0.0")) == 0)
            {
                // カタログから製品情報を取得
                CatalogToProductInfo(Catalog, OldLabel, OldSerialNo);
                DeviceImage = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri(System.IO.Path.Combine(AppPath.Instance.PortalCachePath, ProductInfo.Thumbnail)));
                if (!AppManager.ConnectionTypeMapping.TryGetValue(ProductInfo.Key, out var connectionType))
                {
                    AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.ERROR, AldaTia.Logs.LogTypes.ERROR, "Productが取れていて、ここで非対応と判断されるのは、設計上ありえない。");
                }
                ConnectionType = connectionType;

                // HGUnitの更新が終わったら、自身が保持しているHGControllerのバージョン更新を行う
                foreach (var child in Children_)
                {
                    // Each child is rewired to its parent and connection type before it applies
                    // its own version update.
                    HGController controller = child as HGController;
                    HandOnToController(controller);
                    controller.UpdateFileVersion(version);
                }
            }
        }

        /// <summary>
        /// ひげコン・コントローラーと通信を行う
        /// </summary>
        /// <param name="command">コマンド</param>
        /// <returns>true成功/false失敗</returns>
        private bool SendCommand(CommandBase command)
        {
            // Starts from Connected; only a Timeout or Exception result below turns it into
            // Connecting.
            ConnectionStatus connectionState = ConnectionStatus.Connected;
            var isSuccess = true;
            
            // Cloud connections never touch the driver: read commands get a dummy response, a 20
            // ms pause stands in for the round trip, and the dummy connection result decides
            // OkResponse or Exception.
            if(DeviceInfo.ConnectionInfo.Type.HasFlag(ConnectionTypes.Cloud))
            {
                if(command.Code == CommandBase.CommandCodeTypes.RD)
                {
                    // ダミーレスポンスを作成
                    command.DummyResponse();
                }
                System.Threading.Thread.Sleep(20);

                isSuccess = command.DummyConnection();
                
                if (isSuccess)
                {
                    command.Result = CommandBase.CommandResultTypes.OkResponse;
                }
                else
                {
                    command.Result = CommandBase.CommandResultTypes.Exception;
                }
            }
            else
            {
                // The driver is locked for the switch and the command together, so no other call
                // can change the target controller between them.
                lock (comm)
                {
                    // ユニット指定が取得・設定コマンドの場合は切り替える
                    if (command.TargetControllerNo >= 0 && comm.TargetControllerId != command.TargetControllerNo)
                    {
                        // A negative target means a unit-wide command and no switch; otherwise the
                        // switch command is written only when the driver's cached target differs.
                        // For example, three reads from controller 1 in a row send one switch.
                        var comAccessTargetUnit = new ComAccessTargetUnit()
                        {
                            Address = DeviceInfo.ConnectionInfo.SerialOptions.DeviceAddress,
                            Code = CommandBase.CommandCodeTypes.WD,
                            ControllerNo = command.TargetControllerNo
                        };
                        // If the switch fails, its result is copied onto the original command,
                        // which is then not sent; the cached target changes only after a
                        // successful switch.
                        if (!comm.SendCommand(comAccessTargetUnit))
                        {
                            command.Result = comAccessTargetUnit.Result;
                            isSuccess = false;
                        }
                        else
                        {
                            comm.TargetControllerId = command.TargetControllerNo;
                        }
                    }

                    if (command is ComAccessTargetUnit)
                    {
                        AldaTia.Logs.ConetLog.Assert(false, AldaTia.Logs.LogTypes.ERROR, "アクセスユニット切り替えコマンドだけを送ることは設計上ありえない。");
                    }
                    if (isSuccess)
                    {
                        // The command is addressed with the device address from the serial options
                        // just before it is sent.
                        command.Address = DeviceInfo.ConnectionInfo.SerialOptions.DeviceAddress;
                        isSuccess = comm.SendCommand(command);
                    }
                }
            }

            // TPConetの通信状態のUI表示の処理
            if ((command.Result == CommandBase.CommandResultTypes.Timeout) ||
                (command.Result == CommandBase.CommandResultTypes.Exception))
            {
                // Only Timeout and Exception lead to Connecting; every other result leaves
                // Connected.
                connectionState = ConnectionStatus.Connecting;
            }

            // The setter runs only on a change; through it the new state reaches the shared record
            // and all children, and only while online.
            if (ConnectionState != connectionState)
            {
                ConnectionState = connectionState;
                OnPropertyChanged(() => ConnectionState);
            }

            return isSuccess;
        }
    }
}
