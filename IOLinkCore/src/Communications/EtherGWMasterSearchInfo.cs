/*
 * Records one search responder: the reply's endpoint, the MAC and device id arrays as received,
 * and IsSearchComplete. EtherGWMaster sets IsSearchComplete when this responder's master-info
 * reply arrives.
 */
using IOLinkCore.Commons.Tools;
using System.Net;
using AldaTia.Logs;
namespace IOLinkCore.Communications
{
    /// <summary>
    /// EtherGWのマスター情報管理クラス
    /// </summary>
    public class EtherGWMasterSearchInfo
    {
        /// <summary>
        /// EtherGWのマスター検索結果格納変数生成
        /// </summary>
        /// <param name="ip">送信元IPアドレス</param>
        /// <param name="macAddress">Mac Address</param>
        /// <param name="deviceId">DeviceId</param>
        public EtherGWMasterSearchInfo(IPEndPoint ip, byte[] macAddress, byte[] deviceId)
        {
            // The arrays are stored by reference, not copied.
            IP = ip;
            MacAddress = macAddress;
            DeviceId = deviceId;
        }

        /// <summary>
        /// 検索が完了したかどうか
        /// </summary>
        public bool IsSearchComplete { get; set; }

        public IPEndPoint IP { get; private set; }

        public byte[] MacAddress { get; private set; }

        public byte[] DeviceId { get; private set; }
    }
}
