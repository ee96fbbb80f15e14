using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using static Solriro.Types.ConetEnums;

namespace Solriro.Models{
	/// <summary>
	/// イーサネット接続の情報
	/// </summary>
	[DataContract(IsReference = true)]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	[Serializable]
	public class ConnectionInfo{
		/// <summary>
		/// 接続情報クラスのインスタンスを作成
		/// </summary>
		public ConnectionInfo() {
			// Every new connection starts with one default IPv4 entry and one default IPv6 entry,
			// so index 0 can be read without a length check.
			this.Type = ConnectionTypes.Other;
			// A null Hop stands for a direct connection with no relay node.
			this.Hop = null;
			this.IPv4 = new List<EthernetOptions>() { new EthernetOptions() };
			this.IPv6 = new List<EthernetOptions>() { new EthernetOptions() };
			this.SerialOptions = new SerialOptions();
			this.LockStatusQueryId = 0;
		}

		/// <summary>
		/// 通信経路の種類
		/// </summary>
		[DataMember]
		public ConnectionTypes Type {get; set;}
		
		/// <summary>
		/// 踏台ノードのデバイスID
		/// </summary> 
		[DataMember]
		public DeviceId Hop { get; set; }

		/// <summary>
		/// IPv4設定
		/// </summary>
		[DataMember]
		public List<EthernetOptions> IPv4 { get; set; }

		/// <summary>
		/// IPv6設定
		/// </summary>
		[DataMember]
		public List<EthernetOptions> IPv6 { get; set; }

		/// <summary>
		/// シリアル設定
		/// </summary>
		[DataMember]
		public SerialOptions SerialOptions { get; set; }

		/// <summary>
		/// EZSocket設定
		/// </summary>
		public EZSocketOptions EZSocketOptions { get; set; }
		/// <summary>
		/// 接続状態
		/// </summary>
		[DataMember]
		public ConnectionStatus ConnectionState { get; set; }

		/// <summary>
		/// This is not a DataMember, so it is lost on round trip.
		/// </summary>
		public ExpantionDispPosTypes ExpantionDispPos { get; set; }

		/// <summary>
		/// IO-Linkマスタ時のポート番号（初期値はデバイスマネージャに依存）
		/// </summary>
		[DataMember]
		public Byte IoLinkPortNumber { get; set; }

		/// <summary>
		/// ロックステータス照会時の番号を保持する
		/// </summary>
		public byte LockStatusQueryId { get; internal set; }
	}
}
