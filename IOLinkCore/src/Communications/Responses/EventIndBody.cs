namespace IOLinkCore.Communications.Responses
{
    /// <summary>
    /// EventInd Responseをあらわすクラス 
    /// </summary>
    internal class EventIndBody : IBody
    {
        /// <summary>
        /// 初期化値
        /// PDValid 真偽値
        /// PDValidは機器が起動しているか否かの判定に使われている
        /// </summary>
        internal const byte PDVALID = 0;

        /// <summary>
        /// 受信したBodyの値（byte[]）
        /// </summary>
        public byte[] Bytes { get; }

        /// <summary>
        /// イベントのインスタンス 
        /// Table 60 – EventInd InstanceTypeValue assignments
        /// </summary>
        internal EventInstance Instance { get; }

        /// <summary>
        /// イベントのモード 
        /// Table 59 – EventInd mode assignments
        /// </summary>
        internal EventMode Mode { get; }

        /// <summary>
        /// イベントのタイプ 
        /// Appendix A.6.8 – LocalEvent definition
        /// </summary>
        internal EventType Type { get; }

        /// <summary>
        /// 送信データが有効化否か 
        /// 0 = valid, non-zero = invalid
        /// </summary>
        internal byte PDValid { get; }

        /// <summary>
        /// IO-Linkデバイスからのイベント判別
        /// 0 = Device, 1 = Master
        /// マスター実装において標準では親IO-Linkデバイスからしか受け取らないらしく、使われていない
        /// </summary>
        internal Local Local { get; }

        /// <summary>
        /// イベントのコード 
        /// （IO-Link Spec 8.3.1.2）
        /// </summary>
        internal ushort EventCode { get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="body">受信したBodyの値（byte[]）</param>
        internal EventIndBody(byte[] body)
        {
            // Needs at least 7 bytes. EventCode comes from bytes 5 and 6 in big-endian order,
            // the same order GetModeBody uses.
            this.Bytes = body;
            this.Instance = (EventInstance) body[0];
            this.Mode = (EventMode) body[1];
            this.Type = (EventType) body[2];
            this.PDValid = body[3];
            this.Local = (Local) body[4];
            this.EventCode = (ushort) ((body[5] << 8) | body[6]);
        }
    }
}
