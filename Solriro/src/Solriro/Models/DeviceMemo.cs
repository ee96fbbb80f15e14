/*
 * Keeps a device's memo as a list of typed content entries tied to a device code, with an id and a
 * last-write time set at creation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using AldaTia.Models;
using static Solriro.Types.ConetEnums;
using AldaTia.Utilities.Helpers;
using Solriro.Models.Managers;
using AldaTia.Logs;
using AldaTia.Utilities;

namespace Solriro.Models{
	[DataContract(IsReference = true)]
	public class DeviceMemo {
		public DeviceMemo(string deviceCode) {
			Id = Guid.NewGuid();
			DeviceCode = deviceCode;
			Contents = new List<DeviceMemoContent>();
			// Local time, not UTC.
			LastWriteTime = DateTime.Now;
		}

		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public String DeviceCode { get; private set; }

		[DataMember]
		public DateTime LastWriteTime { get; set; }

		[DataMember]
		public List<DeviceMemoContent> Contents { get; set; }

		public DeviceMemoContent GetContent(DeviceMemoTypes type) {
			// Returns the first entry with that memo type, or null when none exists, so any later
			// entry of the same type is never returned here.
			return this.Contents.Find(data => data.MemoType == type);
		}
	}

	[DataContract(IsReference=true)]
	public class DeviceMemoContent {
		[DataMember]
		public DeviceMemoTypes MemoType { get; set; }

		[DataMember]
		public object Data { get; set; }
	}
}
