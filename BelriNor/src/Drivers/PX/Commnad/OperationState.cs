using System.Runtime.Serialization;

namespace BelriNor.Drivers.PX.Commnad
{
    /// <summary>
    /// 動作状態
    /// </summary>
    [DataContract]
    public enum OperationState : int
    {
        /// <summary>
        /// 準備
        /// </summary>
        [EnumMember]
        Ready = 0x0000,

        /// <summary>
        /// 実行中
        /// </summary>
        [EnumMember]
        Ranging = 0x0001,

        /// <summary>
        /// 停止
        /// </summary>
        [EnumMember]
        Stop = 0x0002,

        /// <summary>
        /// 教示中
        /// </summary>
        [EnumMember]
        Teaching = 0x0003,

        /// <summary>
        /// 異常
        /// </summary>
        [EnumMember]
        Abnormal = 0x0010
    }
}
