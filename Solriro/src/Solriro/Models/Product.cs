/*
 * Holds one product definition as passed to its constructor: key, name, thumbnail, tool and
 * monitor ids, WdPassword, protocol, change permissions, format strings, vendor and device ids,
 * versions, DHCP support and ports. Only ItemIds is transformed, parsed from a string on
 * construction and joined back by ItemIdsToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldaTia.Utilities;
using static Solriro.Types.ConetEnums;
using AldaTia.Utilities.Helpers;

namespace Solriro.Models{
	[Serializable]
	public class Product {
		public static readonly int SpecificProductIoLink = 0xFEE000;

		/// <summary>
		/// Stores every argument unchanged except itemIds; nothing is validated, so a null or
		/// malformed itemIds string is handled only as far as StringHelper.ToIntegerList handles
		/// it.
		/// </summary>
		public Product(int key, String name, String itemIds, String thumbnail, int toolId, int monitorId, int nameMaxLength, String wdPassword, 
			CommunicationProtocols protocol, Boolean canChangeIp, Boolean canChangeName, Boolean canChangeWdUser, String serialFormat, String venderId, 
			String deviceId, int commandVersion, int versionFormat, Boolean isDhcpSupport,int toolPort, int commPort) {

			this.Key = key;
			this.Name = name;
			this.ItemIds = StringHelper.ToIntegerList(itemIds);
			this.Thumbnail = thumbnail;
			this.ToolId = toolId;
			this.MonitorId = monitorId;
			this.NameMaxLength = nameMaxLength;
			this.WdPassword = wdPassword;
			this.Protocol = protocol;
			this.CanChangeIp = canChangeIp;
			this.CanChangeName = canChangeName;
			this.CanChangeWdUser = canChangeWdUser;
			this.SerialFormat = serialFormat;
			this.VenderId = venderId;
			this.DeviceId = deviceId;
			this.CommandVersion = commandVersion;
			this.VersionFormat = versionFormat;
			this.IsDhcpSupport = isDhcpSupport;
			this.ToolPort = toolPort;
			this.CommPort = commPort;
		}
 
		public int Key { get; private set; }
		public String Name { get; private set; }
		public List<int> ItemIds { get; private set; }
		public String Thumbnail { get; private set; }
		public int ToolId { get; private set; }
		public int MonitorId { get; private set; }
		public int NameMaxLength { get; private set; }
		public String WdPassword { get; private set; }
		public CommunicationProtocols Protocol { get; private set; }
		public Boolean CanChangeIp { get; private set; }
		public Boolean CanChangeName { get; private set; }
		public Boolean CanChangeWdUser { get; private set; }
		public String SerialFormat { get; private set; }
		public String SystemVerFormat { get; private set; }
		public String VenderId { get; private set; }
		public String DeviceId { get; private set; }
		public Int32 CommandVersion { get; private set; }
		public Int32 VersionFormat { get; private set; }
		public Boolean IsDhcpSupport { get; private set; }
		public Int32 ToolPort { get; private set; }
		public Int32 CommPort { get; private set; }

		public String ItemIdsToString() {
			// Joins with commas and no spaces, e.g. items 1, 5 and 12 give "1,5,12"; an empty list
			// gives an empty string.
			return String.Join(",", this.ItemIds);
		}
	}
}
