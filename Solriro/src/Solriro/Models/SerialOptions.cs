/*
 * Holds serial-line settings for a connection; every member is a value type or a string, so the
 * memberwise Clone yields an independent copy.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using static Solriro.Types.ConetEnums;

namespace Solriro.Models{

	[DataContract(IsReference=true)]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	[Serializable]
	public class SerialOptions : ICloneable{

		/// <summary>
		/// ProtocolType is not set here and keeps its enum default.
		/// </summary>
		public SerialOptions(){
			this.Baundrate = Baudrates.Unuspported;
			this.DataBit = DataBits.Unuspported;
			this.ParityBit = ParityBits.Unuspported;
			this.StopBit = StopBits.Unuspported;
			this.Port = String.Empty;
			this.DeviceAddress = 0x00;
		}

		[DataMember]
		public Baudrates Baundrate { get;set; }
		[DataMember]
		public DataBits DataBit { get; set; }
		[DataMember]
		public ParityBits ParityBit { get; set; }
		[DataMember]
		public StopBits StopBit { get; set; }
		[DataMember]
		public String Port { get; set; }
		public Int32? PortInt {
			get {
				Int32 i;
				// Removes every "COM" substring before parsing, so "COM3" gives 3, "3" gives 3,
				// and null or "COMX" gives null.
				if(this.Port != null && Int32.TryParse(this.Port.Replace("COM", String.Empty), out i)) {
					return i;
				}
				return default(Int32?);
			}
		}
		[DataMember]
		public int DeviceAddress {get;set;}

		[DataMember]
		public ProtocolTypes ProtocolType { get; set; }

		public Object Clone() {
			return this.MemberwiseClone();
		}
	}

}
