/*
 * Wraps one UdpClient bound to a fixed local port that both sends and receives, so replies to
 * anything sent arrive at the same socket. Open binds the port and starts a background receive
 * thread, and every send opens the socket first if needed. Each received datagram is passed, with
 * its sender, to DataReceiveAction on that thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AldaTia.Logs;

namespace IOLinkCore.Commons.Tools
{
    /// <summary>
    /// UDP送受信。指定のローカルポートで受信し、データグラム毎にDataReceiveActionを呼ぶ。
    /// </summary>
    public class CommonUDPConnector
    {
        private readonly int localPort;
        private readonly IPEndPoint defaultEndPoint;
        private readonly object lockObject = new object();
        private UdpClient client;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="localPort">受信ポート</param>
        /// <param name="ip">既定の送信先IP</param>
        /// <param name="port">既定の送信先ポート</param>
        public CommonUDPConnector(int localPort, string ip, int port)
        {
            this.localPort = localPort;
            // The default address is parsed here, so a malformed ip throws at construction rather
            // than at the first send.
            this.defaultEndPoint = new IPEndPoint(IPAddress.Parse(ip), port);
        }

        /// <summary>
        /// 受信時のコールバック（受信データ、送信元）。受信スレッドで呼ばれる。
        /// </summary>
        public Action<byte[], IPEndPoint> DataReceiveAction { get; set; }

        /// <summary>
        /// ブロードキャストの送信先アドレス（既定: 255.255.255.255）
        /// </summary>
        public string BroadcastAddress { get; set; } = IPAddress.Broadcast.ToString();

        /// <summary>
        /// 受信中かどうか
        /// </summary>
        public bool IsOpen
        {
            get { return client != null; }
        }

        /// <summary>
        /// ローカルポートをバインドして受信を開始する
        /// </summary>
        public void Open()
        {
            lock (lockObject)
            {
                // Already open: this avoids binding the same port twice and starting a second
                // receive thread.
                if (client != null)
                {
                    return;
                }
                var udp = new UdpClient(new IPEndPoint(IPAddress.Any, localPort));
                // Without this flag the socket refuses sends to a broadcast address, which
                // SendBroadcast needs.
                udp.EnableBroadcast = true;
                client = udp;
                // The socket is passed in rather than read from the field. The background flag
                // keeps this thread from holding the process open.
                var thread = new Thread(() => ReceiveLoop(udp)) { IsBackground = true, Name = "CommonUDPConnector" };
                thread.Start();
            }
        }

        /// <summary>
        /// 既定の送信先へ送る
        /// </summary>
        public void Send(byte[] data)
        {
            Send(data, defaultEndPoint);
        }

        /// <summary>
        /// 指定の送信先へ送る
        /// </summary>
        public void Send(byte[] data, string ip, int port)
        {
            Send(data, new IPEndPoint(IPAddress.Parse(ip), port));
        }

        /// <summary>
        /// BroadcastAddressの指定ポートへ送る
        /// </summary>
        public void SendBroadcast(byte[] data, int port)
        {
            Send(data, new IPEndPoint(IPAddress.Parse(BroadcastAddress), port));
        }

        private void Send(byte[] data, IPEndPoint point)
        {
            // 返信を受けるため、未オープンなら受信ポートを開いてから送る
            Open();
            client.Send(data, data.Length, point);
        }

        private void ReceiveLoop(UdpClient udp)
        {
            while (true)
            {
                byte[] data;
                IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    // The endpoint is reset on each pass, and Receive fills it with the sender's
                    // address.
                    data = udp.Receive(ref remote);
                }
                catch (SocketException ex)
                {
                    // ICMP port unreachable of an earlier send (Windows); keep receiving
                    DebugLog.Output("CommonUDPConnector Receive " + ex.Message, LogLevels.Debug);
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    // Disposing the socket makes Receive throw this, which ends the thread.
                    return;
                }
                try
                {
                    DataReceiveAction?.Invoke(data, remote);
                }
                catch (Exception ex)
                {
                    // Handler exceptions are logged and swallowed, so one failing callback does
                    // not stop receiving.
                    DebugLog.OutputException(ex);
                }
            }
        }
    }
}
