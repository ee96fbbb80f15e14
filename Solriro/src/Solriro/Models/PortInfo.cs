/*
 * Describes one communication port, starting as unsupported until its fields are filled in.
 */
using System;
using System.Runtime.Serialization;
using static Solriro.Types.ConetEnums;

namespace Solriro.Models{
	[DataContract(IsReference=true)]
	[Serializable]
	public class PortInfo {
		public PortInfo() {
			// The defaults are UInt16.MaxValue and the Unsupported enum members, with IsSupported
			// false.
			this.Number = UInt16.MaxValue;
			this.CommMethod = CommunicationProtocols.Unsupported;
			this.OpenMethod = OpenMethodTypes.Unsupported;
			this.ProtocolType = ProtocolTypes.Unsupported;
			this.IsSupported = false;
		}
		public UInt16 Number { get; set; }
		public CommunicationProtocols CommMethod { get; set; }
		public OpenMethodTypes OpenMethod { get; set; }
		public ProtocolTypes ProtocolType { get; set; }
		public Boolean IsSupported { get; set; }
	}

}
