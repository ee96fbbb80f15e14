using IOLinkCore.Communications.Responses;
using System;

namespace IOLinkCore.Communications
{
    /// <summary>
    /// マスター内部で発生したイベントをあらわすクラス
    /// </summary>
    public class MasterEvent
    {
        /// <summary>
        /// 時間
        /// </summary>
        public DateTime Time { get; }

        /// <summary>
        /// ポート番号
        /// </summary>
        public byte PortNum { get; }

        /// <summary>
        /// イベントコード
        /// </summary>
        /// <remarks>IO-Link Spec 8.3.1.2</remarks>
        public byte EventCode { get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="portNum">ポート番号</param>
        /// <param name="body">受信したイベントメッセージ</param>
        internal MasterEvent(byte portNum, LocalEventBody body)
        {
            // The time is local time when this object is built, not a time sent by the master.
            this.Time = DateTime.Now;
            this.PortNum = portNum;
            // Only the one-byte local event code from the body is kept.
            this.EventCode = body.LocalEvent;
        }
    }
}
