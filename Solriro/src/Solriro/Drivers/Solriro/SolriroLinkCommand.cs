/*
 * Builds the request payload for a LINK command: a response filter, a one-byte wait time and one
 * fixed-layout entry for each device to link. The constructor stores the filter, timeout and
 * device list, and GetRequestDataBytes writes them out in that order. The command code is always
 * Link. The command only goes out: any attempt to parse response data throws
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solriro.Models;
using Solriro.Types;
using CustomControls = AldaTia.CustomControls;

namespace Solriro.Drivers.Solriro
{
    /// <summary>
    /// LINK要求コマンドを生成します。
    /// </summary>
    internal class SolriroLinkCommand : ConetCommandBase
    {
        private byte[] respFilter;  // コマンド応答フィルタ
        private List<DeviceId> linkSelectedDevices;  //　応答待ちデバイス
        private int timeout;   // 応答待ち時間(単位はミリ秒)

        /// <summary>
        /// LINK送信用のコマンドを構成します。
        /// LINK送信用のコマンドにはデバイスIDが必要であるため、変換時にはきデバイスIDを指定して変換する必要があります。
        /// </summary>
        /// <param name="responceFilter"></param>
        /// <param name="timeout"></param>
        /// <param name="linkDev"></param>
        /// <param name="security">送信セキュリティの情報。平文送信または暗号化通信を行う場合に指定します。</param>
        internal SolriroLinkCommand(DeviceId srcId, byte[] responceFilter, int timeout, List<DeviceId> linkDev, Solriro.SolriroSecurityArea.TSendParameters security)
            : base(DeviceId.MaxValue, srcId, security, null)
        {
            // The filter array and device list are kept by reference, so changes the caller makes
            // to them before serialization appear in the payload.
            respFilter = responceFilter;
            this.timeout = timeout;
            this.linkSelectedDevices = linkDev;
        }
        /// <summary>
        /// リンク対象のデバイスID
        /// </summary>
        internal DeviceId DeviceId { get; private set; }
        /// <summary>
        /// リンク対象のコマンド応答フィルタ
        /// </summary>
        internal byte[] ResponceFilter { get; private set; }
        /// <summary>
        /// リンクのモード
        /// </summary>
        internal ConetEnums.LinkModes LinkMode { get; private set; }
        /// <summary>
        /// リザーブ(使用不可)
        /// </summary>
        internal byte Reserved { get; private set; }

        public override Types.ConetEnums.ConetCommandCode GetCommandCode()
        {
            return ConetEnums.ConetCommandCode.Link;
        }

        protected override Byte[] GetRequestDataBytes()
        {
            // The timeout is written as one byte in 100 ms units using integer division: 3000 ms
            // becomes 30 and 250 ms becomes 2. From 25600 ms up, only the low eight bits of the
            // quotient are kept.
            using (var ms = new CustomControls.CustomMemoryStream(true))
            {
                // コマンド応答フィルタ
                ms.Write(this.respFilter);
                // 応答まちの時間
                ms.Write((byte)(this.timeout / 100));
                // リンク対象デバイス
                foreach (var item in linkSelectedDevices)
                {
                    // リンクするデバイスID
                    ms.Write(item.DeviceCode);
                    // リンクモード
                    ms.Write((byte)ConetEnums.LinkModes.Loose);
                    // 予備
                    ms.Write(0);
                }

                // The result is the filter, then the wait byte, then one entry per device. Each
                // entry holds the device code, the Loose mode byte and a zero reserved value. With
                // an empty list, only the first two parts remain.
                return ms.ToArray();
            }
        }
        
        protected override void SetResponseDataBytes(Byte[] dataBytes)
        {
            // Throws for any input, so instances of this class can only build outgoing requests.
            throw new InvalidOperationException();
        }
    }
}
