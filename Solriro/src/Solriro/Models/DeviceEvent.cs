/*
 * Records one push event from a device, with its codes, parameters, event id and times, whether it
 * was saved, and a level.
 */
using System;
using System.Runtime.Serialization;
namespace Solriro.Models{
	/// <summary>
	/// Without [DataMember] on any property, data-contract serialization carries none of these
	/// values.
	/// </summary>
	[DataContract(IsReference =true)]
	[Serializable]
	public class DeviceEvent {
		/// <summary>
		/// Has a single member, so every event carries the same level.
		/// </summary>
		public enum Levels{
			Infomation,
		}

		public DeviceEvent() {

		}

		public DeviceEvent(Int32 productId, 
			Int32 code, Int32 subCode, String[] parameterValue, 
			UInt16 id, DateTime eventTime, Boolean isSavePush, DateTime deviceStartupTime, Levels level) {
			this.ProductId = productId;
			this.Code = code;
			this.SubCode = subCode;
			this.ParameterValue = parameterValue;
			this.Id = id;
			this.EventTime = eventTime;
			this.IsSavePush = isSavePush;
			this.DeviceStartupTime = deviceStartupTime;
			this.Level = level;
		}

		public int ProductId { get; private set; }
		public int Code { get; private set; }
		public int SubCode { get; private set; }
		public String[] ParameterValue { get; private set; }
		public UInt16 Id { get; private set; }
		public DateTime EventTime { get; private set; }
		public Levels Level { get; private set; }
		public DateTime DeviceStartupTime { get; set; }
		public Boolean IsSavePush { get; private set; }
		/// <summary>
		/// Set by neither constructor, so it starts false and can only be assigned afterwards.
		/// </summary>
		public bool IsLastBoot { get; set; }
	}
}
