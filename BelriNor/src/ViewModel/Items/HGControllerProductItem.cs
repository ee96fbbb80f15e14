/*
 * Describes one product chosen for an HG controller slot. The product, its cached thumbnail, its
 * output type and whether it is the parent unit are fixed when the item is built. SequenceNo and
 * IsEnabled stay editable and notify the view. The two constructors differ only in the label: one
 * uses a literal placeholder and the other a caller-supplied value.
 */
using Solriro.Models;
using BelriNor.Model;
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelriNor.ViewModel.Items
{
    /// <summary>
    /// 変更HG情報
    /// </summary>
    [Serializable]
    public class HGControllerProductItem : SolveRex.ViewModel.ViewModelBase
    {
        /// <summary>
        /// Id
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// シーケンス番号
        /// </summary>
        private int sequenceNo;

        /// <summary>
        /// JSON情報の場合も有効か
        /// </summary>
        private bool isEnabled = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HGControllerProductItem(Product product, Tuple<OutTypes, bool> controllerType)
        {
            this.Product = product;
            // The thumbnail path is the portal cache folder joined with the product's Thumbnail
            // name. The result must be an absolute path, because the Uri constructor throws
            // UriFormatException for a relative one. Under Path.Combine, a rooted Thumbnail
            // replaces the cache folder entirely.
            this.ProductImage = new BitmapImage(new Uri(Path.Combine(AppPath.Instance.PortalCachePath, this.Product.Thumbnail)));
            // Item1 of the tuple is the output type and Item2 is the parent-unit flag.
            this.OutputType = controllerType.Item1;
            this.IsParent = controllerType.Item2;
            // Without a caller-supplied label, the item carries this fixed placeholder text.
            this.Label = "LABEL";
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HGControllerProductItem(Product product, Tuple<OutTypes, bool> controllerType, string label)
        {
            this.Product = product;
            this.ProductImage = new BitmapImage(new Uri(Path.Combine(AppPath.Instance.PortalCachePath, this.Product.Thumbnail)));
            this.OutputType = controllerType.Item1;
            this.IsParent = controllerType.Item2;
            this.Label = label;
        }

        /// <summary>
        /// コントローラ情報
        /// </summary>
        public Product Product { get; private set; }

        /// <summary>
        /// 商品サムネイル
        /// </summary>
        public ImageSource ProductImage { get; private set; }

        /// <summary>
        /// 出力タイプ
        /// </summary>
        public OutTypes OutputType { get; private set; }

        /// <summary>
        /// 親機か
        /// </summary>
        public bool IsParent { get; private set; }

        /// <summary>
        /// ラベル
        /// </summary>
        public string Label { get; private set; }

        /// <summary>
        /// シーケンス番号
        /// </summary>
        public int SequenceNo
        {
            get
            {
                return this.sequenceNo;
            }

            set
            {
                this.sequenceNo = value;
                base.OnPropertyChanged(() => SequenceNo);
            }
        }

        /// <summary>
        /// JSON情報の場合も有効か
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
            set
            {
                this.isEnabled = value;
                base.OnPropertyChanged(() => IsEnabled);
            }
        }
    }
}
