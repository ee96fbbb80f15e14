/*
 * A single shared instance that finds devices and keeps the list of those found. OpenConetComm
 * starts one SolriroComm per local IPv4 address. UpdateDevices then sends LAN searches over those
 * comms, adds EZSocket and mock results, and merges everything into detectedDevs by device code
 * string, counting misses per device. SetMainIpv4 sends an IP setting command over the same comms
 * and waits for the first reply. lockObject guards the comm list and the detected devices, while
 * searches and waits run on snapshots outside the lock.
 */
namespace Solriro.Models.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Threading;
    using AldaTia.Logs;
    using Solriro.Drivers.EZSocket;
    using Solriro.Drivers.Solriro;
    using Solriro.Types;
    using static Solriro.Types.ConetEnums;

    /// <summary>
    /// デバイス検索の中心。LAN (WD/Conet) の UDP 通信、EZSocket の PLC/IO-Link 検索、モックを束ね、
    /// 検出したデバイスを未検出回数とともに保持する。
    /// </summary>
    public class ConetManager
    {
        #region 列挙型
        /// <summary>
        /// 検索の種類
        /// </summary>
        [Flags]
        public enum UpdateTypes
        {
            None = 0x0000,
            /// <summary>LAN (WD 検索)</summary>
            IPv4 = 0x0001,
            /// <summary>USB (モック)</summary>
            USB = 0x0002,
            /// <summary>RS-232C (モック)</summary>
            Serial = 0x0004,
            /// <summary>RS-485 (モック)</summary>
            Rs485 = 0x0008,
            /// <summary>PLC・IO-Link マスタ (EZSocket 検索)</summary>
            IOLink = 0x0010,
            /// <summary>IO-Link マスタ LG2 (EZSocket 検索)</summary>
            IOLinkLG2 = 0x0020,
            /// <summary>LAN (WD 検索と Conet 検索)</summary>
            ConetEconet = 0x0040,
            /// <summary>RS-485 (モック)</summary>
            ConetRs485 = 0x0080,
            /// <summary>
            /// ConetAll covers every search except the EZSocket ones, and All adds the two IO-Link
            /// searches.
            /// </summary>
            ConetAll = IPv4 | USB | Serial | Rs485 | ConetEconet | ConetRs485,
            All = ConetAll | IOLink | IOLinkLG2,
        }

        /// <summary>
        /// 通信処理の結果
        /// </summary>
        public enum ComProcResult
        {
            /// <summary>完了</summary>
            Comp,
            /// <summary>ユーザー・パスワード (ロックコード) が違う</summary>
            UserError,
            /// <summary>機器がエラーを返した</summary>
            Error,
            /// <summary>応答なし</summary>
            Timeout,
        }
        #endregion

        #region フィールド
        /// <summary>
        /// Created when the class is first used; the private constructor keeps this the only
        /// instance.
        /// </summary>
        private static readonly ConetManager instance = new ConetManager();

        /// <summary>
        /// Guards comms and detectedDevs; localMachine and the settings properties are not locked.
        /// </summary>
        private readonly object lockObject = new object();

        private readonly List<SolriroComm> comms = new List<SolriroComm>();

        /// <summary>
        /// Keyed by DeviceId.DeviceCodeString. The values stay the same objects across searches, so
        /// references handed out earlier see later updates.
        /// </summary>
        private readonly Dictionary<string, Device> detectedDevs = new Dictionary<string, Device>();

        /// <summary>
        /// Built lazily by GetLocalMachine and rebuilt by UpdateLocalMachineInfo.
        /// </summary>
        private Device localMachine;
        #endregion

        private ConetManager()
        {
            // The defaults are TTL 2, a 1000 ms reply wait, and the limited broadcast address on
            // BroadcastCommand.PortNumber.
            this.Ttl = 2;
            this.ResponseTimeout = 1000;
            this.BroadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, BroadcastCommand.PortNumber);
        }

        #region プロパティ
        /// <summary>
        /// 唯一のインスタンス
        /// </summary>
        public static ConetManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 製品情報 (キーは機種コード)。null は取得失敗を表す。
        /// </summary>
        public Dictionary<int, Product> ProductInfo { get; set; }

        /// <summary>
        /// 通知情報 (機種コード → 通知コード → 通知)
        /// </summary>
        public Dictionary<int, Dictionary<int, Notification>> NotificationInfo { get; set; }

        /// <summary>
        /// モックデバイス (*.bin) のフォルダ
        /// </summary>
        public string MockPath { get; set; }

        /// <summary>
        /// Conet コマンドヘッダの TTL (既定 2: 中継 1 段まで)
        /// </summary>
        public byte Ttl { get; set; }

        /// <summary>
        /// 名称を書き込むときの文字コード
        /// </summary>
        public CharacterCodes CharacterCode { get; set; }

        /// <summary>
        /// UDP コマンドの送信先 (既定 255.255.255.255:9090)
        /// </summary>
        public IPEndPoint BroadcastEndPoint { get; set; }

        /// <summary>
        /// UDP 応答を待つ時間 (ミリ秒)
        /// </summary>
        public int ResponseTimeout { get; set; }
        #endregion

        #region ローカルマシン
        /// <summary>
        /// この PC を表すデバイス。IPv4 には稼働中の各 LAN アダプタの設定が入る。
        /// </summary>
        public Device GetLocalMachine()
        {
            if (this.localMachine == null)
            {
                this.UpdateLocalMachineInfo();
            }
            return this.localMachine;
        }

        /// <summary>
        /// LAN アダプタを読み直して、この PC を表すデバイスを作り直す。
        /// </summary>
        public void UpdateLocalMachineInfo()
        {
            // IPv4.Clear starts the list empty whatever ConnectionInfo puts there, so only the
            // addresses found below are listed.
            var info = new ConnectionInfo() { Type = ConnectionTypes.IPv4 };
            info.IPv4.Clear();
            byte[] mac = new byte[6];
            // Only adapters that are up and not loopback are read. Each of their IPv4 unicast
            // addresses becomes its own EthernetOptions, so an adapter with two addresses gives
            // two entries.
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback))
            {
                var props = nic.GetIPProperties();
                var nicMac = nic.GetPhysicalAddress().GetAddressBytes();
                foreach (var address in props.UnicastAddresses.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(x.Address)))
                {
                    var eo = new EthernetOptions();
                    eo.IpAddress = address.Address.ToString();
                    eo.LocalIpAddress = eo.IpAddress;
                    eo.Subnet = address.IPv4Mask?.ToString() ?? eo.Subnet;
                    eo.Gateway = props.GatewayAddresses.Select(x => x.Address).FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? eo.Gateway;
                    if (nicMac.Length == 6)
                    {
                        eo.MacAddress = string.Join(":", nicMac.Select(x => x.ToString("X2")));
                        // The MAC for the ID is taken only while the first entry is being added,
                        // and only if its adapter has a 6-byte address. If that adapter has none,
                        // the MAC part of the ID stays zero even when later adapters have one.
                        if (info.IPv4.Count == 0)
                        {
                            mac = nicMac;
                        }
                    }
                    info.IPv4.Add(eo);
                }
            }

            // 機種コードなし (0) と MAC アドレスからこの PC の ID を作る
            var code = new byte[DeviceId.Length];
            // Bytes 0 to 5 stay zero, so ProductId is 0. The MAC fills bytes 6 to 11: MAC
            // 00-11-22-33-44-55 gives the code string 000000000000001122334455.
            Array.Copy(mac, 0, code, 6, 6);
            var id = new DeviceId(code) { Type = DeviceTypes.Other };
            this.localMachine = new Device(id, Environment.MachineName, info, new HardwareInfo(), new DeviceStatus());
        }
        #endregion

        #region 通信の開始・停止
        /// <summary>
        /// この PC の各 IPv4 アドレスで UDP 通信を開始する。開始済みなら何もしない。
        /// </summary>
        public void OpenConetComm()
        {
            lock (this.lockObject)
            {
                // An existing comm stops a second start, so a changed adapter set needs
                // RestartConetComm. If every Start failed, the list stays empty and the next call
                // tries again.
                if (this.comms.Count > 0)
                {
                    return;
                }
                foreach (var eo in this.GetLocalMachine().ConnectionInfo.IPv4)
                {
                    var comm = new SolriroComm();
                    // Addresses whose comm fails to start are skipped without a log entry.
                    if (comm.Start(eo.IpAddress))
                    {
                        this.comms.Add(comm);
                    }
                }
            }
        }

        /// <summary>
        /// UDP 通信を停止する。
        /// </summary>
        public void StopConetComm()
        {
            lock (this.lockObject)
            {
                foreach (var comm in this.comms)
                {
                    comm.Stop();
                }
                // Clearing after stopping lets the next OpenConetComm start fresh comms.
                this.comms.Clear();
            }
        }

        /// <summary>
        /// LAN アダプタを読み直して UDP 通信を開始し直す。
        /// </summary>
        public void RestartConetComm()
        {
            // The order matters. Stopping first empties comms, so OpenConetComm does not return
            // early, and rereading the adapters before opening makes it use the current addresses.
            this.StopConetComm();
            this.UpdateLocalMachineInfo();
            this.OpenConetComm();
        }
        #endregion

        #region 検出デバイス
        /// <summary>
        /// 指定の検索を実行し、検出デバイス (デバイスコード文字列 → デバイス) を返す。
        /// 今回の検索の対象なのに見つからなかったデバイスは未検出回数を 1 増やして残す。
        /// </summary>
        public Dictionary<string, Device> UpdateDevices(UpdateTypes types)
        {
            var found = new List<Device>();

            // IPv4 and ConetEconet both lead to the LAN search; with neither flag set, no UDP
            // traffic is sent and no wait occurs.
            var lanTypes = types & (UpdateTypes.IPv4 | UpdateTypes.ConetEconet);
            if (lanTypes != UpdateTypes.None)
            {
                found.AddRange(this.SearchLan(lanTypes));
            }

            var ezTypes = types & (UpdateTypes.IOLink | UpdateTypes.IOLinkLG2);
            if (ezTypes != UpdateTypes.None)
            {
                // EZSocket search errors are logged, and the remaining searches still run.
                try
                {
                    found.AddRange(this.Detected(new EZSocketSearch().GetDevices(), ezTypes));
                }
                catch (Exception ex)
                {
                    ConetLog.Print(LogLevels.Error, LogTypes.Communication, ex);
                }
            }

            if (!string.IsNullOrEmpty(this.MockPath))
            {
                // Mocks are reloaded from MockPath on every call. A mock joins only if its
                // connection type matches a requested type, and it is stamped with that overlap.
                DeviceMockManager.LoadMocks(this.MockPath);
                foreach (var mock in DeviceMockManager.GetMockDevices())
                {
                    var mockTypes = GetMockUpdateTypes(mock.ConnectionInfo.Type) & types;
                    if (mockTypes != UpdateTypes.None)
                    {
                        mock.DetectedType = mockTypes;
                        found.Add(mock);
                    }
                }
            }

            // The merge runs under the lock, so concurrent calls and deletions do not interleave
            // with it.
            lock (this.lockObject)
            {
                var foundCodes = new HashSet<string>();
                foreach (var dev in found)
                {
                    var code = dev.DeviceId.DeviceCodeString;
                    foundCodes.Add(code);
                    Device known;
                    // A code seen twice in one search is added once and then updated from the
                    // later entry.
                    if (this.detectedDevs.TryGetValue(code, out known))
                    {
                        // 既知のデバイスは同じオブジェクトのまま最新の情報に更新する
                        known.Name = dev.Name;
                        known.HardwareInfo = dev.HardwareInfo;
                        known.Status = dev.Status;
                        known.ConnectionInfo.IPv4 = dev.ConnectionInfo.IPv4;
                        known.ConnectionInfo.LockStatusQueryId = dev.ConnectionInfo.LockStatusQueryId;
                        known.WdRawData = dev.WdRawData;
                        known.DetectedType = dev.DetectedType;
                        known.NotFoundCnt = 0;
                    }
                    else
                    {
                        dev.NotFoundCnt = 0;
                        this.detectedDevs.Add(code, dev);
                    }
                }

                // Only devices that belong to this search count a miss: a device last found by
                // IOLink is not counted when only IPv4 is searched. Counts grow until a later find
                // or ClearNotFoundCnt resets them; nothing here removes a device for missing.
                foreach (var dev in this.detectedDevs.Values)
                {
                    if ((dev.DetectedType & types) != UpdateTypes.None && !foundCodes.Contains(dev.DeviceId.DeviceCodeString))
                    {
                        dev.NotFoundCnt++;
                    }
                }

                // Returns a new dictionary so callers can enumerate it outside the lock; the
                // Device objects themselves are shared.
                return new Dictionary<string, Device>(this.detectedDevs);
            }
        }

        /// <summary>
        /// RS-485 で検出したもの以外の検出デバイスを削除する。
        /// </summary>
        public void DeleteDetectedDevsForNotRS485()
        {
            lock (this.lockObject)
            {
                var rs485 = UpdateTypes.Rs485 | UpdateTypes.ConetRs485;
                // A device counts as RS-485 if its DetectedType has either RS-485 flag. The keys
                // are copied with ToList first, because removing from a Dictionary while
                // enumerating it throws.
                foreach (var code in this.detectedDevs.Where(x => (x.Value.DetectedType & rs485) == UpdateTypes.None).Select(x => x.Key).ToList())
                {
                    this.detectedDevs.Remove(code);
                }
            }
        }

        /// <summary>
        /// 全検出デバイスの未検出回数を 0 にする。
        /// </summary>
        public void ClearNotFoundCnt()
        {
            lock (this.lockObject)
            {
                foreach (var dev in this.detectedDevs.Values)
                {
                    dev.NotFoundCnt = 0;
                }
            }
        }

        /// <summary>
        /// 検出デバイスから 1 台削除する。
        /// </summary>
        public void DeleteDetectedDev(DeviceId id)
        {
            lock (this.lockObject)
            {
                // A code that is not present is ignored.
                this.detectedDevs.Remove(id.DeviceCodeString);
            }
        }
        #endregion

        #region 設定
        /// <summary>
        /// WD の IP 設定コマンドでデバイスの IPv4 (メイン) を書き換える。
        /// コマンド Version 2 の機種は req (ラベル・ロックコード)、それ以外は user/pass を送る。
        /// </summary>
        public ComProcResult SetMainIpv4(DeviceId id, EthernetOptions eo, string user, string pass, TWdV2IpSettingRequest req)
        {
            Product product = null;
            // With ProductInfo null, or with no entry for the product code, product stays null and
            // the user/password form is sent.
            this.ProductInfo?.TryGetValue(id.ProductId, out product);
            var useV2 = req != null && product != null && product.CommandVersion == 2;

            // Opens the comms if needed, so the command can go out even before any search.
            this.OpenConetComm();
            var comms = this.GetComms();
            foreach (var comm in comms)
            {
                // Old IP setting replies are dropped first, so a stale one cannot be taken as the
                // answer.
                comm.ClearRecvQueue(WdCommandCode.IpSetting);
                // The command goes out on every local comm, and the first reply seen on any of
                // them decides the result.
                comm.EnqueueSendCommand(useV2 ? new WdIpSettingCommand(req, eo) : new WdIpSettingCommand(user, pass, eo));
            }

            var limit = DateTime.Now.AddMilliseconds(this.ResponseTimeout);
            // The queues are polled every 10 ms until ResponseTimeout ms pass. With no comms, the
            // loop waits out the full timeout and returns Timeout.
            while (DateTime.Now < limit)
            {
                foreach (var comm in comms)
                {
                    if (comm.GetRecvQueueCount(WdCommandCode.IpSetting) > 0)
                    {
                        var res = (WdIpSettingCommand)comm.DeqeueRecvQueue(WdCommandCode.IpSetting);
                        switch (res.WdErrorCode)
                        {
                            case WdError.Success:
                                return ComProcResult.Comp;
                            case WdError.UserPassword:
                            case WdError.Lockcode:
                                return ComProcResult.UserError;
                            default:
                                ConetLog.Print(LogLevels.Warn, LogTypes.Communication, "IP設定エラー: " + res.WdErrorCode);
                                return ComProcResult.Error;
                        }
                    }
                }
                Thread.Sleep(10);
            }
            return ComProcResult.Timeout;
        }
        #endregion

        #region 非公開メソッド
        private List<SolriroComm> GetComms()
        {
            lock (this.lockObject)
            {
                // Copies the list under the lock, so sending and waiting happen without holding
                // it.
                return this.comms.ToList();
            }
        }

        /// <summary>
        /// 開いている各 UDP 通信で WD 検索と Conet 検索を送り、応答をデバイスにする。
        /// </summary>
        private List<Device> SearchLan(UpdateTypes types)
        {
            var devs = new List<Device>();
            var comms = this.GetComms();
            var security = new SolriroSecurityArea.TSendParameters() { SecurityOption = SecurityOptions.NoSecurity };
            foreach (var comm in comms)
            {
                // Old search replies are cleared, so only answers to this search are collected.
                comm.ClearRecvQueue(WdCommandCode.Search);
                comm.ClearRecvQueue(ConetCommandCode.Search);
                comm.EnqueueSendCommand(new WdSearchCommand());
                if (types.HasFlag(UpdateTypes.ConetEconet))
                {
                    // The Conet search carries the PC's own DeviceId as sender and no security.
                    comm.EnqueueSendCommand(new SolriroSearchCommand(this.GetLocalMachine().DeviceId, new byte[] { 0xFF, 0xFF }, security));
                }
            }
            // Without comms it returns at once, skipping the wait.
            if (comms.Count == 0)
            {
                return devs;
            }

            // Waits the full ResponseTimeout once for all comms, then drains whatever replies have
            // queued.
            Thread.Sleep(this.ResponseTimeout);

            foreach (var comm in comms)
            {
                var local = comm.IPAddress.ToString();
                while (comm.GetRecvQueueCount(WdCommandCode.Search) > 0)
                {
                    var res = (WdSearchCommand)comm.DeqeueRecvQueue(WdCommandCode.Search);
                    // Records which local address received the reply.
                    res.ConnectionInfo.IPv4[0].LocalIpAddress = local;
                    var dev = new Device(res.DeviceId, res.UnitName, res.ConnectionInfo, res.HardwareInfo, res.DeviceStatus);
                    dev.WdRawData = res.WdRawData;
                    devs.Add(dev);
                }
                while (comm.GetRecvQueueCount(ConetCommandCode.Search) > 0)
                {
                    var res = (SolriroSearchCommand)comm.DeqeueRecvQueue(ConetCommandCode.Search);
                    // Conet replies that failed parsing, did not pass the security check, or have
                    // no connection info are dropped.
                    if (res.IsAnalysisAbnormalTermination || res.SecurityArea.RecvParameters.SecurityResult != SecurityResults.Success || res.ConnectionInfo == null)
                    {
                        continue;
                    }
                    if (res.ConnectionInfo.IPv4[0] != null)
                    {
                        res.ConnectionInfo.IPv4[0].LocalIpAddress = local;
                    }
                    var status = new DeviceStatus()
                    {
                        Operation = res.Operation,
                        ToolControl = res.ToolControl,
                        LinkMode = res.LinkMode,
                        ErrorNum = res.ErrorNum,
                        WarningNum = res.WarningNum,
                    };
                    // The Conet device ID comes from the source device code in the reply header.
                    var id = new DeviceId(res.Header.Source.DeviceCode) { Type = DeviceTypes.Conet };
                    var dev = new Device(id, res.Name, res.ConnectionInfo, res.HardwareInfo, status);
                    dev.ResponseFilter = res.ResponceFilter;
                    devs.Add(dev);
                }
            }
            // Every LAN result is stamped with all the LAN flags requested, not with the search
            // that found it.
            return this.Detected(devs, types);
        }

        /// <summary>
        /// Materialises the sequence once and stamps each device's DetectedType with types.
        /// UpdateDevices later uses that value to decide which devices a search should have found.
        /// </summary>
        private List<Device> Detected(IEnumerable<Device> devs, UpdateTypes types)
        {
            var list = devs.ToList();
            foreach (var dev in list)
            {
                dev.DetectedType = types;
            }
            return list;
        }

        /// <summary>
        /// モックの接続種別に当たる検索の種類
        /// </summary>
        private static UpdateTypes GetMockUpdateTypes(ConnectionTypes type)
        {
            var result = UpdateTypes.None;
            // IPv4, IPv6 and cloud mocks answer the LAN searches, RS-485 mocks answer both RS-485
            // flags, and CC-Link IE Field or IO-Link mocks answer both IO-Link flags. A mock that
            // is both USB and RS-485 gives USB | Rs485 | ConetRs485.
            if (type.HasFlag(ConnectionTypes.IPv4) || type.HasFlag(ConnectionTypes.IPv6) || type.HasFlag(ConnectionTypes.Cloud))
            {
                result |= UpdateTypes.IPv4 | UpdateTypes.ConetEconet;
            }
            if (type.HasFlag(ConnectionTypes.Usb))
            {
                result |= UpdateTypes.USB;
            }
            if (type.HasFlag(ConnectionTypes.Rs232c))
            {
                result |= UpdateTypes.Serial;
            }
            if (type.HasFlag(ConnectionTypes.Rs485))
            {
                result |= UpdateTypes.Rs485 | UpdateTypes.ConetRs485;
            }
            if (type.HasFlag(ConnectionTypes.CCLinkIEField) || type.HasFlag(ConnectionTypes.IoLink))
            {
                result |= UpdateTypes.IOLink | UpdateTypes.IOLinkLG2;
            }
            return result;
        }
        #endregion
    }
}
