/*
 * Links an IODD description to one product id within it and records its last use and favourite
 * flag. Only IODDKey, ProductId, LastUseDateTime and IsFavorite are data members, so the IODDInfo
 * object itself is not part of the serialized data. That object has to be present again before
 * ProductName or Name are read.
 */
using BelriNor.Model.Managers;
using System;
using System.Runtime.Serialization;

namespace BelriNor.ViewModel.Items
{
    /// <summary>
    /// IOLink IODD項目
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    public class IOLinkIODDItem
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IOLinkIODDItem(IODDInfo info, string productId)
        {
            // info must not be null, since its Key is copied into IODDKey here.
            this.IODD = info;
            this.IODDKey = info.Key;
            this.ProductId = productId;
        }

        /// <summary>
        /// IODD情報
        /// </summary>
        public IODDInfo IODD { get; private set; }

        /// <summary>
        /// IODDキー
        /// </summary>
        [DataMember]
        public string IODDKey { get; private set; }

        /// <summary>
        /// プロダクトID
        /// </summary>
        [DataMember]
        public string ProductId { get; private set; }

        /// <summary>
        /// プロダクト名
        /// </summary>
        public string ProductName
        {
            get
            {
                // Scans the IODD's device variants in order and returns the name of the first one
                // whose ProductId equals this item's. With no match, the name is empty.
                foreach (var item in IODD.CurrentDescription.DeviceIdentity.DeviceVariantCollection.DeviceVariants)
                {
                    if (item.ProductId == this.ProductId) { return item.Name.Value; }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// IODD名
        /// </summary>
        public string Name
        {
            get
            {
                // 前回使用有なら設定
                if (LastUseDateTime != default(DateTime))
                {
                    // A default DateTime means never used. Otherwise the last-use time is appended
                    // in the current culture's format.
                    return IODD.Key + "-" + ProductName + " LastUse:" + LastUseDateTime.ToString();
                }

                return IODD.Key + "-" + ProductName;
            }
        }

        /// <summary>
        /// 最新利用日時
        /// </summary>
        [DataMember]
        public DateTime LastUseDateTime { get; set; }

        /// <summary>
        /// お気に入りフラグ
        /// </summary>
        [DataMember]
        public bool IsFavorite { get; set; }
    }
}
