using BelriNor.Drivers.HLG.Command;
using System.Runtime.Serialization;

namespace BelriNor.Model
{
    /// <summary>
    /// HLG SLMP設定モデルクラス
    /// </summary>
    [DataContract(IsReference = true)]
    [System.Serializable]
    public class HLGSLMPSetting
    {
        /// <summary>
        /// ラベルの有効データ長
        /// </summary>
        [DataMember]
        public int LabelValidDataLength { get; set; }

        /// <summary>
        /// 接続先ポートNo.
        /// </summary>
        [DataMember]
        public ushort DstPortNo { get; set; }

        /// <summary>
        /// 要求先ユニットI/O No.
        /// </summary>
        [DataMember]
        public SLMPDstProcessorNoTypes DstProcessorNo { get; set; }

        /// <summary>
        /// 要求先ネットワークNo.
        /// </summary>
        [DataMember]
        public byte DstNetworkNo { get; set; }

        /// <summary>
        /// 要求先ノードNo.
        /// </summary>
        [DataMember]
        public byte DstNodeNo { get; set; }

        /// <summary>
        /// 接続先IPアドレス
        /// </summary>
        [DataMember]
        public string DstIpAddress { get; set; } = string.Empty;

        /// <summary>
        /// HLGのポート番号
        /// </summary>
        [DataMember]
        public ushort SrcPortNo { get; set; }

        /// <summary>
        /// 書き込み周期
        /// </summary>
        [DataMember]
        public ushort WriteCycle { get; set; }

        /// <summary>
        /// 自動書き込み
        /// </summary>
        [DataMember]
        public bool IsAutoWrite { get; set; }

        /// <summary>
        /// PLC用データ先頭レジスタ No
        /// </summary>
        [DataMember]
        public int StartRegisterNo { get; set; }

        /// <summary>
        /// 書込みデータ選択
        /// </summary>
        [DataMember]
        public SLMPWriteDataSelection WriteDataSelection { get; set; }

        /// <summary>
        /// PING要求回答ネットワークNo.
        /// </summary>
        [DataMember]
        public byte ServerNetworkNo { get; set; }

        /// <summary>
        /// PING要求回答ノードNo.
        /// </summary>
        [DataMember]
        public byte ServerNodeNo { get; set; }

        /// <summary>
        /// PING要求回答ポートNo.
        /// </summary>
        [DataMember]
        public ushort ServerPortNo { get; set; }
    }
}
