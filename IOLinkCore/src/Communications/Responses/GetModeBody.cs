using System;

namespace IOLinkCore.Communications.Responses
{
    /// <summary>
    /// GetModeをあらわすクラス
    /// </summary>
    internal class GetModeBody : IBody
    {
        #region Const

        /// <summary>
        /// getModeBodyのResponseで成功を表す値
        /// </summary>
        internal const int ResultSuccess = (int) IOLinkResult.Success;

        #endregion

        #region Properties

        /// <summary>
        /// 受信したBodyの値（byte[]）
        /// </summary>
        public byte[] Bytes { get; }

        /// <summary>
        /// 操作の処理結果
        /// </summary>
        internal byte Result { get; }

        /// <summary>
        /// 動作モード
        /// Table 61 – Overview of operating modes and port phases
        /// </summary>
        internal OpeMode Mode { get; }

        /// <summary>
        /// サイクルタイム
        /// </summary>
        internal byte MasterCycle { get; }

        /// <summary>
        /// 通信モード
        /// Table 65 – Revision numbers of IO-Link used for data exchange between Device and Master
        /// </summary>
        internal CommMode CommMode { get; }

        /// <summary>
        /// 状態
        /// </summary>
        internal SensorState SensorStatus { get; }

        /// <summary>
        /// 接続機器のベンダーのID
        /// </summary>
        internal ushort VendorID { get; }

        /// <summary>
        /// 接続機器の機体のID
        /// </summary>
        internal uint DeviceID { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="body">受信したBodyの値（byte[]）</param>
        internal GetModeBody(byte[] body)
        {
            this.Bytes = body;
            this.Result = body[0];
            // Only the low 4 bits hold the mode; the upper bits are masked off.
            this.Mode = (OpeMode) (body[1] & 0x0f);
            this.MasterCycle = body[2];
            this.CommMode = (CommMode) body[3];
            this.SensorStatus = (SensorState) body[4];

            // VendorID Big endian -> Littel endian
            if (BitConverter.IsLittleEndian)
            {
                this.VendorID = BitConverter.ToUInt16(new[] {body[0x06], body[0x05]}, 0);
            }
            else
            {
                this.VendorID = BitConverter.ToUInt16(new[] {body[0x05], body[0x06]}, 0);
            }

            // DeviceID Big endian -> Littel endian
            if (BitConverter.IsLittleEndian)
            {
                this.DeviceID = BitConverter.ToUInt32(new[] {body[0x09], body[0x08], body[0x07], (byte) 0}, 0);
            }
            else
            {
                this.DeviceID = BitConverter.ToUInt32(new[] {body[0x07], body[0x08], body[0x09], (byte) 0}, 0);
            }
        }

        #endregion
    }
}
