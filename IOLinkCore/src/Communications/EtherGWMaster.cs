/*
 * Manages gateway masters reached over UDP through one static connector that all instances and
 * their ports share. Every datagram lands in the static OnDataReceived, which hands it to the
 * instance that Connect registered under its source address; otherwise the datagram feeds the
 * search handshake. Search broadcasts a discovery request, and each new responder is sent a
 * connect request. Each connect reply triggers a master-info request, and that reply marks the
 * search entry complete. Replies for an instance are split into a 5-byte header and a body and
 * passed to the base class, which stores them per port.
 */
using System;
using System.Net;
using System.Collections.Generic;
using IOLinkCore.Commons.Tools;
using System.Net.NetworkInformation;
using IOLinkCore.Communications.Requests;
using IOLinkCore.Communications.Responses;
using AldaTia.Logs;

namespace IOLinkCore.Communications
{
    /// <summary>
    /// EtherGWマスタ情報を管理するクラス
    /// </summary>
    public class EtherGWMaster : GWMasterBase
    {
        /// <summary>
        /// Created once in the static constructor and used for broadcast search, for directed
        /// requests and, through EtherGWPort, for all port traffic.
        /// </summary>
        public static readonly CommonUDPConnector Receiver;

        /// <summary>
        /// 接続中のマスタ一覧
        /// </summary>
        private static readonly Dictionary<IPAddress, EtherGWMaster> Masters;

        /// <summary>
        /// 検索で見つかったマスタ一覧
        /// </summary>
        private static readonly Dictionary<string, EtherGWMasterSearchInfo> SearchMasterList;

        /// <summary>
        /// ネットワーク上にあるすべてのマスタを格納する配列
        /// </summary>
        public static Dictionary<string, EtherGWMasterSearchInfo> SearchMasterResult
        {
            get
            {
                // Returns the live dictionary that the receive path fills under
                // lock(SearchMasterList), not a copy of it.
                return SearchMasterList;
            }
        }

        public IPAddress IP { get; }

        /// <summary>
        /// マスタを探す
        /// </summary>
        public static void Search()
        {
            try
            {
                // Search only sends; the results arrive later through OnSearchReceived and build
                // up in SearchMasterResult.
                RequestDeviceDiscovery();
            }
            catch (Exception ex)
            {
                DebugLog.OutputException(ex);
            }
        }

        /// <summary>
        /// 送信用IPアドレスはブロードキャスト
        /// </summary>
        public static void RequestDeviceDiscovery()
        {
            Request(DeviceDiscoveryRequest.Create());
        }

        public static void RequestConnect(IPEndPoint point)
        {
            byte[] data = ConnectRequest.Create();
            Request(point, data);
        }

        public static void RequestGetMasterInfo(IPEndPoint point)
        {
            byte[] data = GetMasterInfoRequest.Create();
            Request(point, data);
        }

        static EtherGWMaster()
        {
            // The receive callback is attached only after both dictionaries exist, so dispatch
            // never meets an unset dictionary.
            Receiver = new CommonUDPConnector(2000, "127.0.0.1", 1999);
            Masters = new Dictionary<IPAddress, EtherGWMaster>();
            SearchMasterList = new Dictionary<string, EtherGWMasterSearchInfo>();
            Receiver.DataReceiveAction = OnDataReceived;
        }

        /// <summary>
        /// EtherGW用マスター情報格納変数生成
        /// </summary>
        /// <param name="ip">IP</param>
        /// <param name="portCount">起動しているポート数</param>
        public EtherGWMaster(string ip, byte portCount) : base(ip, portCount)
        {
            // IPAddress.Parse throws on a malformed string, so no instance is created without a
            // valid address.
            IP = IPAddress.Parse(ip);
            var ports = new EtherGWPort[portCount];
            Ports = ports;
            // Ports are numbered 0 to portCount - 1, which matches the Results keys the base
            // constructor creates.
            for (byte portNum = 0; portNum < portCount; portNum += 1)
            {
                Ports[portNum] = new EtherGWPort(this, portNum);
            }
        }

        /// <summary>
        /// 接続解除
        /// </summary>
        public override void Disconnect()
        {
            if (!this.IsConnected)
            {
                return;
            }

            // Removing the address stops routing to this instance; later datagrams from that
            // address fall through to the search handler.
            lock (Masters)
            {
                Masters.Remove(IP);
            }
            IsConnected = false;
        }

        public override void Connect()
        {
            if (this.IsConnected)
            {
                return;
            }

            lock (Masters)
            {
                // Dictionary.Add throws if a master with the same IP is already registered, and
                // IsConnected then stays false.
                Masters.Add(IP, this);
            }
            IsConnected = true;
        }

        ~EtherGWMaster()
        {
            this.Disconnect();
        }

        private static void OnDataReceived(byte[] data, IPEndPoint point)
        {
            EtherGWMaster master;
            bool found;
            // Only the lookup is locked; the instance handler runs after the lock is released.
            lock (Masters)
            {
                found = Masters.TryGetValue(point.Address, out master);
            }
            if (found)
            {
                master?.OnDataReceived(data);
            }
            else
            {
                OnSearchReceived(data, point);
            }
        }

        private static void Request(IPEndPoint point, byte[] data)
        {
            try
            {
                Receiver.Send(data, point.Address.ToString(), point.Port);
            }
            catch (Exception ex)
            {
                DebugLog.OutputException(ex);
            }
        }

        private static void Request(byte[] data)
        {
            try
            {
                // Discovery always goes out as a broadcast to port 1999.
                Receiver.SendBroadcast(data, 1999);
            }
            catch (Exception ex)
            {
                DebugLog.OutputException(ex);
            }
        }

        private static void OnSearchReceived(byte[] data, IPEndPoint point)
        {
            // Anything shorter than the 5-byte header is dropped.
            if (data == null || data.Length < 5)
            {
                DebugLog.Output("EtherGWMaster OnSearchReceived data is Length Error", LogLevels.Debug);
                return;
            }
            var responseHeader = new byte[5];
            Buffer.BlockCopy(data, 0, responseHeader, 0, 5);

            // The first two header bytes hold the total length, header included. BitConverter
            // reads them in the machine's byte order.
            int totalLength = BitConverter.ToUInt16(responseHeader, 0);
            // The length must cover at least the header and must not exceed what arrived. Bytes
            // past it are ignored, so 12 received bytes with a length of 9 give a 4-byte body.
            if (totalLength < 5 || totalLength > data.Length)
            {
                DebugLog.Output(string.Format("EtherGWMaster OnSearchReceived length field Error L:{0} S:{1}", data.Length, totalLength), LogLevels.Debug);
                return;
            }
            var bodyLength = (ushort)(totalLength - 5);
            var responseBody = new byte[bodyLength];
            Buffer.BlockCopy(data, 5, responseBody, 0, bodyLength);
            OnSearchReceived(responseHeader, responseBody, point);
        }

        private static void OnSearchReceived(byte[] header, byte[] body, IPEndPoint point)
        {
            var response = new Response(header, body);
            // The key is the address text followed directly by the port digits, with no separator.
            string key = point.Address.ToString() + point.Port.ToString();
            switch (response.Header.Command)
            {
                case HeaderCommand.DEVICEDISCOVERY:
                    // The cast assumes Response built a DeviceDiscoveryBody for this command.
                    var ddb = (DeviceDiscoveryBody)response.Body;
                    lock (SearchMasterList)
                    {
                        if (!SearchMasterList.ContainsKey(key))
                        {
                            SearchMasterList.Add(key, new EtherGWMasterSearchInfo(point, ddb.MacAddress, ddb.DebiceId));
                        }
                        else
                        {
                            // A repeated discovery reply with the same key returns here, so a
                            // connect request is sent only while the responder has no entry yet.
                            return;
                        }
                    }
                    RequestConnect(point);
                    break;

                case HeaderCommand.CONNECT:
                    // Nothing is recorded for the connect reply; it only moves the handshake on to
                    // the master-info request.
                    RequestGetMasterInfo(point);
                    break;

                case HeaderCommand.GETMASTERINFO:
                    lock (SearchMasterList)
                    {
                        // A master-info reply from a key that is not in the list is ignored.
                        if (SearchMasterList.ContainsKey(key))
                        {
                            SearchMasterList[key].IsSearchComplete = true;

                            return;
                        }
                    }
                    break;
            }
        }

        private void OnDataReceived(byte[] data)
        {
            if (data == null || data.Length < 5)
            {
                DebugLog.Output("EtherGWMaster OnDataReceived data is Length Error", LogLevels.Debug);
                return;
            }
            var responseHeader = new byte[5];
            Buffer.BlockCopy(data, 0, responseHeader, 0, 5);

            int totalLength = BitConverter.ToUInt16(responseHeader, 0);
            // Applies the same header and length checks as the search path before the body is cut
            // out.
            if (totalLength < 5 || totalLength > data.Length)
            {
                DebugLog.Output(string.Format("EtherGWMaster OnDataReceived length field Error L:{0} S:{1}", data.Length, totalLength), LogLevels.Debug);
                return;
            }
            var bodyLength = (ushort)(totalLength - 5);
            var responseBody = new byte[bodyLength];
            Buffer.BlockCopy(data, 5, responseBody, 0, bodyLength);
            // The base class stores the response for its port and raises any matching event.
            OnDataReceived(responseHeader, responseBody);
        }
    }
}
