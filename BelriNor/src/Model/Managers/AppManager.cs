/*
 * Keeps the application's shared device state. A lazily built singleton opens a local product
 * cache database, copies its product and notification tables into ConetManager, and then holds two
 * device dictionaries. foundDevices collects devices reported by ConetManager scans
 * (UpdateDevices, AppendRs485Device) and drops them after repeated misses or when their RS-485
 * port is gone. editDevices holds the project's devices keyed by Id and is shown through
 * EditDevices as a flattened, online-first tree list. ProjectFileSave and ProjectFileOpen move
 * editDevices to and from a gzip project file under a LockManager ownership check and the shared
 * fileLockObject; opening replaces the whole set through ClearDevices and AddDevice and disposes
 * the old HL-G2 controllers afterwards. GetComPorts supplies the serial ports not held by USB
 * devices and starts a communication mock when one is needed.
 */
using Solriro.Drivers;
using Solriro.Models;
using Solriro.Models.Managers;
using Solriro.Types;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using DordeLin;
using CommonUI.UserControls.DeviceTree;
using BelriNor.ViewModel.Pages;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using AldaTia.Utilities.Helpers;
using System.Xml;
using System.Windows;
using System.Windows.Threading;
using ConnectionTypes = Solriro.Types.ConetEnums.ConnectionTypes;

namespace BelriNor.Model.Managers
{
    /// <summary>
    /// App全体の管理を行うクラスです.
    /// </summary>
    public class AppManager
    {
        /// <summary>
        /// HGT-USBT
        /// </summary>
        public const int HgtUsbProductId = 0x00020200;
        /// <summary>
        /// HGT-485
        /// </summary>
        public const int HgtRs485ProductId = 0x00020300;

        /// <summary>
        /// USB product ID of the PX controller: UpdateDevices builds a PXController for it, and
        /// ConnectionTypeMapping marks it as USB, so it gets the one-miss limit in UpdateDevices.
        /// </summary>
        public const int Px300UsbProductId = 0x00040300;
        /// <summary>
        /// HL-G2-RS485-J ONOFF出力あり
        /// </summary>
        public const int Hlg203jIPv4ProductId = 0x00006310;
        /// <summary>
        /// HL-G2-RS485-J ON/OFF出力あり アナログ出力なし
        /// </summary>
        public const int Hlg205jIPv4ProductId = 0x00006311;
        /// <summary>
        /// HL-G2-RS485-J ON/OFF出力あり 2つ出力
        /// </summary>
        public const int Hlg208jIPv4ProductId = 0x00006312;
        /// <summary>
        /// HL-G2-RS485-J ON/OFF出力あり 2つ出力 アナログ出力なし
        /// </summary>
        public const int Hlg212jIPv4ProductId = 0x00006313;
        /// <summary>
        /// HL-G2-RS485-J ON/OFF出力あり 2つ出力 アナログ出力２つ
        /// </summary>
        public const int Hlg225jIPv4ProductId = 0x00006314;
        /// <summary>
        /// HL-G2-RS485
        /// </summary>
        public const int Hlg203Rs485ProductId = 0x00034010;
        /// <summary>
        /// HL-G2-RS485
        /// </summary>
        public const int Hlg205Rs485ProductId = 0x00034011;
        /// <summary>
        /// HL-G2-RS485
        /// </summary>
        public const int Hlg208Rs485ProductId = 0x00034012;
        /// <summary>
        /// HL-G2-RS485
        /// </summary>
        public const int Hlg212Rs485ProductId = 0x00034013;
        /// <summary>
        /// HL-G2-RS485
        /// </summary>
        public const int Hlg225Rs485ProductId = 0x00034014;
        /// <summary>
        /// HL-G1-RS485
        /// </summary>
        public const int Hlg1Rs485ProductId = 0x00033000;
        /// <summary>
        /// SC-LG2-CEF
        /// </summary>
        public const int ScLg2CefProductId = 0x000C0F02;
        /// <summary>
        /// IO-Link-Set
        /// </summary>
        public const int IOLinkDeviceProductId = 0x00FEE000;
        /// <summary>
        /// IO-Link-Set(PortMode無効)
        /// </summary>
        public const int IOLinkPortModeDeactiveProductId = 0x00FEE001;
        /// <summary>
        /// IO-Link-Set(PortMode DI)
        /// </summary>
        public const int IOLinkPortModeDIProductId = 0x00FEE002;
        /// <summary>
        /// IO-Link-Set(PortMode DO)
        /// </summary>
        public const int IOLinkPortModeDOProductId = 0x00FEE003;
        /// <summary>
        /// IO-Link-Set(PortMode IOLink接続 対象デバイス)
        /// </summary>
        public const int IOLinkPortModeIOLinkOfNotDeviceProductId = 0x00FEE004;
        /// <summary>
        /// IO-Link-Set(PortMode IOLink接続 未対応デバイス)
        /// </summary>
        public const int IOLinkPortModeIOLinkOfUnknownDeviceProductId = 0x00FEE005;
        /// <summary>
        /// MonitoringObject
        /// </summary>
        public const int MonitoringObjectProductId = 0x00FEE100;
        /// <summary>
        /// HGC-1030
        /// </summary>
        public const int  HGC1030ProductId = 0x000C0100;
        /// <summary>
        /// HGC-1050
        /// </summary>
        public const int HGC1050ProductId = 0x000C0101;
        /// <summary>
        /// HGC-1100
        /// </summary>
        public const int HGC1100ProductId = 0x000C0102;
        /// <summary>
        /// HGC-1200
        /// </summary>
        public const int HGC1200ProductId = 0x000C0103;
        /// <summary>
        /// HGC-1400
        /// </summary>
        public const int HGC1400ProductId = 0x000C0104;
        /// <summary>
        /// FX-551
        /// </summary>
        public const int FX551ProductId = 0x000C0300;
        /// <summary>
        /// 故障表示器 標準型(90Φ)(DP-101)
        /// </summary>
        public const int DP101ProductId = 0x000C0F01;
        /// <summary>
        /// 故障表示器 標準型(100Φ)(DP-102)
        /// </summary>
        public const int DP102ProductId = 0x000C0F02;

        /// <summary>
        /// 同アプリの複数起動時にアプリ間で送信するタグ文字列
        /// </summary>
        public const string IpChange = "ipChange";

        /// <summary>
        /// シリアルポート監視で使用する定数
        /// パスワード間違いにより、待ち時間が解除される連続したエラー回数
        /// </summary>
        static readonly int OptionPasswordSecureAttemptErrorNum = 6;
        /// <summary>
        /// シリアルポート監視で使用する定数
        /// パスワード間違いによって動作制限をかける時間[msec]
        /// </summary>
        static readonly int OptionPasswordSecureLimitedTimeMSec = 10 * 1000;

        //このバージョンよりアップデートする必要がある事を判別出来る
        //新規要素の追加等、Fileの構造が変わった場合にアップする
        private static readonly System.Version ProjectFileVersion = new System.Version(1, 3, 0, 0);

        // editDevicesに入り得る具象型。プロジェクトファイルの保存と読み込みが同じ一覧を使う
        private static readonly List<Type> ProjectFileKnownTypes = new List<Type>
        {
            typeof(HGUnit),
            typeof(HGController),
            typeof(PXController),
            typeof(HLGController),
            typeof(HLGControllerSetting),
            typeof(MonitoringObject),
            typeof(IOLinkMasterLG2)
        };

        #region シングルトン
        /// <summary>
        /// Backing field for Instance; it stays null until the first Instance access runs the
        /// private constructor, and nothing in this class resets it.
        /// </summary>
        private static AppManager instance = null;
        #endregion
        
        #region 接続種別へのマッピング
        /// <summary>
        /// 製品種別IDからデバイスの接続形態へのマッピング。
        /// デバイスから発信されるパケットの刈り取りフィルタ処理を行う際に使用する。
        /// </summary>
        public static Dictionary<int, ConnectionTypes> ConnectionTypeMapping
        {
            // Holds the HL-G2 IDs, the HG unit IDs (USB, RS-485), the PX ID (USB) and the IO-Link
            // master ID. UpdateDevices looks up every device it keeps here.
            get;
            private set;
        } = new Dictionary<int, ConnectionTypes>()
        {
            //Devie.ProductID       ,接続
            //HG-LG2-RS485J
            {Hlg203jIPv4ProductId   ,ConnectionTypes.IPv4 },
            {Hlg203Rs485ProductId   ,ConnectionTypes.Rs485 },
            {Hlg205jIPv4ProductId   ,ConnectionTypes.IPv4 },
            {Hlg205Rs485ProductId   ,ConnectionTypes.Rs485 },
            {Hlg208jIPv4ProductId   ,ConnectionTypes.IPv4 },
            {Hlg208Rs485ProductId   ,ConnectionTypes.Rs485 },
            {Hlg212jIPv4ProductId   ,ConnectionTypes.IPv4 },
            {Hlg212Rs485ProductId   ,ConnectionTypes.Rs485 },
            {Hlg225jIPv4ProductId   ,ConnectionTypes.IPv4 },
            {Hlg225Rs485ProductId   ,ConnectionTypes.Rs485 },
            {HgtUsbProductId        ,ConnectionTypes.Usb },
            {HgtRs485ProductId      ,ConnectionTypes.Rs485 },
            {Px300UsbProductId      ,ConnectionTypes.Usb },
            {ScLg2CefProductId      ,ConnectionTypes.EtherNetIp },
        };

        #endregion

        #region 公開プロパティ
        /// <summary>
        /// 選択中のデバイスを取得、設定します。
        /// </summary>
        public ConetDevice SelectedDevice { get; set; }
        /// <summary>
        /// Starts as an empty dictionary, so readers do not meet null unless a caller replaces it
        /// through the public setter.
        /// </summary>
        public Dictionary<string, CdcConnector> PortList { get; set; } = new Dictionary<string, CdcConnector>();
        /// <summary>
        /// オプションパスワード間違いによる動作制限を管理します
        /// </summary>
        public PasswordSecureLimiter OpPwdSecureLimiter { get; private set; } = new PasswordSecureLimiter(OptionPasswordSecureAttemptErrorNum, OptionPasswordSecureLimitedTimeMSec);
        /// <summary>
        /// 編集途中の設定ファイルを保存したかを取得、設定します
        /// </summary>
        public bool IsSaved { get; set; }
        /// <summary>
        /// サンプリング周期 msec
        /// </summary>
        public int SamplingCycle { get; set; } = 200;

        //未探索COMポートのリスト
        public List<string> UnknownComPorts { get; private set; } = new List<string>();

        // すべて編集中のデバイス
        private Dictionary<string, ConetDevice> editDevices = new Dictionary<string, ConetDevice>();
        /// <summary>
        /// Builds a fresh flattened list on every read: online devices first, then offline ones,
        /// each top-level device followed at once by its children. An HGUnit's controllers come in
        /// descending SequenceNo, and an IOLinkMasterLG2's children follow as IOLinkDevice; order
        /// among top-level devices is the dictionary's enumeration order. Example: an offline unit
        /// U with controllers of SequenceNo 0, 1 and 2 plus an online PX controller P give P, U,
        /// c2, c1, c0. Reading it has a side effect: controllers with ControllerNo 0 get IsLastItem
        /// set.
        /// </summary>
        public List<ConetDevice> EditDevices
        {
            get
            {
                var allEditDevices = editDevices.Values;
                var sortedEditDevices = new List<ConetDevice>();
                var notConnectDevices = new List<ConetDevice>();
                foreach (var device in allEditDevices)
                {
                    // Offline devices and their children are gathered in a separate list so they
                    // can be appended after every online device.
                    if (!device.IsOnline)
                    {
                        notConnectDevices.Add(device);
                        var unit = device as HGUnit;
                        if (unit != null)
                        {
                            // Ordering by the negated SequenceNo gives descending order, so the
                            // controller with the highest SequenceNo is listed directly under its
                            // unit.
                            foreach(var controller in unit.Children_.OrderBy(x => -x.SequenceNo))
                            {
                                notConnectDevices.Add(controller);
                                //最後の要素だけ、段数設定表示のためのフラグを設定
                                if(controller.ControllerNo == 0)
                                {
                                    // This getter only ever sets the flag to true; it never clears
                                    // it on any controller.
                                    controller.IsLastItem = true;
                                }
                            }
                            // An HGUnit is fully handled at this point, so the IO-Link master
                            // check below is skipped for it.
                            continue;
                        }

                        var master = device as IOLinkMasterLG2;
                        if (master != null)
                        {
                            notConnectDevices.AddRange(
                                master.Children.Cast<IOLinkDevice>()
                            );
                        }
                        // Without this continue, an offline device would fall through into the
                        // online list as well and appear twice.
                        continue;
                    }

                    // Online branch: the same layout as the offline one, added to the list that is
                    // returned first.
                    sortedEditDevices.Add(device);
                    {
                        var unit = device as HGUnit;
                        if (unit != null)
                        {
                            foreach (var controller in unit.Children_.OrderBy(x => -x.SequenceNo))
                            {
                                sortedEditDevices.Add(controller);
                                //最後の要素だけ、段数設定表示のためのフラグを設定
                                if (controller.ControllerNo == 0)
                                {
                                    controller.IsLastItem = true;
                                }
                            }
                            continue;
                        }

                        var master = device as IOLinkMasterLG2;
                        if (master != null)
                        {
                            sortedEditDevices.AddRange(
                                master.Children.Cast<IOLinkDevice>()
                            );
                        }
                    }
                }

                sortedEditDevices = new List<ConetDevice>(sortedEditDevices);
                // Offline entries go after all online ones. With online devices A and B and
                // offline device C, the result starts A, B and ends with C and its children.
                sortedEditDevices.AddRange(notConnectDevices);

                return sortedEditDevices;
            }
        }

        // すべて検索中のデバイス
        private Dictionary<string, ConetDevice> foundDevices = new Dictionary<string, ConetDevice>();
        public List<ConetDevice> FoundDevices
        {
            // Returns a snapshot list of the foundDevices values, so adding to it or removing from
            // it does not change the dictionary.
            get { return foundDevices.Values.ToList(); }
        }
        public string[] HgArgs { get; set; }
        public bool IsAutoCheck
        {
            get; set;
        }
        public bool IsBackupCheck
        {
            get;set;
        }
        /// <summary>
        /// HGUnit 波形グラフ表示切替フラグ
        /// </summary>
        public GraphTypes ControllerGraphType { get; set; }
        /// <summary>
        /// 設定書込みフラグ
        /// </summary>
        public bool IsSettingWritting { get; set; }

        #endregion

        #region シングルトンコンストラクタ
        /// <summary>
        /// Builds the cache database in the System\Cache folder beside the entry assembly, opens
        /// Default.db, then copies the product and notification tables into ConetManager.
        /// ConetManager receives these tables only when the first Instance access runs this
        /// constructor.
        /// </summary>
        private AppManager()
        {
            this.Database = new Database(
                Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "System", "Cache")
            );

            // The database is opened here, before the product and notification reads that follow.
            this.Database.Open("Default.db");

            ConetManager.Instance.ProductInfo = this.Database.GetProducts();
            ConetManager.Instance.NotificationInfo = this.Database.GetNotifications();
        }

        /// <summary>
        /// Lazy singleton accessor: the first read constructs the manager and every later read
        /// returns the same object. There is no locking around the null check.
        /// </summary>
        public static AppManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AppManager();
                }
                return instance;
            }
        }
        #endregion コンストラクタ

        #region

        /// <summary>
        /// Static lock shared by ProjectFileSave, ProjectFileOpen and Write, so no two of those
        /// file operations run at the same time.
        /// </summary>
        private static object fileLockObject = new object();

        #endregion privateフィールド

        /// <summary>
        /// Cache database opened by the constructor; the setter is private and only the constructor
        /// assigns it.
        /// </summary>
        public Database Database { get; private set; }

        #region publicメソッド
        /// <summary>
        /// デバイスのアップデートを実行し、インターフェイスの状態を更新する。
        /// </summary>
        /// <param name="type"></param>
        /// <returns>ハッシュが変わったら true。</returns>
        public bool UpdateDevices(ConetManager.UpdateTypes type = ConetManager.UpdateTypes.IPv4
            | ConetManager.UpdateTypes.Rs485
            | ConetManager.UpdateTypes.IOLink
            | ConetManager.UpdateTypes.IOLinkLG2
            )
        {
            // Merges one ConetManager scan into foundDevices. Unseen supported devices are created
            // and added. Devices missed too many times, or whose RS-485 port is no longer listed,
            // are removed, and HL-G2 controllers among them are disposed first. The return is true
            // when anything was added or queued for removal.
            var deviceInfos = new List<Device>();
            var deleteDeviceInfos = new List<Device>();
            bool isChange = false;

            // Local machine info is refreshed only when the flags include IPv4, USB or Serial.
            // With the default flags, IPv4 triggers it; a call with only Rs485 skips it.
            if ((type & (ConetManager.UpdateTypes.IPv4 | ConetManager.UpdateTypes.USB | ConetManager.UpdateTypes.Serial)) > 0)
            {
                ConetManager.Instance.UpdateLocalMachineInfo();
            }

            // Each Device returned by ConetManager carries the NotFoundCnt miss counter checked
            // below; only the dictionary's Values are used here.
            var updatedDevices = ConetManager.Instance.UpdateDevices(type);
            deviceInfos = updatedDevices.Values.ToList();
            foreach (var info in deviceInfos)
            {
                // Only devices not yet in foundDevices are created. A device already present keeps
                // its existing ConetDevice object and goes straight on to the miss-count check.
                if (foundDevices.ContainsKey(info.DeviceId.DeviceCodeString) == false)
                {
                    ConetDevice device = null;
                    // HL-G2 IDs create a controller: 0x6310 to 0x6314 for IPv4 and 0x34010 to
                    // 0x34014 for RS485. So 0x34012 qualifies and 0x33000 does not. The HG unit
                    // IDs, the PX ID and the IO-Link master create theirs, as AddOfflineDevice does.
                    // Any other unseen device is skipped by the continue below and never reaches
                    // the miss-count check.
                    if ((AppManager.Hlg203jIPv4ProductId <= info.DeviceId.ProductId
                        && info.DeviceId.ProductId <= AppManager.Hlg225jIPv4ProductId)
                        || (AppManager.Hlg203Rs485ProductId <= info.DeviceId.ProductId
                        && info.DeviceId.ProductId <= AppManager.Hlg225Rs485ProductId))
                    {
                        device = new HLGController(info);
                    }
                    else if (info.DeviceId.ProductId == AppManager.HgtUsbProductId || info.DeviceId.ProductId == AppManager.HgtRs485ProductId)
                    {
                        device = new HGUnit(info);
                    }
                    else if (info.DeviceId.ProductId == AppManager.Px300UsbProductId)
                    {
                        device = new PXController(info);
                    }
                    else if (info.DeviceId.ProductId == AppManager.ScLg2CefProductId)
                    {
                        device = new IOLinkMasterLG2(info);
                    }
                    if (device != null)
                    {
                        foundDevices.Add(info.DeviceId.DeviceCodeString, device);
                        // Adding a new device counts as a change even if the same pass later
                        // queues it for removal.
                        isChange = true;
                    }
                    else
                    {
                        continue;
                    }
                }

                //RS485は1回、IPv4は2回まで見つからなくても様子をみる
                long numberOfLost = 1;
                // The indexer throws KeyNotFoundException for a product ID absent from
                // ConnectionTypeMapping; each ID that creates a device above is present there.
                // Only IPv4 gets the higher limit; USB, RS-485 and EtherNet/IP devices keep 1.
                if (ConnectionTypeMapping[info.DeviceId.ProductId] == ConnectionTypes.IPv4)
                {
                    numberOfLost = 2; //IPv4なら2回
                }

                // Worked example: an IPv4 device is kept at NotFoundCnt 0, 1 and 2 and queued for
                // removal at 3; a device of any other type is queued at 2.
                if (info.NotFoundCnt > numberOfLost)
                {
                    deleteDeviceInfos.Add(info);
                    isChange = true;
                }
            }

            //未探索デバイスのために未探索COMポートを記録する
            UnknownComPorts = GetComPorts();

            //COMポートにない量産機をremoveリストに入れる
            foreach (var foundDevice in foundDevices)
            {
                // UnknownComPorts holds the OS port names not claimed by a found USB device, plus
                // COM0 while the mock runs. An HL-G2 controller with the Rs485 flag whose port is
                // not in that list, for example a port no longer reported by the OS, is queued for
                // removal.
                var device = foundDevice.Value as HLGController;
                if (device != null
                    && device.DeviceInfo.ConnectionInfo.Type.HasFlag(ConnectionTypes.Rs485)
                    && !UnknownComPorts.Any(port => port == device.DeviceInfo.ConnectionInfo.SerialOptions.Port))
                {
                    deleteDeviceInfos.Add(foundDevice.Value.DeviceInfo);
                    isChange = true;
                }
            }

            // The same device can be queued twice, once for misses and once for its port.
            // TryGetValue skips the entry that the first pass has already removed.
            foreach (var deleteInfo in deleteDeviceInfos)
            {
                ConetDevice deleteDevice;
                if (!foundDevices.TryGetValue(deleteInfo.DeviceId.DeviceCodeString, out deleteDevice))
                {
                    continue;
                }
                var controller = deleteDevice as HLGController;
                if (controller != null)
                {
                    // Only HL-G2 controllers are disposed before removal; other device types are
                    // just dropped from the dictionary.
                    controller.Dispose();
                }

                foundDevices.Remove(deleteInfo.DeviceId.DeviceCodeString);
            }

            return isChange; //ハッシュが変化
        }

        /// <summary>
        /// Registers a device found by an RS-485 scan under its DeviceCodeString, building an
        /// HGUnit for the HGT RS-485 ID or an HLGController for the five HL-G2 RS-485 IDs. For any
        /// other ID the assertion is logged, newDevice stays null, and the key is stored with a
        /// null value; GetComPorts skips null entries.
        /// </summary>
        public void AppendRs485Device(Device device)
        {
            //SetDeviceInfo処理とFoundDevicesへの追加処理を行う
            ConetDevice newDevice = null;
            switch (device.DeviceId.ProductId)
            {
                case AppManager.HgtRs485ProductId:
                    newDevice = new HGUnit(device);
                    break;
                case AppManager.Hlg203Rs485ProductId:
                case AppManager.Hlg205Rs485ProductId:
                case AppManager.Hlg208Rs485ProductId:
                case AppManager.Hlg212Rs485ProductId:
                case AppManager.Hlg225Rs485ProductId:
                    newDevice = new HLGController(device);
                    break;
                default:
                    ConetLog.Assert(false, LogTypes.UserOperation, string.Format("想定外のProductIDを検出しました Id:{0}", device.DeviceId.ProductId));
                    break;
            }
            // An existing entry with the same code string is replaced, so Add below does not throw
            // on a duplicate key.
            if (foundDevices.ContainsKey(device.DeviceId.DeviceCodeString))
            {
                foundDevices.Remove(device.DeviceId.DeviceCodeString);
            }
            foundDevices.Add(device.DeviceId.DeviceCodeString, newDevice);
        }

        /// <summary>
        /// Lists the device addresses in foundDevices on one port, matching either the Rs485 or the
        /// IOLinkRs485 flag. Example: two HL-G2 controllers on the same port at addresses 1 and 3
        /// give [1, 3]; no match gives an empty list. Addresses are not de-duplicated.
        /// </summary>
        public List<int> GetScannedRs485DeviceAddresses(string port)
        {
            var addresses = new List<int>();
            foreach (var device in foundDevices.Values)
            {
                var connection = device.DeviceInfo.ConnectionInfo;
                if (connection.Type.HasFlag(ConnectionTypes.IOLinkRs485)
                    || connection.Type.HasFlag(ConnectionTypes.Rs485))
                {
                    // String.Equals is an ordinal, case-sensitive comparison, so the port name
                    // must match exactly as stored.
                    if (connection.SerialOptions.Port.Equals(port))
                    {
                        addresses.Add(connection.SerialOptions.DeviceAddress);
                    }
                }
            }

            return addresses;
        }

        /// <summary>
        /// NoOwnership is returned before any device is touched, when LockManager cannot grant the
        /// file; SaveFailed is returned when serialization reports false.
        /// </summary>
        public enum ProjectFileSaveResult
        {
            Success,
            NoOwnership,
            SaveFailed
        }

        /// <summary>
        /// EditDevicesをProjectFileに保存する。
        /// </summary>
        /// <returns></returns>
        public ProjectFileSaveResult ProjectFileSave(string filePath)
        {
            // The paths are compared as plain strings, so two spellings of the same path count as
            // a change of file.
            var isChangeFile = AppSettings.Instance.LastFilePath != filePath;
            var isRelease = false;
            // Ownership is taken only if it is not already held. isRelease records that it was
            // taken here, so a failed save hands back only what this call acquired.
            if (!LockManager.Instance.IsOwnership(filePath))
            {
                if (LockManager.Instance.GetOwnership(filePath))
                {
                    isRelease = true;
                }
                else
                {
                    return ProjectFileSaveResult.NoOwnership;
                }
            }

            // 表示中の設定を一時退避し、保存対象の設定に反映する
            var devices = this.editDevices.Values
                .ToList();

            // Before serializing, each HGUnit controller, PX controller and HL-G2 controller parks
            // its current settings with SaveSettingsToTemp and gets a deep copy of DisplaySettings
            // as Settings. The file then holds what is on screen without sharing objects with the
            // display state. IO-Link masters and monitoring objects are serialized unchanged.
            devices.ForEach(conetDevice =>
            {
                switch(conetDevice)
                {
                    case HGUnit hgUnit:
                        hgUnit.Children_.ForEach(
                            controller =>
                            {
                                controller.SaveSettingsToTemp();
                                controller.Settings = DeepCopyHelper.DeepCopy(controller.DisplaySettings);
                            }
                        );
                        break;
                    case PXController pxController:
                        pxController.SaveSettingsToTemp();
                        pxController.Settings = DeepCopyHelper.DeepCopy(pxController.DisplaySettings);
                        break;
                    case HLGController hlgController:
                        hlgController.SaveSettingsToTemp();
                        hlgController.Settings = DeepCopyHelper.DeepCopy(hlgController.DisplaySettings);
                        break;
                }
            });
            
            // アセンブリ情報からソフトのバージョンを取得する
            var appVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            // Stays false unless Serialize reports success.
            bool result = false;

            //XMLセリアライズ
            lock (fileLockObject)
            {
                // The local name shadows the field but refers to the same dictionary. Every edit
                // device is written with ProjectFileKnownTypes, gzip compression,
                // ProjectFileVersion and the running build's file version, and a null path is
                // passed on as an empty string.
                var editDevices = this.editDevices;
                result = FileHelper.Serialize(
                    editDevices,
                    ProjectFileKnownTypes,
                    filePath ?? string.Empty,
                    AldaTia.Utilities.Helpers.FileHelper.SerializeFormat.Gzip,
                    ProjectFileVersion,
                    appVersion.FileVersion,
                    string.Empty);
            }

            // 一時退避していた設定を元に戻す
            devices.ForEach(conetDevice =>
            {
                // The restore runs whether or not the save succeeded, returning each controller's
                // Settings to its state before the save.
                switch (conetDevice)
                {
                    case HGUnit hgUnit:
                        hgUnit.Children_.ForEach(
                            controller =>
                            {
                                controller.LoadSettingsFromTemp();
                            }
                        );
                        break;
                    case PXController pxController:
                        pxController.LoadSettingsFromTemp();
                        break;
                    case HLGController hlgController:
                        hlgController.LoadSettingsFromTemp();
                        break;
                }
            });
            
            // On failure, only ownership taken by this call is released; ownership held before the
            // call stays.
            if (!result)
            {
                if (isRelease)
                {
                    LockManager.Instance.ReleaseOwnership(filePath);
                }
                return ProjectFileSaveResult.SaveFailed;
            }

            // This runs before LastFilePath is overwritten below, so the release targets the
            // previous file; with the same path nothing is released.
            if (isChangeFile)
            {
                //保存先が以前と異なる場合は、以前のファイルの所有権を解放
                LockManager.Instance.ReleaseOwnership(AppSettings.Instance.LastFilePath);
            }
            // IsSaved is set only after a successful write.
            this.IsSaved = true;
            AppSettings.Instance.LastFilePath = filePath;
            return ProjectFileSaveResult.Success;
        }

        /// <summary>
        /// ファイルを読み込んでEdit中のデバイスを作りなおす
        /// </summary>
        public async Task<bool> ProjectFileOpen(string filePath, Func<FileHelper.DeserializeErrors, bool> errorFunction)
        {
            // Devices to dispose are collected inside the lock and disposed after it, because C#
            // does not allow await inside a lock block.
            var deleteDevices = new List<ConetDevice>();
            lock (fileLockObject)
            {
                var isChangeFile = AppSettings.Instance.LastFilePath != filePath;
                var isRelease = false;
                FileHelper.DeserializeErrors error = FileHelper.DeserializeErrors.None;
                // Unlike saving, failing to get ownership does not stop the open. isRelease is
                // true only when ownership was acquired here, and each early return below hands
                // back only that.
                if (!LockManager.Instance.IsOwnership(filePath) && LockManager.Instance.GetOwnership(filePath))
                {
                    isRelease = true;
                }

                object obj = null;
                // A null version becomes FileVersionError, which errorFunction then judges in the
                // shared error check below.
                var fileVersion = FileHelper.GetXmlFileVersion(filePath);
                if(fileVersion == null)
                {
                    error = FileHelper.DeserializeErrors.FileVersionError;
                }
                else if(fileVersion.CompareTo(new Version("1.0.0.0")) == 0)
                {
                    //1.0.0.0は内部フォーマットが異なるため、一時ファイルを生成してそこから読み込む
                    var tempFilePath = string.Empty;
                    try
                    {
                        try
                        {
                            // GetTempFileName creates an empty file and returns its path. If it
                            // throws IOException, the error is set and the rewrite below is
                            // skipped.
                            tempFilePath = Path.GetTempFileName();
                        }
                        catch (IOException e)
                        {
                            ConetLog.Print( LogLevels.Critical, LogTypes.UserOperation, "一時ファイル作成に失敗 msg:"+ e.Message);
                            error = FileHelper.DeserializeErrors.FileVersionError;
                        }

                        if (error != FileHelper.DeserializeErrors.FileVersionError)
                        {
                            try
                            {
                                // With XmlResolver set to null, external resources referenced by
                                // the document are not fetched while loading.
                                var xmlDocument = new XmlDocument();
                                xmlDocument.XmlResolver = null;
                                xmlDocument.Load(filePath);
                                // The hash is checked on the original file, not on the rewritten
                                // copy.
                                var checkHashResult = FileHelper.CheckXmlFileHash(filePath);
                                // PreserveWhitespace is set only after Load, so whitespace was
                                // already dropped while reading; with it set to true, Save writes
                                // the document without adding indentation.
                                xmlDocument.PreserveWhitespace = true;
                                xmlDocument.Save(tempFilePath);

                                switch (checkHashResult)
                                {
                                    case FileHelper.CheckXmlFileHashResultType.HashFileCheckOk:
                                        error = FileHelper.DeserializeErrors.None;
                                        break;
                                    case FileHelper.CheckXmlFileHashResultType.HashFileIllegal:
                                        error = FileHelper.DeserializeErrors.HashVerificationError;
                                        break;
                                    case FileHelper.CheckXmlFileHashResultType.HashFileEmpty:
                                        error = FileHelper.DeserializeErrors.UnknowFileDataFormat;
                                        break;
                                    default:
                                        error = FileHelper.DeserializeErrors.FileVersionError;
                                        break;
                                 }
                            }
                            catch (Exception e)
                            {
                                // The copy is deleted at once on failure; the outer finally would
                                // also delete it.
                                if (File.Exists(tempFilePath))
                                {
                                    File.Delete(tempFilePath);
                                }
                                ConetLog.Print(LogLevels.Critical, LogTypes.UserOperation, "FileVersion 1.0.0.0 をインデント無しにするため一時ファイル保存中にエラー msg:" + e.Message);
                                error = FileHelper.DeserializeErrors.FileVersionError;
                            }
                        }

                        if (!errorFunction(error))
                        {
                            if (isRelease)
                            {
                                LockManager.Instance.ReleaseOwnership(filePath);
                            }
                            return false;
                        }
                        // The deserialize result replaces the earlier error, so a hash error the
                        // callback accepted no longer shows in the check below.
                        error = FileHelper.Deserialize<Dictionary<string, HGUnit>>(
                            tempFilePath, out obj, FileHelper.SerializeFormat.Normal, ProjectFileVersion);
                    }
                    finally
                    {
                        if (File.Exists(tempFilePath))
                        {
                            File.Delete(tempFilePath);
                        }
                    }
                }
                else
                {
                    error = FileHelper.Deserialize<Dictionary<string, ConetDevice>>(
                        filePath, out obj,
                        ProjectFileKnownTypes,
                        FileHelper.SerializeFormat.Gzip,
                        ProjectFileVersion);
                }
				
                // errorFunction decides: false aborts and releases any ownership taken here, and
                // true proceeds with whatever obj holds.
                if (error != FileHelper.DeserializeErrors.None)
                {
                    if (!errorFunction(error))
                    {
                        if(isRelease)
                        {
                            LockManager.Instance.ReleaseOwnership(filePath);
                        }
                        return false;
                    }
                }

                // A null result aborts even if errorFunction accepted the error, and the callback
                // is not called again.
                if (obj == null)
                {
                    ConetLog.Print(
                        AldaTia.Logs.LogLevels.Fatal, 
                        LogTypes.UserOperation, 
                        "中身が違う設定ファイルをデシリアライズしようとした。"
                    );
                    if (isRelease)
                    {
                        LockManager.Instance.ReleaseOwnership(filePath);
                    }
                    return false;
                }

                // The previous file is released only after a usable object was read, so a failed
                // open keeps ownership of the old file.
                if (isChangeFile)
                {
                    //初期化がてら、以前保持していた所有権を返還
                    LockManager.Instance.ReleaseOwnership(AppSettings.Instance.LastFilePath);
                }

                Dictionary<string, ConetDevice> tempDevices = obj as Dictionary<string, ConetDevice>
                    ?? ((Dictionary<string, HGUnit>)obj).ToDictionary(x => x.Key, x => (ConetDevice)x.Value);
                // The old list is captured before ClearDevices empties the dictionary, because
                // disposal happens later outside the lock. It is the flattened list, so it
                // includes child items as well.
                deleteDevices = new List<ConetDevice>(this.EditDevices);
                ClearDevices();
                foreach (var newDevice in tempDevices.Values)
                {
                    if (newDevice is IDeviceTreeItem)
                    {
                        (newDevice as IDeviceTreeItem).IsExpanded = true;
                        (newDevice as IDeviceTreeItem).IsEnabled = true;
                    }
                    // AddDevice clears the selection and selects each new device in turn; a loaded
                    // device whose Id is already present is skipped.
                    AddDevice(newDevice);
                }


                // After loading, the first tree item in EditDevices order, with online devices
                // first, is marked selected.
                foreach (var device in this.EditDevices)
                {
                    if (device is IDeviceTreeItem)
                    {
                        (device as IDeviceTreeItem).IsSelected = true;
                        break;
                    }
                }

                this.IsSaved = true;
            }

            // Old HL-G2 controllers are disposed on a thread-pool thread, which keeps that work
            // off the caller's thread; an exception from Dispose surfaces through this await.
            await Task.WhenAll(new[]
            {                   
                Task.Run(
                    ()=>
                    {
                        // ここからはGUIに全く関係の無い分け
                        foreach (var device in deleteDevices)
                        {
                            if(device is HLGController hgController)
                            {
                                hgController.Dispose();
                            }
                        }
                    }
                ),
            });

            // LastFilePath changes only after disposal finishes, so if the await throws, the old
            // path stays.
            AppSettings.Instance.LastFilePath = filePath;

            return true;
        }

        /// <summary>
        /// Adds a device to editDevices under its Id while holding the dictionary as a lock, the
        /// same lock RemoveDevice and ClearDevices take. The new device becomes the only selected
        /// top-level item: every existing tree item is deselected, and its children are deselected
        /// and collapsed.
        /// </summary>
        public void AddDevice(ConetDevice device)
        {
            lock (editDevices)
            {
                // A duplicate Id returns at once, leaving the selection and the write-confirmation
                // flags untouched.
                if (this.IsDeviceContains(device.Id)) return;

                //現在の選択中のデバイスの選択状態を解除する
                foreach (var item in this.EditDevices)
                {
                    var it = item as IDeviceTreeItem;
                    if (it != null)
                    {
                        it.IsSelected = false;
                        // Child items are collapsed as well as deselected, while top-level
                        // IsExpanded is left as it was.
                        if (it.Children != null)
                        {
                            foreach (var childItem in it.Children)
                            {
                                childItem.IsSelected = false;
                                childItem.IsExpanded = false;
                            }
                        }
                    }
                }

                //追加するデバイスを選択状態にする
                if (device is IDeviceTreeItem)
                {
                    var read = device as IDeviceTreeItem;
                    read.IsSelected = true;
                    read.IsExpanded = true;
                }

                //初回はまだ、編集したものではないのでfalseを入れておく
                var hgUnit = device as HGUnit;
                // Write confirmation is cleared on HGUnit controllers, PX controllers and HL-G2
                // controllers; devices of other types are added without this step.
                if (hgUnit != null)
                {
                    foreach (var ctrl in hgUnit.Children_)
                    {
                        ctrl.IsWriteConfirmation = false;
                    }
                }
                else
                {
                    var pxController = device as PXController;
                    if (pxController != null)
                    {
                        pxController.IsWriteConfirmation = false;
                    }
                    else
                    {
                        var hlgController = device as HLGController;
                        if (hlgController != null)
                        {
                            hlgController.IsWriteConfirmation = false;
                        }
                    }
                }

                // The Id check above, made under the same lock, means this Add does not meet a
                // duplicate key.
                editDevices.Add(device.Id, device);
            }
        }

        /// <summary>
        /// 画像のキャッシュを参照する。キャッシュがない場合は_dummy.pngを返す
        /// </summary>
        /// <param name="fileName">/から始まらない</param>
        public BitmapImage GetDeviceImage(string fileName)
        {
            // Turns a slash-separated name into a path under PortalCachePath; for example,
            // products/a/b.png becomes the folder products, then a, then the file b.png. A missing
            // file falls back to _dummy.png in PortalProductImgPath. If that is missing too, or
            // any step throws, as for a null name, the relative /Images/_dummy.png URI is
            // returned, and exceptions are logged at Fatal level.
            try
            {
                string[] seps = fileName.Split('/');
                string imgPath = string.Empty;
                foreach (string txt in seps)
                {
                    // Path.Combine inserts the platform separator between segments; an empty
                    // segment, as from a leading or doubled slash, adds nothing.
                    imgPath = Path.Combine(imgPath, txt);
                }
                string filelocation = Path.Combine(AppPath.Instance.PortalCachePath, imgPath);
                if (File.Exists(filelocation))
                {
                    return new BitmapImage(new Uri(filelocation));
                }
                else
                {
                    filelocation = Path.Combine(AppPath.Instance.PortalProductImgPath, "_dummy.png");
                    if (File.Exists(filelocation))
                    {
                        return new BitmapImage(new Uri(filelocation));
                    }
                }
            }
            catch (Exception exception)
            {
                ConetLog.Print( LogLevels.Fatal, LogTypes.UserOperation, exception.Message);
            }
            return new BitmapImage(new Uri("/Images/_dummy.png", UriKind.Relative));
        }

        /// <summary>
        /// Removes a device from foundDevices by its DeviceCodeString without disposing it; a key
        /// that is not present is ignored.
        /// </summary>
        public void ClearFoundDevice(ConetDevice device)
        {
            lock (foundDevices)
            {
                foundDevices.Remove(device.DeviceInfo.DeviceId.DeviceCodeString);
            }
        }

        /// <summary>
        /// Removes a device from editDevices after clearing its clipping flag, then deselects every
        /// remaining tree item and collapses their children. The deselection runs even when the Id
        /// was not present, and no item is selected afterwards.
        /// </summary>
        public void RemoveDevice(ConetDevice device)
        {
            lock (editDevices)
            {
                var idKey = device.Id;
                if (IsDeviceContains(idKey))
                {
                    var tempDevices = new List<ConetDevice>();
                    tempDevices.Add(device);
                    // InitEditDevices takes a sequence, so the single device is wrapped in a list
                    // to reset its clipping before removal.
                    InitEditDevices(tempDevices);
                    editDevices.Remove(idKey);
                }

                foreach (var item in this.EditDevices)
                {
                    if ((item as IDeviceTreeItem) != null)
                    {
                        (item as IDeviceTreeItem).IsSelected = false;
                        if ((item as IDeviceTreeItem).Children != null)
                        {
                            foreach (var childItem in (item as IDeviceTreeItem).Children)
                            {
                                childItem.IsSelected = false;
                                childItem.IsExpanded = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clipping is reset on every device before Clear, because InitEditDevices enumerates the
        /// same dictionary values that Clear then removes.
        /// </summary>
        public void ClearDevices()
        {
            lock (editDevices)
            {
                InitEditDevices(editDevices.Values);
                editDevices.Clear();
            }
        }

        /// <summary>
        /// Keys are the device Ids used by AddDevice; this read takes no lock.
        /// </summary>
        public bool IsDeviceContains(string key)
        {
            return editDevices.ContainsKey(key);
        }
        /// <summary>
        /// Returns null for an unknown key, so the indexer below never throws.
        /// </summary>
        public ConetDevice GetDevice(string key)
        {
            if (!IsDeviceContains(key))
            {
                return null;
            }
            return editDevices[key];
        }

        /// <summary>
        /// Re-reads a device through its type-specific calls and returns whether that read
        /// succeeded. An HGUnit runs ClearController before UpdateUnit. A PX controller reads its
        /// info before its settings and stops at the first failure. An HL-G2 controller runs
        /// CommInit before ReadSettings. Any other type, such as a monitoring object, returns
        /// false.
        /// </summary>
        public bool UpdateDeviceOf(ConetDevice device)
        {
            if (device is HGUnit)
            {
                (device as HGUnit).ClearController();
                return (device as HGUnit).UpdateUnit();
            }
			if (device is IOLinkMasterLG2)
			{
			    return (device as IOLinkMasterLG2).UpdateUnit();
			}
            if (device is PXController)
            {
                if (!(device as PXController).ReadInfo())
                {
                    return false;
                }
                if (!(device as PXController).ReadSettings())
                {
                    return false;
                }
                return true;
            }
            if (device is HLGController)
            {
                (device as HLGController).CommInit();
                if (!(device as HLGController).ReadSettings())
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the current process's thread list, disposes each ProcessThread object in it, then
        /// logs the manager's end at Fatal level.
        /// </summary>
        public void AppManagerEnd()
        {
            ProcessThreadCollection ptc = Process.GetCurrentProcess().Threads;
            foreach (ProcessThread pt in ptc)
            {
                pt.Dispose();
            }
            ConetLog.Print( LogLevels.Fatal, LogTypes.UserOperation, "End:AppManager");
        }
        #endregion publicメソッド

        #region privateメソッド
        /// <summary>
        /// Generic serializer under fileLockObject: a null file name becomes an empty string, and a
        /// false result from FileHelper.Serialize is logged at Error level and returned as false.
        /// </summary>
        private static bool Write<T>(T writeObject, List<Type> knownTypes, string fileName, Version fileVersion = null, FileHelper.SerializeFormat format = FileHelper.SerializeFormat.Normal, string softVersion = "")
        {
            lock (fileLockObject)
            {
                if (!FileHelper.Serialize<T>(writeObject, knownTypes, fileName ?? string.Empty, format, fileVersion, softVersion, string.Empty))
                {
                    ConetLog.Print( LogLevels.Error, LogTypes.UserOperation, "[HgManager]FileWriteError");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The parameter shadows the editDevices field. Only HL-G2 controllers with IsClipping set
        /// to true are changed; every other device is left as it is.
        /// </summary>
        private void InitEditDevices(IEnumerable<ConetDevice> editDevices)
        {
            foreach (var editDevice in editDevices)
            {
                var controller = editDevice as HLGController;
                if (controller != null && controller.IsClipping)
                {
                    controller.IsClipping = false;
                }
            }
        }

        /// <summary>
        /// Lists the OS serial port names not used by a found USB device, then handles the
        /// HGComMock communication mock. A device counts only when its connection type equals Usb
        /// exactly, so a type combining Usb with other flags does not exclude its port. Example:
        /// ports COM3 and COM4 with a USB device on COM3 give [COM4].
        /// </summary>
        private List<string> GetComPorts()
        {
            var ports = new List<string>();
            // GetPortNames can return an empty array, which gives an empty list unless COM0 is
            // added below.
            var portNames = SerialPort.GetPortNames();
            foreach (var port in portNames)
            {
                if (!foundDevices.Values.Any(device => device != null && device.DeviceInfo.ConnectionInfo.Type == ConnectionTypes.Usb && device.DeviceInfo.ConnectionInfo.SerialOptions.Port.Equals(port)))
                {
                    ports.Add(port);
                }
            }

            //exe実行ディレクトリにある場合、仮想COMポートを起動
            if (File.Exists("HGComMock.exe"))
            {
                // The relative name HGComMock.exe is resolved against the current working
                // directory by File.Exists above and by Process.Start below.
                var processes = Process.GetProcessesByName("HGComMock");
                //エミュレータが起動していない
                if (processes.Count() == 0)
                {
                    //エミュレータ接続のデバイスがある場合のみ起動する
                    if (foundDevices.Values.Any(d => d != null && d.DeviceInfo.ConnectionInfo.Type.HasFlag(ConnectionTypes.Mock)))
                    {
                        // The mock is started only when no HGComMock process exists and some found
                        // device already carries the Mock flag, so it never starts before a
                        // mock-connected device has been found.
                        try
                        {
                            Process process = Process.Start("HGComMock.exe");
                            // Polls every 50 ms until the process has a main window or has exited,
                            // blocking the calling thread in the meantime.
                            while (process.MainWindowHandle == IntPtr.Zero && !process.HasExited)
                            {
                                Thread.Sleep(50);
                                process.Refresh();
                            }
                            // Close releases this Process object's resources; the mock itself
                            // keeps running.
                            process.Close();
                        }
                        catch (System.ComponentModel.Win32Exception e)
                        {
                            // A Win32Exception, raised when the executable cannot be started, is
                            // logged and shown in a message box; other exceptions are only logged.
                            ConetLog.Print(LogLevels.Error, LogTypes.UserOperation, e);
                            MessageBox.Show("[HGComMock.exe]が実行ディレクトリに存在しないため起動できません。\n[HGComMock]プロジェクトをリビルドすることで解決できます。", "通信モックの起動失敗");
                        }
                        catch (Exception e)
                        {
                            ConetLog.Print(LogLevels.Error, LogTypes.UserOperation, e);
                        }
                    }
                }
                else
                { 
                    // COM0 is listed only while a mock process is already running, so the call
                    // that starts the mock still leaves COM0 out; it appears from the next call
                    // on.
                    ports.Add("COM0");
                }
            }
            return ports;
        }
        #endregion
    }
}
