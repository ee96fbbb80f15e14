/*
 * Captures a slave layout chosen from a CPU description: the constructor picks a unit and a slave
 * by index and copies the slave's station number and its Rx, Ry, RWr and RWw offsets and sizes
 * into serializable properties. The source objects are kept only in non-serialized fields, so
 * after deserialization the internal accessors return null while the copied numbers remain.
 */
using System;
using System.IO.Ports;
using Solriro.Types;									// ConetEnums　に依存
using AldaTia.Logs;						// ConetLogに依存
using EZSocketWrapper; // EZSocket 依存

namespace Solriro.Models {
	[System.Runtime.Serialization.DataContract(IsReference = true)]
	[System.Serializable]
	public class EZSocketOptions {
		[System.NonSerialized]
		private readonly CPUINFO cpuInfo;
		[System.NonSerialized]
		private readonly PlcUnitInfo plcUnitInfo;
		[System.NonSerialized]
		private readonly CcSlaveInfo ccSlaveInfo;

		public EZSocketOptions(CPUINFO cpuinfo, int unitListIndex, int slaveInfosIndex) {
			// A null cpuinfo leaves every property at zero and every accessor null.
			if(cpuinfo == null) {
				return;
			}

			cpuInfo = cpuinfo;
			plcUnitInfo = cpuinfo.UnitList[unitListIndex];
			// Must follow the plcUnitInfo assignment because it reads through PlcUnitInfo; an
			// index outside either list throws.
			ccSlaveInfo = this.PlcUnitInfo.SlaveInfos[slaveInfosIndex];

			this.XyTop = this.PlcUnitInfo.XyTop;
			this.StationNum = this.CCSlaveInfo.StationNum;

			// Offsets are cast to int here, while the sizes below are copied as uint.
			this.RxTopAddress = (int)this.CCSlaveInfo.rxOffset;
			this.RyTopAddress = (int)this.CCSlaveInfo.ryOffset;
			this.RWrTopAddress = (int)this.CCSlaveInfo.rwrOffset;
			this.RWwTopAddress = (int)this.CCSlaveInfo.rwwOffset;

			this.RxSize = this.CCSlaveInfo.rxSize;
			this.RySize = this.CCSlaveInfo.rySize;
			this.RWrSize = this.CCSlaveInfo.rwrSize;
			this.RWwSize = this.CCSlaveInfo.rwwSize;
		}

		[System.Runtime.Serialization.DataMember]
		public int XyTop { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int StationNum { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int RxTopAddress { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int RyTopAddress { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int RWrTopAddress { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int RWwTopAddress { get; set; }

		[System.Runtime.Serialization.DataMember]
		public uint RxSize { get; set; }

		[System.Runtime.Serialization.DataMember]
		public uint RySize { get; set; }

		[System.Runtime.Serialization.DataMember]
		public uint RWrSize { get; set; }

		[System.Runtime.Serialization.DataMember]
		public uint RWwSize { get; set; }

		internal CPUINFO CPUINFO { get { return this.cpuInfo; } }
		internal PlcUnitInfo PlcUnitInfo { get { return this.plcUnitInfo; } }
		internal CcSlaveInfo CCSlaveInfo { get { return this.ccSlaveInfo; } }
	}

}
