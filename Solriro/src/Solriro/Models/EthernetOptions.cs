/*
 * Holds the Ethernet settings of one device or local adapter as text, along with DHCP and DNS
 * modes and two PortInfo entries. The members marked DataMember are the ones serialised through
 * DataContract.
 */
using System;
using System.Runtime.Serialization;
using static Solriro.Types.ConetEnums;

namespace Solriro.Models {
	/// <summary>
	/// イーサネット (IPv4/IPv6) の設定
	/// </summary>
	[DataContract(IsReference = true)]
	[Serializable]
	public class EthernetOptions {
		/// <summary>
		/// 未設定のアドレスは "0.0.0.0"、DHCP/DNS は未サポート、ポートは未割当てで始まる。
		/// </summary>
		public EthernetOptions() {
			// The address fields start as all-zero text rather than null. ConetManager keeps these
			// values when an adapter reports no mask or gateway.
			this.IpAddress = "0.0.0.0";
			this.Subnet = "0.0.0.0";
			this.Gateway = "0.0.0.0";
			this.PreferredDns = "0.0.0.0";
			this.AlternateDns = "0.0.0.0";
			this.MacAddress = "00:00:00:00:00:00";
			// Only LocalIpAddress starts empty; ConetManager fills it with the PC address through
			// which the device was found.
			this.LocalIpAddress = String.Empty;
			this.Dhcp = DhcpMode.Unsupported;
			this.Dns = DnsMode.Unsupported;
			// Both ports get fresh objects, so each instance owns its own PortInfo.
			this.Port1 = new PortInfo();
			this.Port2 = new PortInfo();
		}

		/// <summary>IPアドレス</summary>
		[DataMember]
		public String IpAddress { get; set; }

		/// <summary>サブネットマスク (IPv6 はプレフィックス長)</summary>
		[DataMember]
		public String Subnet { get; set; }

		/// <summary>デフォルトゲートウェイ</summary>
		[DataMember]
		public String Gateway { get; set; }

		/// <summary>MACアドレス ("XX:XX:XX:XX:XX:XX")</summary>
		[DataMember]
		public String MacAddress { get; set; }

		/// <summary>DHCP</summary>
		[DataMember]
		public DhcpMode Dhcp { get; set; }

		/// <summary>DNS</summary>
		[DataMember]
		public DnsMode Dns { get; set; }

		/// <summary>優先DNSサーバー</summary>
		[DataMember]
		public String PreferredDns { get; set; }

		/// <summary>代替DNSサーバー</summary>
		[DataMember]
		public String AlternateDns { get; set; }

		/// <summary>デバイスを検出したPC側のIPアドレス</summary>
		[DataMember]
		public String LocalIpAddress { get; set; }

		/// <summary>ポート1 (ツールポート)</summary>
		[DataMember]
		public PortInfo Port1 { get; set; }

		/// <summary>ポート2 (通信ポート)</summary>
		[DataMember]
		public PortInfo Port2 { get; set; }
	}
}
