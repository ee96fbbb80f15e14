/*
 * Identifies a device by a fixed 12-byte code. The code's hex form serves as the device's
 * dictionary key and display text, and its first three bytes give the product code.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using static Solriro.Types.ConetEnums;

namespace Solriro.Models {
	/// <summary>
	/// 12バイトのデバイスコードで表すデバイスID。先頭3バイトが機種コード (ビッグエンディアン)。
	/// </summary>
	[DataContract(IsReference = true)]
	[Serializable]
	public class DeviceId {
		/// <summary>デバイスコードのバイト数</summary>
		public const int Length = 12;

		/// <summary>全宛先 (ブロードキャスト) を表すID: 12バイトすべて 0xFF</summary>
		public static DeviceId MaxValue {
			// Each read of this property builds a new instance, so two reads return different
			// objects with equal keys.
			get { return new DeviceId(Enumerable.Repeat<byte>(0xFF, Length).ToArray()); }
		}

		/// <summary>
		/// デバイスコードからIDを作る。12バイトに満たない分は0で埋め、超える分は切り捨てる。
		/// </summary>
		public DeviceId(byte[] deviceCode) {
			this.DeviceCode = new byte[Length];
			// The code is copied into a new array, so later changes to the caller's array do not
			// affect the ID. A null code throws.
			Array.Copy(deviceCode, this.DeviceCode, Math.Min(deviceCode.Length, Length));
		}

		/// <summary>デバイスコード (12バイト)</summary>
		[DataMember]
		public byte[] DeviceCode { get; private set; }

		/// <summary>デバイスの種別</summary>
		[DataMember]
		public DeviceTypes Type { get; set; }

		/// <summary>機種コード: 先頭3バイト (例 00 31 00 → 0x3100)</summary>
		public int ProductId {
			// Bytes beyond the first three do not affect the product code.
			get { return (this.DeviceCode[0] << 16) | (this.DeviceCode[1] << 8) | this.DeviceCode[2]; }
		}

		/// <summary>デバイスコードの16進文字列 (24文字)</summary>
		public string DeviceCodeString {
			get { return BitConverter.ToString(this.DeviceCode).Replace("-", String.Empty); }
		}

		/// <summary>デバイスを一意に表すキー</summary>
		public string Key {
			get { return this.DeviceCodeString; }
		}

		public override string ToString() {
			return this.DeviceCodeString;
		}
	}
}
