/*
 * Holds the product, live device record, version, label and serial number shared by connectable
 * devices, and gives subclasses three ways to start: from a catalog product (offline, with a fresh
 * random Id), from a connected device whose product is looked up by its product id, or empty for
 * later filling. IsOnline is true only while a device record is attached, so catalog-built objects
 * stay offline. CatalogToProductInfo later resolves the product from a catalog model name, and
 * GetUniqueId supplies random hex Ids to this class and its subclasses.
 */
using Solriro.Models;
using AldaTia.Logs;
using SolveRex.ViewModel;
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Media;

namespace BelriNor.Model
{
    /// <summary>
    /// ひげセンPro機能搭載機のクラス
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public abstract class ConetDevice : ViewModelBase
    {
        /// <summary>
        /// tpconet上での製品情報
        /// </summary>
        [DataMember]
        public Product ProductInfo { get; private set; }

        /// <summary>
        /// 機器情報
        /// </summary>
        public Device DeviceInfo { get; private set; }

        /// <summary>
        /// TP1_LT,USB,シリアルで繋がっているときはOnlineです。
        /// </summary>
        public bool IsOnline => DeviceInfo != null;

        /// <summary>
        /// バージョン
        /// </summary>
        [DataMember]
        public string Version { get; set; } = "-";

        /// <summary>
        /// 一意に定まるユニークID
        /// </summary>
        public string Id { get; protected set; }

        /// <summary>
        /// デバイスアイコン
        /// ひげコン・PX共通
        /// </summary>
        public ImageSource DeviceImage { get; protected set; }

        /// <summary>
        /// ラベル
        /// プロパティパネルなどで入力する制御機器の表示名
        /// </summary>
        [DataMember(Name = "ConetLabel")]
        public string Label { get; protected set; } = string.Empty;

        /// <summary>
        /// シリアル番号
        /// </summary>
        [DataMember(Name = "ConetSerialNo")]
        public string SerialNo { get; protected set; } = "-";


        /// <summary>
        /// Offline construction: DeviceInfo stays null, so IsOnline is false, and the Id is a new
        /// random hex string on every call.
        /// </summary>
        public ConetDevice(Product product)
        {
            ProductInfo = product;
            Id = GetUniqueId();
        }

        /// <summary>
        /// Online construction; Id is not assigned here. When the device's product id has no entry
        /// in the manager's product table, the error is logged and ProductInfo stays null for the
        /// subclass constructor that runs next.
        /// </summary>
        public ConetDevice(Device device)
        {
            DeviceInfo = device;
            if (!Solriro.Models.Managers.ConetManager.Instance.ProductInfo.TryGetValue(device.DeviceId.ProductId, out var productInfo))
            {
                ConetLog.Print(AldaTia.Logs.LogLevels.ERROR, LogTypes.ERROR, "対応していない機器です。");
                return;
            }
            ProductInfo = productInfo;
        }


        /// <summary>
        /// 内蔵したシリアル通信ができるものは、繋ぐタイミングでこっちが使われる。
        /// </summary>
        public ConetDevice()
        {

        }

        /// <summary>
        /// HgCatalogからProductInfoを取得する。
        /// </summary>
        /// <param name="catalog"></param>
        /// <param name="label"></param>
        /// <param name="serialNo"></param>
        public void CatalogToProductInfo(HGCatalog catalog, string label, string serialNo = "-")
        {
            // Model names not listed below keep productId 0 and go through the same table lookup
            // as any other id.
            var productId = 0;
            switch (catalog.ModelName)
            {
                case "SC-HG1-485":
                    productId = 0x020300;
                    break;
                case "SC-HG1-USB":
                    productId = 0x020200;
                    break;
                case "HG-TC101":
                    productId = 0x032000;
                    break;
                case "HG-TC101-P":
                    productId = 0x032001;
                    break;
                case "HG-TC111":
                    productId = 0x032002;
                    break;
                case "HG-TC111-P":
                    productId = 0x032003;
                    break;
                case "HG-TC113":
                    productId = 0x032004;
                    break;
                default:
                    break;
            }
            // On a failed lookup the method returns before touching ProductInfo, Label or
            // SerialNo, so all three keep their previous values.
            if (!Solriro.Models.Managers.ConetManager.Instance.ProductInfo.TryGetValue(productId, out var productInfo))
            {
                ConetLog.Print(AldaTia.Logs.LogLevels.ERROR, LogTypes.ERROR, "対応していない機器です。");
                return;
            }
            ProductInfo = productInfo;
            Label = label;
            SerialNo = serialNo;
        }
        /// <summary>
        /// 接続できなかった機器に表示するメッセージ
        /// </summary>
        /// <returns></returns>
        public virtual string GetComErrorMessage()
        {
            return null;
        }

        /// <summary>
        /// ユニークなIDを作成する。
        /// </summary>
        /// <returns></returns>
        protected string GetUniqueId()
        {
            // Each of the 16 GUID bytes becomes two lowercase hex digits, giving a 32-character
            // string; for example byte 0x0A is written as "0a". Bytes follow ToByteArray order,
            // which for the first three GUID fields differs from Guid.ToString order.
            var guid = Guid.NewGuid();
            var sb = new StringBuilder();
            var arr = guid.ToByteArray();
            foreach (var ii in arr)
            {
                sb.AppendFormat("{0:x2}", ii);
            }
            return sb.ToString();
        }
    }
}
