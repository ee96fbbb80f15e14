using System.Collections.Generic;

using Solriro.Models;

using DordeLin;

namespace BelriNor.ViewModel.Items
{
	/// <summary>
	/// IoTデバイス画面でデバイスのステータスを表すデータクラスです。
	/// </summary>
	public class DeviceIoTItem : DeviceErrorItem
	{
		/// <summary>
		/// <see cref="DeviceIoTItem"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="serialNo">デバイスのシリアル番号。</param>
		/// <param name="label">デバイスのラベル。</param>
		/// <param name="error">エラー情報。</param>
		/// <param name="displayCode">表示コード。</param>
		/// <param name="title">メッセージ。</param>
		/// <param name="contents">対処方法リスト。</param>
		public DeviceIoTItem(string serialNo, string label, DeviceError error, string displayCode, string title, List<string> contents) : base(error, displayCode, title, contents)
		{
			this.SerialNo = serialNo;
			this.Label = label;
		}

		/// <summary>
		/// デバイスのシリアル番号を取得します。
		/// </summary>
		public string SerialNo { get; }

		/// <summary>
		/// デバイスのラベルを取得します。
		/// </summary>
		public string Label { get; }

		#region Object

		/// <summary>
		/// オブジェクトが等しいかどうかを判定します。
		/// </summary>
		/// <param name="obj">オブジェクト。</param>
		/// <returns>等しいかどうか。</returns>
		public override bool Equals(object obj)
		{
			// null チェックと型チェック
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}

			DeviceIoTItem o = (DeviceIoTItem)obj;
			// Equality uses the displayed fields and ignores contents, so two items with the same
			// error text and device are equal even if their remedy lists differ.
			return this.Type == o.Type && this.DisplayCode == o.DisplayCode && this.Title == o.Title && this.SerialNo == o.SerialNo && this.Label == o.Label;
		}

		/// <summary>
		/// ハッシュコードを取得します。
		/// </summary>
		/// <returns>ハッシュコード。</returns>
		public override int GetHashCode()
		{
			// Hashes the same fields Equals compares, so equal items hash alike. A null
			// DisplayCode, Title, SerialNo or Label hashes as zero, matching Equals accepting nulls.
			return this.Type.GetHashCode() ^ (this.DisplayCode?.GetHashCode() ?? 0) ^ (this.Title?.GetHashCode() ?? 0) ^ (this.SerialNo?.GetHashCode() ?? 0) ^ (this.Label?.GetHashCode() ?? 0);
		}

		#endregion
	}
}
