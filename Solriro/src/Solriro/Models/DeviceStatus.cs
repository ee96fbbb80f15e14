using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.Serialization;
using AldaTia.Models.Managers;
using static Solriro.Types.ConetEnums;

namespace Solriro.Models{
	/// <summary>
	/// デバイスの状態を格納するクラス
	/// </summary>
	[DataContract(IsReference=true)]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	[Serializable]
	public class DeviceStatus{
		/// <summary>
		/// 0xFFFF marks an error report the device does not support, while 0x0000 means there is no
		/// error.
		/// </summary>
		public static readonly UInt16 NoError = 0x0000;
		public static readonly UInt16 UnsupportedError = 0xFFFF;
		public static readonly UInt16 NoPushInfo = 0x0000;
		/// <summary>
		/// For pushes the unsupported marker is 0x00FF, not 0xFFFF.
		/// </summary>
		public static readonly UInt16 UnsupportedPushInfo = 0x00FF;

		/// <summary>
		/// データを初期化し、デバイスの状態を格納するクラスのインスタンスを生成
		/// </summary>
		public DeviceStatus() {
			this.Errors = new List<DeviceError>();
			this.Warnings = new List<DeviceError>();
			this.Pushes = new List<DeviceEvent>();
			this.Operation = OperationTypes.Unsupported;
			this.ToolControl = ToolCtrlTypes.UnControl;
			// The counters are created in the constructor only, and DataContract deserialization
			// skips constructors, so they are null after a round trip.
			this.ErrorCounter = new CounterManager<byte>();
			this.WarningCounter = new CounterManager<byte>();
			this.PushCounter = new CounterManager<byte>();
			this.SimpleSearchCounter = new CounterManager<byte>();
		}

		public CounterManager<byte> SimpleSearchCounter {
			get;
			private set;
		}

		public UInt32 RunTime {
			get;
			set;
		}

		public DateTime ClockTime {
			get;
			set;
		}

		/// <summary>
		/// プログラムの実行状態
		/// </summary>
		[DataMember]
		public OperationTypes Operation {
			get;
			set;
		}

		public ToolCtrlTypes ToolControl {
			get;
			set;
		}

		/// <summary>
		/// 連携モード
		/// </summary>
		[DataMember]
		public LinkModes LinkMode { get; internal set; }

		public IoTFlagTypes IotFlagType {
			get;
			set;
		}

		public int PushGetRetryCount {
			get;
			set;
		}

		public Byte ErrorNum {
			get;
			set;
		}
		public Byte WarningNum {
			get;
			set;
		}

		/// <summary>
		/// デバイスの現在見出されているエラーの格納リスト
		/// </summary> 
		
		public List<DeviceError> Errors { get; set; }

		/// <summary>
		/// Adds the error unless one with the same code and type is listed already, so an error
		/// that a device keeps reporting is listed once.
		/// </summary>
		public void AddError(DeviceError error) {
			if (!this.Errors.Any(e => e.Code == error.Code && e.Type == error.Type)) {
				this.Errors.Add(error);
			}
		}

		/// <summary>
		/// デバイスの現在見出されている警告の格納リスト
		/// </summary>
				
		public List<DeviceError> Warnings { get; set; }

		/// <summary>
		/// デバイスから得たプッシュ情報
		/// </summary>
		
		public List<DeviceEvent> Pushes { get; set; }

		/// <summary>
		/// create when get instance
		/// </summary>
		public CounterManager<byte> ErrorCounter { get; set; }
		public CounterManager<byte> WarningCounter { get; set; }
		public CounterManager<byte> PushCounter { get; set; }
	}
}
