/*
 * Represents an eight-port IO-Link master in the device tree, built either online from a
 * discovered device or offline from a product entry or deserialized data. The online constructor
 * gives every port this master's SendCommand, which sends each command through the EZSocket client
 * or, on RS-232C connections, has the command fill a dummy response. UpdateUnit reads per-port
 * status and configuration, then assigns each port device its process-data word addresses.
 * ReadErrorAndAlarm polls the receive buffer for remote-ready and per-port event flags and drives
 * ConnectionState. Children is rebuilt from Ports on every access, and selection and disconnect
 * changes reach the port devices through it.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Solriro.Drivers.EZSocket;
using Solriro.Models;
using Solriro.Models.Managers;
using Solriro.Types;
using CommonUI.UserControls.DeviceTree;

namespace BelriNor.Model
{
    /// <summary>
    /// IOLinkマスターLG2
    /// </summary>
    [DataContract(IsReference = true)]
    public class IOLinkMasterLG2 : ConetDevice, IDeviceTreeItem, IMonitor, IMaintenance
    {
        /// <summary>ProcessDataエリア先頭アドレス(マスターから見て)</summary>
        private const int ProcessDataStartBit = 4;
        /// <summary>ProcessDataOutputエリアのサイズ(ポート数*50ワード)</summary>
        
        private const int ProcessDataOutputW = PortNum * 50;
		/// <summary>ポート数</summary>
		private const int PortNum = 8;
		/// <summary>リモートレディビットマスク</summary>
		private const byte RemoteReadyMask = 0x08;
		/// <summary>リモートレディのバッファメモリ上のインデックス</summary>
		private const byte RemoteReadyIndex = 1;
		/// <summary>イベントフラグのビットマスク</summary>
		private const UInt16 EventFlgMask = 0x00000001;
		/// <summary>イベントフラグのバッファメモリ上のインデックス</summary>
		private const byte EventFlgIndex = 9;
		/// <summary>接続機器表示状態</summary>
		private bool isSelected;
        /// <summary>表示・非表示</summary>
        private Visibility visibility;
		/// <summary>EIPクライアント</summary>
		private EZSocketComm comm;
        /// <summary>子デバイス展開状態</summary>
        private bool isExpanded = true;

        #region プロパティ

        /// <summary>Vendorヘルプ URL</summary>
        public string VendorURL { get; private set; } = "https://www.device-vendor.example/index.htm";

        /// <summary>IOLinkPort IOLinkの設定</summary>
        public List<IOLinkPort> Ports { get; private set; }

        /// <summary>
        /// IOLinkPortの数
        /// </summary>
        public int PortCount => Ports.Count;

        /// <summary>VendorImage</summary>
        public ImageSource VendorImage { get; private set; }

        /// <summary>VendorName</summary>
        public string VendorName => "Lorvolin Industrial Devices SOLSAVIA Co., Ltd.";

        /// <summary>DeviceTreeItemTypes</summary>
        public DeviceTreeItemTypes DeviceTreeItemTypes => DeviceTreeItemTypes.IOLinkMaster;

        /// <summary>
        /// SequenceNo
        /// </summary>
        public int SequenceNo => 0;

        /// <summary>
        /// 機種名
        /// </summary>
        public string ModelName => ProductInfo.Name;

        /// <summary>
        /// エラー数
        /// </summary>
        public int ErrorCount { get; }

        /// <summary>
        /// 警告数
        /// </summary>
        public int WarningCount { get; }

        /// <summary>
        /// 接続状態
        /// </summary>
        public ConetEnums.ConnectionTypes ConnectionType { get; private set; }

        /// <summary>
        /// 接続状態
        /// </summary>
        public new ConetEnums.ConnectionStatus ConnectionState
        {
            set
            {
                // Only an online master stores the state; for an offline master the assignment is
                // dropped and the getter reports Online_Unknown.
                if (IsOnline)
                {
                    DeviceInfo.ConnectionInfo.ConnectionState = value;
                    OnPropertyChanged(() => ConnectionState);
                    // A disconnect cascades to every port device through a freshly built Children
                    // list; a Connected value leaves the child states untouched.
                    if (value == ConetEnums.ConnectionStatus.Disconnected)
                    {
                        Children.ForEach(childItem => childItem.ConnectionState = value);
                    }
                }
            }
            get
            {
                if (IsOnline)
                {
                    return DeviceInfo.ConnectionInfo.ConnectionState;
                }

                return ConetEnums.ConnectionStatus.Online_Unknown;
            }
        }

        /// <summary>
        /// 子要素を所持してるかどうか
        /// </summary>
        public bool HasChildrenItem => Ports.Count > 0;

        /// <summary>
        /// 接続機器表示切り替えパス枝クリップ設定
        /// </summary>
        public bool IsClipping { get; set; }


        /// <summary>
        /// 子デバイスリスト
        /// </summary>
        public List<IDeviceTreeItem> Children
        {
            get
            {
                // A new list is built on each access, but the port devices in it are the same
                // objects held by Ports, and each access also re-syncs their IsParentSelected with
                // this master's selection.
                List<IDeviceTreeItem> children = new List<IDeviceTreeItem>();
                foreach (var port in Ports)
                {
                    children.Add(port.Device);
                    port.Device.IsParentSelected = IsSelected;
                }

                // Flags the device of the last port, index Ports.Count - 1 (7 with eight ports),
                // so the tree can draw the final branch; this needs Ports to be non-empty.
                children[Ports.Count - 1].IsLastItem = true;
                return children;
            }
        }

        /// <summary>
        /// 状態
        /// </summary>
        public DisplayStates DisplayState { get; }

        /// <summary>
        /// 状態
        /// </summary>
        public string DisplayStateText { get; }

        /// <summary>
        /// 操作可能アプリケーション
        /// </summary>
        public string OperationAppText => string.Empty;

        /// <summary>
        /// 測定値
        /// </summary>
        public string MeasuredValueText { get; }

        /// <summary>
        /// 測定値（詳細）
        /// </summary>
        public string MeasuredValueDetailText => string.Empty;

        /// <summary>
        /// IoTflag
        /// </summary>
        public IoTFlagTypes IoTFlagType { get; }

        /// <summary>
        /// ヘッドタイプ案内文
        /// </summary>
        public string HeadTypeText { get; }

        /// <summary>
        /// 機器追加ボタン表示非表示
        /// </summary>
        public bool IsAddDeviceButtonEnabled => false;

        /// <summary>
        /// アクセス可能
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// 接続機器表示状態
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                OnPropertyChanged(() => IsExpanded);
                Children.ForEach(childItem => childItem.IsParentSelected = value);
            }
        }

        /// <summary>
        /// 接続機器表示状態
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged(() => IsSelected);
                // Pushes the new selection to every port device so they can render as part of a
                // selected branch.
                Children.ForEach(childItem => childItem.IsParentSelected = value);
            }
        }

        /// <summary>
        /// 最後の子要素かどうか
        /// </summary>
        public bool IsLastItem { get; set; }

        /// <summary>
        /// 親要素が選択状態かどうか
        /// </summary>
        public bool IsParentSelected
        {
            // The master sits at the top of its branch, so it always reports no selected parent
            // and discards assignments.
            get { return false; }
            set { }
        }

        /// <summary>
        /// IOLinkマスター
        /// </summary>
        public bool IsMaster => false;

        /// <summary>
        /// リモートレディ
        /// </summary>
        public bool IsRemoteReady { get; private set; }

        /// <summary>
        /// 表示非表示
        /// </summary>
        public Visibility Visibility
        {
            get { return visibility; }
            set
            {
                visibility = value;
                OnPropertyChanged(() => Visibility);
            }
        }

        /// <summary>
        /// 容量オーバーエラー
        /// </summary>
        public bool IsLabelError { get; set; }

        /// <summary>
        /// 機器の種類
        /// </summary>
        public DeviceTreeDeviceTypes DeviceTreeDeviceTypes => DeviceTreeDeviceTypes.IOLink;

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IOLinkMasterLG2(Device device) : base(device)
        {
            // The device key becomes the Id, which is also the key used here to look up the label
            // and in WriteLabel to store it.
            this.Id = device.DeviceId.Key;
            this.Label = AppSettings.Instance.GetLabel(Id);
            Product deviceInfo;
            // An unknown product id stops construction after a warning: IsEnabled stays false and
            // Ports, the images, SerialNo and comm are left unassigned.
            if (!ConetManager.Instance.ProductInfo.TryGetValue(device.DeviceId.ProductId, out deviceInfo))
            {
                AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.Warning, AldaTia.Logs.LogTypes.BusinessLogicError, "対応していない機器です。");

                return;
            }

            IsEnabled = true;

            // BitmapImage is a WPF dispatcher object, so the images are created on the UI thread
            // and Invoke blocks until they exist; a missing cached thumbnail falls back to the
            // placeholder image in the same cache folder.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (System.IO.File.Exists(System.IO.Path.Combine(AppPath.Instance.PortalCachePath, ProductInfo.Thumbnail)))
                {
                    DeviceImage = new BitmapImage(new Uri(System.IO.Path.Combine(AppPath.Instance.PortalCachePath, ProductInfo.Thumbnail)));
                }
                else
                {
                    DeviceImage = new BitmapImage(new Uri(System.IO.Path.Combine(AppPath.Instance.PortalCachePath, "_System/ProductImg/_dummy.png")));
                }
                VendorImage = new BitmapImage(new Uri(@"/Images/Lorvolin-logo.png", UriKind.Relative));
            });

            // IOLinkポートを構築
            ConnectionType = ConetEnums.ConnectionTypes.EtherNetIp;
            Ports = new List<IOLinkPort>();
            for (var i = 0; i < PortNum; i++)
            {
                // OTOMO-flagged devices pass that type to each port. All ports share SendCommand,
                // which reads comm only when called, so assigning comm further down is in time as
                // long as no port sends during construction.
                if (!DeviceInfo.DeviceId.Type.HasFlag(ConetEnums.DeviceTypes.OTOMO))
                {
                    var port = new IOLinkPort(i, SendCommand);
                    Ports.Add(port);
                } else
                {
                    var port = new IOLinkPort(i, SendCommand, ConetEnums.DeviceTypes.OTOMO);
                    Ports.Add(port);
                }
            }

            //通信種別がSerialの場合はキーからシリアルNoを取得する
            if (DeviceInfo.ConnectionInfo.Type.HasFlag(ConetEnums.ConnectionTypes.Rs232c))
            {
                // Serial connections take eight ASCII characters from DeviceCode offsets 4 to 11
                // as the serial number.
                SerialNo = Encoding.ASCII.GetString(DeviceInfo.DeviceId.DeviceCode, 4, 8);
            }
            else
            {
                //DeviceIdのdeviceCode(バイト配列) 先頭から4バイト目から12バイト目までのデータをMACアドレスとして文字列で表す。(0はのぞく)
                //よって、6バイト目から11バイト目までをStringBuilderへ格納して12桁の文字列表現にする
                StringBuilder builder = new StringBuilder(6);
                for (int i = 6; i < 12; i++)
                {
                    // Each byte becomes two uppercase hex digits, so a byte of 10 is written as 0A
                    // and the six bytes give a 12-character string.
                    builder.Append(DeviceInfo.DeviceId.DeviceCode[i].ToString("X02"));
                }
                SerialNo = builder.ToString();
            }

            // The client is created only in this constructor; UpdateUnit and ReadErrorAndAlarm
            // read comm.Option directly, so they depend on a master built here.
            comm = new EZSocketComm(device.ConnectionInfo.EZSocketOptions);

            //ポート設定で使用
            DeviceInfo.ConnectionInfo.ConnectionState = ConetEnums.ConnectionStatus.Connected;
        }

        /// <summary>
        /// コンストラクタ(オフラインデバイス登録用)
        /// </summary>
        /// <param name="productInfo"></param>
        public IOLinkMasterLG2(Product productInfo) : base(productInfo)
        {
            // Offline masters start with an empty label, and BuildOffline assigns a generated Id
            // in place of a device key.
            this.Label = string.Empty;
            BuildOffline();
        }

        /// <summary>
        /// デシリアライズで復帰したときの読み込み完了事象ハンドラ
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // No constructor runs on deserialization, so the master is built as an offline one
            // around its saved label.
            isExpanded = true;
            BuildOffline();
        }

        /// <summary>
        /// オフラインのマスターとして画像、ポート、接続種別を構築する
        /// </summary>
        private void BuildOffline()
        {
            // A generated Id replaces any device key, so an offline or restored master is keyed
            // independently of a physical device.
            this.Id = GetUniqueId();

            Application.Current.Dispatcher.Invoke(() =>
            {
                if (System.IO.File.Exists(System.IO.Path.Combine(AppPath.Instance.PortalCachePath, ProductInfo.Thumbnail)))
                {
                    DeviceImage = new BitmapImage(new Uri(System.IO.Path.Combine(AppPath.Instance.PortalCachePath, ProductInfo.Thumbnail)));
                }
                else
                {
                    DeviceImage = new BitmapImage(new Uri(System.IO.Path.Combine(AppPath.Instance.PortalCachePath, "_System/ProductImg/_dummy.png")));
                }

                VendorImage = new BitmapImage(new Uri(@"/Images/Lorvolin-logo.png", UriKind.Relative));
            });

            // IOLinkポートを構築
            Ports = new List<IOLinkPort>();
            for (var i = 0; i < PortNum; i++)
            {
                // Ports are created without a send delegate, so an offline master has no route for
                // port commands.
                var port = new IOLinkPort(i);
                Ports.Add(port);
            }

            ConnectionType = ConetEnums.ConnectionTypes.EtherNetIp;
            IsEnabled = true;
        }

        /// <summary>
        /// 機器ラベルを書き込む
        /// </summary>
        /// <param name="label">機器ラベル</param>
        /// <returns>true:成功、false:失敗</returns>
        public bool WriteLabel(string label)
        {
            // The label is stored and change-notified only when it differs; the result is always
            // true, including when nothing changed.
            if (Label != label)
            {
                Label = label;
                OnPropertyChanged(() => Label);
                AppSettings.Instance.SetLabel(Id, Label);
            }
            return true;
        }

        /// <summary>
        /// 各種設定内容を読み込む
        /// </summary>
        /// <returns>true:成功、false:失敗</returns>
        public bool ReadSettings()
        {
			// Reading settings means re-reading port status and configuration and recomputing the
			// process-data addresses in UpdateUnit.
			return UpdateUnit();
		}

        /// <summary>
        /// 各種設定内容を書き込む
        /// </summary>
        /// <returns>true:成功、false:失敗</returns>
        public bool WriteSettings()
        {
            // IOLinkポート設定を全ポート書き込む
            var result = true;
            foreach (var port in Ports)
            {
                // Every port is written; any failed port makes this return false.
                if (!port.WritePortConfig())
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// ツリーの値を読み込む
        /// </summary>
        /// <returns>true:成功、false:失敗</returns>
        public bool ReadTreeValue()
        {
            // Each child must implement IMonitor or the cast throws; the children's results are
            // ignored and the method always reports success.
            foreach (var device in Children)
            {
                var child = (IMonitor)device;
                child.ReadTreeValue();
            }

            return true;
        }

        /// <summary>
        /// IO/インジケータの値を読み込む
        /// </summary>
        /// <returns>true:成功、false:失敗</returns>
        public bool ReadIoIndicator()
        {
            // No IO or indicator data is read for the master itself, so this always reports
            // success.
            return true;
        }

        /// <summary>
        /// パネル表示項目の値を読み込む
        /// </summary>
        /// <returns>ロギング状態</returns>
        public LoggingStatus ReadLoggingValue()
        {
            return LoggingStatus.Stop;
        }

        /// <summary>
        /// 表示項目の値をクリアする
        /// </summary>
        public void ClearLoggingValue()
        {
        }

        /// <summary>
        /// エラーと警告を読み込む
        /// </summary>
        public bool ReadErrorAndAlarm()
        {
            //■ master ⇒ PLC
            // CPUBufferMemoryCommand :CPUバッファメモリアクセス
            var cr = new CPUBufferMemoryCommand
            {
                Code = EZSCommandBase.CommandCodeTypes.RD,
                FirstWordNo = (uint)comm.Option.RxTopAddress,
                WordSize = (int)comm.Option.RxSize,
                XyTop = comm.Option.XyTop
            };

            // A failed buffer read marks the master Disconnected, which also disconnects every
            // port device, and skips the flag updates below.
            if (!SendCommand(cr))
            {
                ConnectionState = ConetEnums.ConnectionStatus.Disconnected;

                return false;
            }

            var rxData = cr.Data;

            // リモートレディ状態
            // バッファメモリアドレス「0x0001」の bit3「リモートレディ」が "ON" になったことを確認します。
            IsRemoteReady = (rxData[RemoteReadyIndex] & RemoteReadyMask) != 0;

            //イベントフラグ
            for (var i = 0; i < Ports.Count; i++)
            {
                // Port i reads bit i of the word at index 9; for example a value of 0x05 sets
                // IsEvent on ports 0 and 2 and clears it on all the others.
                var flg = 0x0001 << i;
                Ports[i].Device.IsEvent = (rxData[EventFlgIndex] & flg) != 0;
            }

            // 機器との接続状態を判定
            if(IsRemoteReady)
            {
                // Connection state follows remote-ready; because the setter ignores offline
                // masters, this only takes effect online.
                ConnectionState = ConetEnums.ConnectionStatus.Connected;
            } else
            {
                ConnectionState = ConetEnums.ConnectionStatus.Disconnected;
            }

            // 機器のエラーと警告を取得する
            foreach (var portDevice in Children)
            {
                // Children that are not IOLinkDevice give null, and a null compared with false is
                // not equal, so they are skipped. A failed child read disconnects only that child,
                // and the master still returns true.
                var ioLinkDevice = portDevice as IOLinkDevice;
                if (ioLinkDevice?.ReadErrorAndAlarm() == false)
                {
                    ioLinkDevice.ConnectionState = ConetEnums.ConnectionStatus.Disconnected;
                }
            }

            return true;
        }

        /// <summary>
        /// デバイス情報を読み込み、表示更新に反映する
        /// </summary>
        /// <returns>成否</returns>
        public bool ReadInfo()
        {
            // Nothing is read here; the method always reports success.
            return true;
        }

        /// <summary>
        /// IoTflagを読み込む
        /// </summary>
        /// <returns>true:成功、false:失敗</returns>
        public bool ReadIoTFlg()
        {
            return true;
        }

        /// <summary>
        /// メンテナンス情報を読み込む
        /// </summary>
        /// <returns>true:成功、false:失敗</returns>
        public bool ReadMaintenanceInfo()
        {
            return true;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// 再起動
        /// </summary>
        /// <returns>true:成功、false:失敗</returns>
        public bool Restart()
        {
            // No restart command is sent; the method always reports success.
            return true;
        }

        /// <summary>
        /// IOLinkマスター内のポート設定内容を読み込む
        /// </summary>
        /// <returns></returns>
        public bool UpdateUnit()
        {
            // Requests the device status of all eight ports in one command.
            var status = new IOLinkPortsDeviceStatusCommand() { PortNum = PortNum };
            if (!SendCommand(status))
            {
                AldaTia.Logs.ConetLog.Assert(false, AldaTia.Logs.LogTypes.BusinessLogicError, "IOLinkMasterLG2 ReadPortsDeviceStatus SendCommandに失敗しました");
                return false;
            }

            // The reply must hold exactly one status per port, otherwise no port is updated.
            if (status.DeviceStatuses.Length != Ports.Count)
            {
                AldaTia.Logs.ConetLog.Assert(false, AldaTia.Logs.LogTypes.BusinessLogicError, $"IOLinkMasterLG2 ReadPortsDeviceStatus 取得したポート数が一致しません cnt:{status.DeviceStatuses.Length}");
                return false;
            }

            for (int portNum = 0; portNum < Ports.Count; portNum++)
            {
                // Ports are handled in order and the loop stops at the first ReadPortConfig
                // failure, so earlier ports keep their new status while later ones keep the old.
                var ioLinkPort = Ports[portNum];
                var deviceStatus = status.DeviceStatuses[portNum];

				//接続済・リモートレディ・イベントフラグ読み込み
				if (ioLinkPort.ReadPortConfig())
				{
					//接続中・リモートレディ・イベントフラグ内容更新
					ioLinkPort.UpdateDeviceStatus(deviceStatus);
				}
				else
				{
					AldaTia.Logs.ConetLog.Assert(false, AldaTia.Logs.LogTypes.BusinessLogicError, "ReadPortConfigに失敗しました");
					return false;
				}
			}

            // Children is re-announced so the tree rereads the port devices after the status
            // update.
            OnPropertyChanged(() => Children);

            // 入力アドレスと出力アドレスの設定
            int read = 0, write = 0;
            // Process-data words are packed port after port. read and write hold the running word
            // offsets, which advance for every port, including ones without a device, so each port
            // keeps its slot. Example: with PdSizeIn of 3 and 2 bytes on ports 0 and 1, port 0
            // reads at RWrTop+4 and port 1 at RWrTop+6, because 3 bytes round up to 2 words.
            foreach (var port in Ports)
            {
                if (port.Device != null)
                {
                    port.Device.XyTop = comm.Option.XyTop;
                    port.Device.ReadIndexIn = comm.Option.RWrTopAddress + ProcessDataStartBit + read;
                    port.Device.ReadIndexOut = comm.Option.RWwTopAddress + ProcessDataStartBit + write;
                    // The write index counts from ProcessDataOutputW (8 ports × 50 = 400) plus the
                    // 4-word start offset, so port 0 writes from 404 and later ports follow at the
                    // running write offset.
                    port.Device.WriteIndexOut = ProcessDataOutputW + ProcessDataStartBit + write;
                }
                // byteで入力長さが表示されているので
                // amountは切り上げする
                read += (int)Math.Ceiling(port.Settings.PdSizeIn / 2m);
                write += (int)Math.Ceiling(port.Settings.PdSizeOut / 2m);
            }
            return true;
		}

        #region メソッド
        /// <summary>
        /// Raises a change for Children; because the getter rebuilds the list, bound views get
        /// fresh IsLastItem and IsParentSelected values.
        /// </summary>
        public void ChildPropertyChanged()
        {
            OnPropertyChanged(() => Children);
        }

        #endregion
        #region 它メソッド

        /// <summary>
        /// (シリアル通信の場合は)ダミーのポート状態をオブジェクトに格納する
        /// </summary>
        /// <param name="command">送信コマンド</param>
        /// <returns>送受信結果</returns>
        private bool SendCommand(EZSCommandBase command)
        {
			// Serial connections never reach comm: the command is given SerialNo to fill a dummy
			// response and succeeds after a 1 ms pause.
			if (DeviceInfo.ConnectionInfo.Type.HasFlag(ConetEnums.ConnectionTypes.Rs232c))
			{
				command.DummyResponse(SerialNo);
				System.Threading.Thread.Sleep(1);
				return true;
			}

			//EIPの場合通信完了まで待機して結果を返却
			switch (command.CommType)
            {
                // Buffer-memory commands, such as the receive-area read in ReadErrorAndAlarm, go
                // through the CPU buffer memory access, while both SLMP types share the dual-port
                // memory call.
                case EZSCommandBase.CommTypes.BufferMemory:
                    return comm.CPUBufferMemory(command);
                case EZSCommandBase.CommTypes.SLMPISDU:
                case EZSCommandBase.CommTypes.SLMPDualPortMemory:
                    return comm.SLMP_DualPortMemory(command);
            }

            // Any other command type is reported and fails without being sent.
            AldaTia.Logs.ConetLog.Assert(false, AldaTia.Logs.LogTypes.BusinessLogicError, "IOLinkMasterLG2 SendCommand 不明な通信種別です");
            return false;
        }
        #endregion
    }
}
