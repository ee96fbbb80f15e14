using IOLinkCore.Communications.Responses;

namespace IOLinkCore.Communications
{
    /// <summary>
    /// ポートのモードをあらわすクラス
    /// </summary>
    public class PortMode
    {
        /// <summary>
        /// 動作モード
        /// </summary>
        /// <remarks>Table 61 – Overview of operating modes and port phases</remarks>
        public OpeMode OpeMode { get; set; }

        /// <summary>
        /// サイクルタイム
        /// </summary>
        public byte MasterCycle { get; set; }

        /// <summary>
        /// 通信モード
        /// </summary>
        /// <remarks>Table 65 – Revision numbers of IO-Link used for data exchange between Device and Master</remarks>
        public CommMode CommMode { get; set; }

        /// <summary>
        /// 読み取り機器の状態
        /// </summary>
        public SensorState SensorStatus { get; set; }

        /// <summary>
        /// 読み取り機器のID
        /// </summary>
        public ushort VendorID { get; set; }

        /// <summary>
        /// 読み取り機器のID
        /// </summary>
        public uint DeviceID { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        internal PortMode(GetModeBody body)
        {
            // A plain copy of the decoded GETMODE reply. Byte order was already handled in
            // GetModeBody.
            this.OpeMode = body.Mode;
            this.MasterCycle = body.MasterCycle;
            this.CommMode = body.CommMode;
            this.SensorStatus = body.SensorStatus;
            this.VendorID = body.VendorID;
            this.DeviceID = body.DeviceID;
        }
    }
}
