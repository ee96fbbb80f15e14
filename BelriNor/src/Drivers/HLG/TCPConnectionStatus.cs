namespace BelriNor.Drivers.HLG
{
    /// <summary>
    /// TCP接続の状態
    /// </summary>
    public enum TCPConnectionStatus
    {
        /// <summary>
        /// TCPクライアント生成中
        /// </summary>
        Creating = 0,

        /// <summary>
        /// 接続中
        /// </summary>
        Connecting = 1,

        /// <summary>
        /// 接続済み
        /// </summary>
        Connected = 2,

        /// <summary>
        /// 接続中断
        /// </summary>
        Disconnected = 3
    }
}
