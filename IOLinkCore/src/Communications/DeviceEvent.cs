/*
 * Turns a received event body into an immutable record stamped with the port number and the local
 * receive time. It can only be built inside the library, for example when a master receives an
 * ALEVENTIND response.
 */
using System;
using IOLinkCore.Communications.Responses;
using IOLinkCore.Commons.Tools;

namespace IOLinkCore.Communications
{
    /// <summary>
    /// デバイスイベント情報を保持するクラス
    /// </summary>
    public class DeviceEvent
    {
        public DateTime Time { get; }

        /// <summary>
        /// ポート番号
        /// </summary>
        public byte PortNum { get; }

        /// <summary>
        /// デバイスイベント種別
        /// </summary>
        public EventInstance Instance { get; }

        /// <summary>
        /// デバイスイベントモード
        /// </summary>
        public EventMode Mode { get; }

        /// <summary>
        /// デバイスイベント要因
        /// </summary>
        public EventType Type { get; }

        /// <summary>
        /// プロセスデータの入力の有無
        /// </summary>
        public bool PDValid { get; }

        /// <summary>
        /// デバイスイベント発行種別
        /// </summary>
        public Local Local { get; }

        /// <summary>
        /// イベントコード。
        /// EventQualifierの詳細コードを含む。
        /// </summary>
        public ushort EventCode { get; }

        internal DeviceEvent(byte portNum, EventIndBody body)
        {
            // Time is the host's local clock when this object is built, not a time reported by the
            // device.
            Time = DateTime.Now;
            PortNum = portNum;
            Instance = body.Instance;
            Mode = body.Mode;
            Type = body.Type;
            // The raw byte maps inverted: 0x00 becomes true, and any other value becomes false.
            this.PDValid = body.PDValid == 0x00 ? true : false;
            this.Local = body.Local;
            EventCode = body.EventCode;
        }
    }
}
