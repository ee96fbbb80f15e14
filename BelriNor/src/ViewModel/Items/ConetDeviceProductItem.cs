using System.Windows.Media;
using Solriro.Models;
using static Solriro.Types.ConetEnums;

using BelriNor.Model.Managers;

using SolveRex.ViewModel;

namespace BelriNor.ViewModel.Items
{
	/// <summary>
	/// デバイス一覧の各アイテムを表すビューモデルです。
	/// </summary>
	public class ConetDeviceProductItem : ViewModelBase
	{
		#region コンストラクタ

		/// <summary>
		/// <see cref="ConetDeviceProductItem"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="product">コネットデバイスの情報。</param>
		/// <param name="connectionType">コネットデバイスの接続タイプ。</param>
		public ConetDeviceProductItem(Product product, ConnectionTypes connectionType)
		{
			this.Product = product;
			// Only the thumbnail key is stored in Product; the image is looked up once here.
			this.ProductImage = AppManager.Instance.GetDeviceImage(this.Product.Thumbnail);
			this.ConnectionType = connectionType;
			// ProductCode is never assigned here, so it stays 0.
			this.ProductName = product.Name;
		}
		#endregion

		#region プロパティ

		/// <summary>
		/// コネットデバイスの製品情報を取得します。
		/// </summary>
		public Product Product { get; private set; }

		/// <summary>
		/// IOT製品一覧の画像の<see cref="ImageSource"/>型の値を取得・設定します。
		/// </summary>
		public ImageSource ProductImage { get; private set; }

		/// <summary>
		/// コネットデバイスの接続タイプの値を取得します。
		/// </summary>
		public ConnectionTypes ConnectionType { get; private set; }

		/// <summary>
		/// コネットデバイスの名前を表す<see cref="string"/>型の値を取得します。
		/// </summary>
		public string ProductName { get; private set; }

		/// <summary>
		/// コネットデバイスの製品コードを表す<see cref="int"/>型の値を取得します。
		/// </summary>
		public int ProductCode { get; private set; }

		#endregion
	}
}
