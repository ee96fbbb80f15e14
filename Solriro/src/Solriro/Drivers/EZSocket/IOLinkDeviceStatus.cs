namespace Solriro.Drivers.EZSocket
{
    /// <summary>
    /// デバイスステータス情報
    /// </summary>
    public class IOLinkDeviceStatus
    {
        /// <summary>
        /// PortMode
        /// </summary>
        public PortModes PortMode { get; set; }
        /// <summary>
        /// マスタサイクル
        /// </summary>
        public byte MasterCycle { get; set; }
        /// <summary>
        /// 通信モード通知
        /// </summary>
        public CommModes CommMode { get; set; }
        /// <summary>
        /// センサ入力状態
        /// </summary>
        public SensorStatusTypes SensorState { get; set; }
        /// <summary>
        /// ベンダーID
        /// </summary>
        public ushort VendorId { get; set; }
        /// <summary>
        /// DeviceID
        /// </summary>
        public uint DeviceId { get; set; }
    }
}
