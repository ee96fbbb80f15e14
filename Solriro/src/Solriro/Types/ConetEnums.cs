/*
 * Collects the shared enums for protocol command codes, connection and device kinds, serial and
 * network settings, register ids and result codes, nested in one static class so callers write
 * ConetEnums.Name. Members tagged with ConetEnumDisplayName carry a string key; untagged members
 * such as Br300bps or Unknown carry none. Several enums hold aliases that share a value with
 * another member, and ToString or Enum.GetName cannot tell such a pair apart. Enums marked Flags
 * combine by bitwise OR, with each member on its own bit.
 */
using System;

using Solriro.Utilities.Attributes;

namespace Solriro.Types {
	/// <summary>共通の列挙型</summary>
	public static class ConetEnums {
		/// <summary>
		/// Values are list positions, not rates: 0 is 115200 bps and 1 is 9600 bps, so ordering by
		/// value does not follow speed. Br300bps at 11 has no display key, and 255 sits apart from
		/// the run 0 to 11.
		/// </summary>
		public enum Baudrates : byte {
			[ConetEnumDisplayName("EnumBaudratesBr115200bps")]
			Br115200bps		= 0,
			[ConetEnumDisplayName("EnumBaudratesBr9600bps")]
			Br9600bps		= 1,
			[ConetEnumDisplayName("EnumBaudratesBr2400bps")]
			Br2400bps		= 2,
			[ConetEnumDisplayName("EnumBaudratesBr4800bps")]
			Br4800bps		= 3,
			[ConetEnumDisplayName("EnumBaudratesBr19200bps")]
			Br19200bps		= 4,
			[ConetEnumDisplayName("EnumBaudratesBr38400bps")]
			Br38400bps		= 5,
			[ConetEnumDisplayName("EnumBaudratesBr57600bps")]
			Br57600bps		= 6,
			[ConetEnumDisplayName("EnumBaudratesBr1200bps")]
			Br1200bps		= 7,
			[ConetEnumDisplayName("EnumBaudratesBr230400bps")]
			Br230400bps		= 8,
			[ConetEnumDisplayName("EnumBaudratesBr460800bps")]
			Br460800bps		= 9,
			[ConetEnumDisplayName("EnumBaudratesBr921600bps")]
			Br921600bps		= 10,
			Br300bps		= 11,
			Unuspported		= 255
		}

		public enum CharacterCodes : byte {
			Shift_JIS		= 0,
			UTF_16			= 1,
			UTF_8			= 2
		}

		/// <summary>
		/// Unsupported 255 sits apart from the two protocol values 0 and 1.
		/// </summary>
		public enum CommunicationProtocols : byte {
			Tcp				= 0,
			Udp				= 1,
			Unsupported		= 255
		}

		/// <summary>
		/// Each response code shown is its request code plus one: RegRead 0x06 pairs with
		/// RegRead_Res 0x07, and FileDelete 0x16 with FileDelete_Res 0x17. So the low bit tells a
		/// response from a request in these pairs. Link and SimpleLink have no response member, and
		/// the aliases reuse request values.
		/// </summary>
		public enum ConetCommandCode : byte {
			Common			= 0x30,
			Search			= 0x00,
			Search_Res		= 0x01,
			SimpleSearch	= 0x02,
			SimpleSearch_Res= 0x03,
			RegRead			= 0x06,
			RegRead_Res		= 0x07,
			/// <summary>RegRead と同じ</summary>
			RegisterRead	= RegRead,
			RegWrite		= 0x08,
			RegWrite_Res	= 0x09,
			/// <summary>RegWrite と同じ</summary>
			RegisterWrite	= RegWrite,
			FileUpload		= 0x10,
			FileUpload_Res	= 0x11,
			FileDownload	= 0x12,
			FileDownload_Res= 0x13,
			FileGetList		= 0x14,
			FileGetList_Res	= 0x15,
			FileDelete		= 0x16,
			FileDelete_Res	= 0x17,
			/// <summary>ファイルセキュリティ定義のコマンド: 読み出し (FileDownload と同じ)</summary>
			FileRead		= FileDownload,
			/// <summary>ファイルセキュリティ定義のコマンド: 読み出し要求 (FileGetList と同じ)</summary>
			FileReadRequest	= FileGetList,
			/// <summary>ファイルセキュリティ定義のコマンド: 書き込み (FileUpload と同じ)</summary>
			FileWrite		= FileUpload,
			/// <summary>ファイルセキュリティ定義のコマンド: 書き込み要求 (FileDelete と同じ)</summary>
			FileWriteRequest= FileDelete,
			Link			= 0x20,
			SimpleLink		= 0x22
		}

		/// <summary>
		/// Each attribute is a separate bit, so a read-only directory is 0x10 | 0x01 = 0x11, and
		/// Normal 0x00 means no bit is set.
		/// </summary>
		[Flags]
		public enum ConetFileAttribute : byte {
			Normal			= 0x00,
			ReadOnly		= 0x01,
			Hidden			= 0x02,
			System			= 0x04,
			VolumeLabel		= 0x08,
			Directory		= 0x10,
			Archive			= 0x20
		}

		/// <summary>
		/// Success is zero, and every other value from 1 to 9 names a single failure.
		/// </summary>
		public enum ConetFileErrorCode : int {
			Success			= 0,
			FragmentSize	= 1,
			CheckSum		= 2,
			SizeOver		= 3,
			Abort			= 4,
			Format			= 5,
			FilePath		= 6,
			Access			= 7,
			Update			= 8,
			Offset			= 9
		}

		/// <summary>
		/// Unknown and Online_Unknown carry no display key, unlike the other states.
		/// </summary>
		public enum ConnectionStatus : int {
			[ConetEnumDisplayName("EnumConnectionStatusTypesConnecting")]
			Connecting		= 0,
			[ConetEnumDisplayName("EnumConnectionStatusTypesConnected")]
			Connected		= 1,
			[ConetEnumDisplayName("EnumConnectionStatusTypesDisconnecting")]
			Disconnecting	= 2,
			[ConetEnumDisplayName("EnumConnectionStatusTypesDisconnected")]
			Disconnected	= 3,
			Unknown		= 4,
			Online_Unknown	= 5,
			[ConetEnumDisplayName("EnumConnectionStatusTypesUnsupported")]
			Unsupported		= 255
		}

		/// <summary>
		/// Most members are single bits, so Usb | IPv4 = 0x0024 holds two kinds at once. Unknown is
		/// 0, so it matches no bit. Other takes bit 15 at 0x8000, and the last three members lie
		/// above 16 bits.
		/// </summary>
		[Flags]
		public enum ConnectionTypes : int {
			[ConetEnumDisplayName("EnumConnectionTypesOther")]
			Other			= 0x8000,
			[ConetEnumDisplayName("EnumConnectionTypesMock")]
			Mock			= 0x0001,
			[ConetEnumDisplayName("EnumConnectionTypesCloud")]
			Cloud			= 0x0002,
			[ConetEnumDisplayName("EnumConnectionTypesIPv4")]
			IPv4			= 0x0004,
			[ConetEnumDisplayName("EnumConnectionTypesIPv6")]
			IPv6			= 0x0008,
			[ConetEnumDisplayName("EnumConnectionTypesRs232c")]
			Rs232c			= 0x0010,
			[ConetEnumDisplayName("EnumConnectionTypesUsb")]
			Usb				= 0x0020,
			[ConetEnumDisplayName("EnumConnectionTypesExpantion")]
			Expantion		= 0x0040,
			[ConetEnumDisplayName("EnumConnectionTypesIoLink")]
			IoLink			= 0x0080,
			[ConetEnumDisplayName("EnumConnectionTypesMitsubishiUsb")]
			MitsubishiUsb	= 0x0100,
			[ConetEnumDisplayName("EnumConnectionTypesMitsubishiEther")]
			MitsubishiEther	= 0x0200,
			[ConetEnumDisplayName("EnumConnectionTypesRs485")]
			Rs485			= 0x0400,
			[ConetEnumDisplayName("EnumConnectionTypesProfinet")]
			Profinet		= 0x0800,
			[ConetEnumDisplayName("EnumConnectionTypesCCLinkIEField")]
			CCLinkIEField	= 0x1000,
			[ConetEnumDisplayName("EnumConnectionTypesEtherNetIp")]
			EtherNetIp		= 0x2000,
			Unknown		= 0x0000,
			Mode			= 0x4000,
			/// <summary>
			/// IOLinkRs485 0x10000 is a bit of its own, separate from Rs485 0x0400, which the alias
			/// below shares.
			/// </summary>
			IOLinkRs485		= 0x10000,
			/// <summary>Rs485 と同じ</summary>
			[ConetEnumDisplayName("EnumConnectionTypesRs485")]
			TypeCutoffUsb	= Rs485,
			PC_HLG_DLT		= 0x40000,
			HLGController	= 0x80000
		}

		/// <summary>
		/// Bit7 is 0 and Bit8 is 1, so the value is an index, not a bit count.
		/// </summary>
		public enum DataBits : byte {
			[ConetEnumDisplayName("EnumDataBitsBit7")]
			Bit7			= 0,
			[ConetEnumDisplayName("EnumDataBitsBit8")]
			Bit8			= 1,
			Unuspported		= 255
		}

		/// <summary>
		/// Free sits at 0xF000, far above the first two values 0x0000 and 0x0001.
		/// </summary>
		public enum DeviceMemoTypes : ushort {
			Operator		= 0x0000,
			SupportState	= 0x0001,
			Free			= 0xF000
		}

		/// <summary>
		/// Each type is one bit from 0x01 to 0x40, so Error | Warning = 0x03 reports both.
		/// </summary>
		[Flags]
		public enum DeviceNotifyTypes : int {
			Error			= 0x01,
			Warning			= 0x02,
			Push			= 0x04,
			Log				= 0x08,
			Notification	= 0x10,
			Caution			= 0x20,
			Abnormal		= 0x40
		}

		/// <summary>
		/// Unsupported is 0, so HasFlag(Unsupported) returns true for any value and cannot test for
		/// it.
		/// </summary>
		[Flags]
		public enum DeviceTypes : int {
			Unsupported		= 0x00,
			Other			= 0x01,
			Mock			= 0x02,
			Wd				= 0x04,
			Conet			= 0x08,
			IOControl		= 0x10,
			Sensor			= 0x20,
			OTOMO			= 0x40
		}

		/// <summary>
		/// 255 marks Unsupported outside the Disabled/Enabled pair; DnsMode below has the same
		/// layout.
		/// </summary>
		public enum DhcpMode : byte {
			Disabled		= 0,
			Enabled			= 1,
			Unsupported		= 255
		}

		public enum DnsMode : byte {
			Disabled		= 0,
			Enabled			= 1,
			Unsupported		= 255
		}

		public enum ExpantionDispPosTypes : byte {
			Left			= 0,
			Right			= 1,
			Bottom			= 2
		}

		public enum FileUploadTypes : byte {
			FileSystem		= 0,
			Firmware		= 1
		}

		/// <summary>
		/// Each value is the Windows locale identifier of its culture, so (int)Ja_JP = 1041 can be
		/// passed to new CultureInfo(1041).
		/// </summary>
		public enum LCIDTypes : int {
			Ja_JP			= 1041,
			En_US			= 1033,
			Zh_CN			= 2052,
			Zh_HK			= 3076,
			Zh_SG			= 4100,
			Zh_TW			= 1028,
			Zh_MO			= 5124,
			Ko_KR			= 1042
		}

		/// <summary>
		/// UnSupported takes 0, so a default value reads as unsupported rather than Non.
		/// </summary>
		public enum LinkModes : byte {
			UnSupported		= 0,
			Non				= 1,
			NormalLink		= 2,
			SelectedLink	= 3,
			Loose			= 4
		}

		/// <summary>Kind of a SimpleLink entry.</summary>
		public enum LinkTypes : byte {
			DeviceMap		= 0
		}

		public enum OpenMethodTypes : byte {
			ServerConnection= 0,
			ClientConnection= 1,
			Other			= 254,
			Unsupported		= 255
		}

		/// <summary>
		/// Runnning is 0, so a default-initialized value reads as running.
		/// </summary>
		public enum OperationTypes : byte {
			[ConetEnumDisplayName("EnumDeviceStatusOperationTypesRuning")]
			Runnning		= 0,
			[ConetEnumDisplayName("EnumDeviceStatusOperationTypesStopped")]
			Stopped			= 1,
			[ConetEnumDisplayName("EnumDeviceStatusOperationTypesInitializing")]
			Initializing	= 2,
			[ConetEnumDisplayName("EnumDeviceStatusOperationTypesTest")]
			Test			= 3,
			[ConetEnumDisplayName("EnumDeviceStatusOperationTypesUnsupported")]
			Unsupported		= 255
		}

		public enum OutputModes : byte {
			NO				= 0,
			NC				= 1
		}

		/// <summary>
		/// Invalid 0 is a selectable parity with a display key, distinct from Unuspported 255,
		/// which has none.
		/// </summary>
		public enum ParityBits : byte {
			[ConetEnumDisplayName("EnumParityBitsInvalid")]
			Invalid			= 0,
			[ConetEnumDisplayName("EnumParityBitsOdd")]
			Odd				= 1,
			[ConetEnumDisplayName("EnumParityBitsEven")]
			Even			= 2,
			Unuspported		= 255
		}

		/// <summary>
		/// Values start at 1, so zero is not a member; Other 254 and Unsupported 255 sit at the top
		/// of the byte.
		/// </summary>
		public enum ProtocolTypes : byte {
			MewtocolCOM		= 1,
			Mewtocol7		= 2,
			ModbusTCP		= 3,
			MewtocolDAT		= 4,
			GeneralComm		= 5,
			McProtocol		= 6,
			EtherNetIP		= 7,
			Profinet		= 8,
			CcLinkIE		= 9,
			Http			= 10,
			Https			= 11,
			Hlc2			= 12,
			ModbusRTU		= 13,
			ModbusASCII		= 14,
			Tp1_Lt		= 15,
			Other			= 254,
			Unsupported		= 255
		}

		/// <summary>
		/// Ids are grouped by high byte: 0x00xx holds device info and security entries, 0x01xx
		/// network, 0x02xx logs, 0x03xx IoLink, and Specific0000 starts at 0xF000.
		/// </summary>
		public enum RegisterId : ushort {
			None						= 0x0000,
			Name						= 0x0001,
			HardwareInfo				= 0x0002,
			ResponceFilter				= 0x0003,
			OperationStatus				= 0x0004,
			ErrorInfo					= 0x0005,
			WarningInfo					= 0x0006,
			PushInfo					= 0x0007,
			TimeInfo					= 0x0008,
			Sntp						= 0x0009,
			FileTransferInfo			= 0x000A,
			RegisterSecurityDefinitions	= 0x00F0,
			FileSecurityDefinitions		= 0x00F1,
			AuthSetting					= 0x00F5,
			Ssl							= 0x00F6,
			AesSessionKey				= 0x00F7,
			IPv4_Main					= 0x0100,
			IPv4_Sub					= 0x0101,
			IPv6_Main					= 0x0110,
			IPv6_Sub					= 0x0111,
			Serial						= 0x0120,
			EventLog					= 0x0200,
			RunningInfo					= 0x0201,
			IoLink						= 0x0300,
			Specific0000				= 0xF000
		}

		/// <summary>
		/// OK is an alias of Success at 0, so either name can come back for a successful result.
		/// </summary>
		public enum RegisterResult : int {
			Success			= 0,
			/// <summary>Success と同じ</summary>
			OK				= Success,
			Unknown			= 1,
			Format			= 2,
			RegisterId		= 3,
			Data			= 4,
			Access			= 5
		}

		public enum ResponseTypes : int {
			Broadcast		= 0,
			Unicast			= 1
		}

		[Flags]
		public enum SecurityOptions : byte {
			NoSecurity			= 0x00,
			Authentication		= 0x01,
			OfficialEncryption	= 0x02,
			SimpleEncryption	= 0x04,
			Null				= 0x40,
			SSL					= 0x80
		}

		/// <summary>
		/// Success is 0 and each failure has its own value from 1 to 5.
		/// </summary>
		public enum SecurityResults : byte {
			Success					= 0,
			InvalidSecurityOption	= 1,
			MismatchPassword		= 2,
			RejectedByLockout		= 3,
			DetectedFalsification	= 4,
			NotRegistedSessionKey	= 5
		}

		public enum SntpAddressTypes : byte {
			IPv4			= 0,
			IPv6			= 1,
			DomainName		= 2
		}

		public enum SntpState : byte {
			Disabled		= 0,
			Enabled			= 1,
			Unsupported		= 255
		}

		/// <summary>
		/// One is 0 and Two is 2, so the value is an index, not a count of stop bits; Default 3 has
		/// no display key.
		/// </summary>
		public enum StopBits : byte {
			[ConetEnumDisplayName("EnumStopBitsOne")]
			One				= 0,
			[ConetEnumDisplayName("EnumStopBitsOnePointFive")]
			OnePointFive	= 1,
			[ConetEnumDisplayName("EnumStopBitsTwo")]
			Two				= 2,
			Default			= 3,
			Unuspported		= 255
		}

		/// <summary>
		/// UnControl is 0 and each control is one bit, so Backup | Restore = 0x03.
		/// </summary>
		[Flags]
		public enum ToolCtrlTypes : byte {
			UnControl		= 0x00,
			Backup			= 0x01,
			Restore			= 0x02,
			RemoteConnect	= 0x04
		}

		/// <summary>
		/// SearchRes 0xC0 and IpRes 0xC1 are Search 0x40 and Ip 0x41 with bit 7 added (0x40 | 0x80
		/// = 0xC0). The Set codes 0x50 to 0x53 have no response member.
		/// </summary>
		public enum WdCommandCode : byte {
			None			= 0x00,
			Search			= 0x40,
			Ip				= 0x41,
			Mac				= 0x42,
			Firm			= 0x43,
			SetRead			= 0x50,
			SetWrite		= 0x51,
			SetReadV101		= 0x52,
			SetWriteV101	= 0x53,
			SearchRes		= 0xC0,
			IpRes			= 0xC1,
			/// <summary>Ip と同じ</summary>
			IpSetting		= Ip
		}

		/// <summary>
		/// Codes run in two blocks, 0x01 to 0x07 and 0x10 to 0x16, with Success at 0x00 and Other
		/// at 0xFF.
		/// </summary>
		public enum WdError : byte {
			Success			= 0x00,
			Format			= 0x01,
			UserPassword	= 0x02,
			Mode			= 0x03,
			FromWrite		= 0x04,
			MacAddress		= 0x05,
			ResponseBusy	= 0x06,
			QueryId			= 0x07,
			Label			= 0x10,
			Lockcode		= 0x11,
			DHCP			= 0x12,
			IPv4			= 0x13,
			Port			= 0x14,
			MacSetting		= 0x15,
			SerialSetting	= 0x16,
			Other			= 0xFF
		}
	}
}
