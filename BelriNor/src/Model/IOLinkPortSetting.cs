/*
 * Holds the saved settings of one IO-Link port: port mode and detail, process-data input and
 * output sizes (both 32 unless set), data storage and validation-and-backup choices, IODD version,
 * vendor and device identity, synchronisation and function id. Each stored field is a plain data
 * member with no range checks. PortModes and ValidBackupModes are not stored; they build a new
 * list of every value of their enum on each read.
 */
using Solriro.Drivers.EZSocket;
using BelriNor.Model;
using System.Collections.Generic;
using System.Linq;
using TEConcept.IOLink.IODD.Types;

namespace BelriNor.Model
{
    /// <summary>
    /// When the DataContract serializer creates an instance it does not run property initializers,
    /// so the 32 defaults hold only for objects built with new; loaded values replace them.
    /// </summary>
    [System.Serializable]
    [System.Runtime.Serialization.DataContract(IsReference = true)]
    public class IOLinkPortSetting
    {
        /// <summary>
        /// IO-Linkのポートモード一覧
        /// </summary>
        public List<PortModes> PortModes => ((PortModes[])System.Enum.GetValues(typeof(PortModes))).ToList();

        /// <summary>
        /// IO-Linkのポートモード
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public PortModes PortMode { get; set; }

        /// <summary>
        /// IO-Linkのポートモード詳細
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public PortModeDetails PortModeDetail { get; set; }

        /// <summary>
        /// PD入力サイズ
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int PdSizeIn { get; set; } = 32;

        /// <summary>
        /// Validation & Backupのモード一覧
        /// </summary>
        public List<ValidationAndBackupTypes> ValidBackupModes => ((ValidationAndBackupTypes[])System.Enum.GetValues(typeof(ValidationAndBackupTypes))).ToList();

        /// <summary>
        /// IO-Linkのデータ保存方法
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public DataStorageTypes DataStorageType { get; set; }

        /// <summary>
        /// IO-LinkのValidation & Backupモード
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public ValidationAndBackupTypes ValidationAndBackupType { get; set; }

        /// <summary>
        /// Stored along with the other port data; no initializer is given, so a new instance holds
        /// the default value of its type.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public IODDVersion IODDVersion { get; set; }

        /// <summary>
        /// ベンダーID
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public ushort VendorId { get; set; }

        /// <summary>
        /// ベンダー名
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string VendorName { get; set; }

        /// <summary>
        /// デバイスID
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public uint DeviceId { get; set; }

        /// <summary>
        /// 品番
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string ProductName { get; set; }

        /// <summary>
        /// PD出力サイズ
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int PdSizeOut { get; set; } = 32;

        /// <summary>
        /// 同期方式
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public byte Synchronisation { get; set; }

        /// <summary>
        /// ファンクションID
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public ushort FunctionID { get; set; }
    }
}
