/*
 * Describes one error or warning reported by a device: product, code, sub-code, parameter strings
 * and notification type.
 */
using System;
using System.Runtime.Serialization;
using static Solriro.Types.ConetEnums;

namespace Solriro.Models{
	/// <summary>
	/// No member has [DataMember], so a data-contract serializer writes none of the values; only
	/// Type can change after construction.
	/// </summary>
	[DataContract(IsReference = true)]
	[Serializable]
	public class DeviceError {
		public DeviceError() {

		}

		public DeviceError(int productId,
			int code, int subCode, string[] parameterValue,
			DeviceNotifyTypes type) {
			this.ProductId = productId;
			this.Code = code;
			this.SubCode = subCode;
			this.ParameterValue = parameterValue;
			this.Type = type;
		}

		public int ProductId { get; private set; }
		public int Code { get; private set; }
		public int SubCode { get; private set; }
		public String[] ParameterValue { get; private set; }
		public DeviceNotifyTypes Type { get; set; }
	}
}
