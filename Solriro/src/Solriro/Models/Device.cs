/*
 * Holds one device's identity, name, connection, hardware and run-time status, plus per-session
 * security state that is rebuilt rather than serialized. Members marked [DataMember] travel
 * through data-contract serialization; SecurityInfo and WdRawData do not, and OnDeserialized gives
 * a deserialized device a fresh, empty SecurityInfo.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using static Solriro.Types.ConetEnums;
using Solriro.Models.Managers;
using AldaTia.Logs;
using System.Security;

namespace Solriro.Models {
	/// <summary>
	/// 個々のデバイスの情報を格納するクラス
	/// </summary>
	[DataContract(IsReference = true)]
	[Serializable]
	public class Device {
		/// <summary>
		/// Excluded from binary, XML and data-contract serialization, so none of these serializers
		/// write the authentication state.
		/// </summary>
		[System.NonSerialized]
		[XmlIgnore]
		[IgnoreDataMember]
		private SecurityInfo securityInfo;

		/// <summary>
		/// 個々のデバイスの情報を格納するクラス
		/// </summary>
		/// <param name="id">デバイスID</param>
		/// <param name="name">装置名</param>
		/// <param name="connectionInfo">接続情報</param>
		/// <param name="hardwareInfo">ハードウェア情報</param>
		/// <param name="status">現在状態</param>
		public Device(DeviceId id, String name, ConnectionInfo connectionInfo, HardwareInfo hardwareInfo, DeviceStatus status) {
			// A null argument is only logged; construction continues and stores the null, so later
			// members such as ToString can still fail.
			if(id == null || connectionInfo == null || status == null) {
				ConetLog.Print(LogLevels.ERR, LogTypes.S, "Deviceのプロパティは全て値を持つこと。nullはNG");
			}
			this.DeviceId = id;
			this.Name = name;
			this.ConnectionInfo = connectionInfo;
			this.HardwareInfo = hardwareInfo;
			this.Status = status;
			// Every new device starts with a fresh SecurityInfo whose AuthStatus is the
			// unsupported value.
			this.SecurityInfo = new SecurityInfo();
			ResponseFilter = new byte[2] { 0xFF, 0xFF };
		}

		/// <summary>
		/// 装置名
		/// </summary>
		[DataMember]
		public String Name { get; internal set; }

		/// <summary>
		/// デバイスのID
		/// </summary>
		[DataMember]
		public DeviceId DeviceId { get; protected set; }

		/// <summary>
		/// デバイスの接続情報
		/// </summary>
		[DataMember]
		public ConnectionInfo ConnectionInfo { get; protected set; }

		/// <summary>
		/// デバイスのハードウェア情報
		/// </summary>
		[DataMember]
		public HardwareInfo HardwareInfo { get; internal set; }

		/// <summary>
		/// デバイスの動作状態
		/// </summary>
		[DataMember]
		public DeviceStatus Status { get; internal set; }

		[DataMember]
		public byte[] ResponseFilter { get; internal set; }

		[DataMember]
		public Solriro.Models.Managers.ConetManager.UpdateTypes DetectedType { get; internal set; }

		[DataMember]
		public uint NotFoundCnt { get; internal set; }

		[DataMember]
		public Sntp Sntp { get; set; }

		/// <summary>
		/// Devはデバイスのセキュリティ定義と認証情報をもつ
		/// </summary>
		public SecurityInfo SecurityInfo {
			get {
				return this.securityInfo;
			}
			// Private, so within this class only the constructor and OnDeserialized replace the
			// instance; others can change only its contents.
			private set {
				this.securityInfo = value;
			}
		}

		/// <summary>
		/// WatchDogのキー生成に必要なIP Archive、パスワードを含めた生データ
		/// </summary>
		public byte[] WdRawData {
			get;
			set;
		}
		
		/// <summary>
		/// デバイスを逆シリアル化するときに呼ばれるメソッド
		/// </summary>
		/// <param name="sc">ストリーミングコンテキスト</param>
		[OnDeserialized]
		public void OnDeserialized(StreamingContext sc) {
			this.SecurityInfo = new SecurityInfo();//メモリの配置的に正しくデシリアライズできないので、手動

		}

		public override string ToString() {
			// Needs a non-null DeviceId; a device built with a null id throws
			// NullReferenceException here.
			return this.DeviceId.DeviceCodeString;
		}
	}
}
