/*
 * Holds the SNTP time-sync settings as a reference data contract. A new instance starts as
 * Unsupported, IPv4, with an empty address and a zero time zone offset.
 */
using System;
using System.Runtime.Serialization;
using static Solriro.Types.ConetEnums;

namespace Solriro.Models {
	/// <summary>
	/// SNTP (時刻同期) の設定
	/// </summary>
	[DataContract(IsReference = true)]
	[Serializable]
	public class Sntp {
		/// <summary>
		/// Address starts empty rather than null, so serialized settings always carry a string.
		/// </summary>
		public Sntp() {
			this.State = SntpState.Unsupported;
			this.AddressType = SntpAddressTypes.IPv4;
			this.Address = String.Empty;
		}

		/// <summary>有効/無効</summary>
		[DataMember]
		public SntpState State { get; set; }

		/// <summary>サーバーアドレスの種類</summary>
		[DataMember]
		public SntpAddressTypes AddressType { get; set; }

		/// <summary>サーバーアドレス (ASCII、最大256バイト)</summary>
		[DataMember]
		public String Address { get; set; }

		/// <summary>タイムゾーンのオフセット</summary>
		[DataMember]
		public UInt16 TimeZoneOffset { get; set; }
	}
}
