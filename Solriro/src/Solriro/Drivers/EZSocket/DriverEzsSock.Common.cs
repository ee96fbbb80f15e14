/*
 * Enums for data storage, backup checking, sensor state and port mode, each member's value being
 * the raw byte or int code it stands for, so a cast to or from the underlying type maps codes
 * directly. In DataStorageTypes, every enabled value has bit 7 set; ENABLED_BOTH 0x83 equals 0x81
 * | 0x82, so the low two bits mark upload and download.
 */
namespace Solriro.Drivers.EZSocket {
	/// <summary>データ格納方法</summary>
	public enum DataStorageTypes : byte {
		/// <summary>不可</summary>
		DISABLED			= 0x00,
		/// <summary>アップロード時のみ可能</summary>
		ENABLED_UPLOAD_ONLY	= 0x81,
		/// <summary>ダウンロード時のみ可能</summary>
		ENABLED_DOWNLOAD_ONLY= 0x82,
		/// <summary>両方可能</summary>
		ENABLED_BOTH		= 0x83
	}
	/// <summary>検証とバックアップの状態</summary>
	public enum ValidationAndBackupTypes : byte {
		/// <summary>バックアップチェックなし</summary>
		NoCheck					= 0x00,
		/// <summary>
		/// These four values follow NoCheck in sequence as 0x01 to 0x04.
		/// </summary>
		V10DeviceNoDS			= 0x01,
		V11DeviceNoDS			= 0x02,
		V11DeviceBackupAndRestore= 0x03,
		V11DeviceRestore		= 0x04
	}
	/// <summary>センサの状態</summary>
	public enum SensorStatusTypes : int {
		/// <summary>センサが接続されていない</summary>
		DISCONNECTED		= 0x0000,
		/// <summary>パラメータ不一致</summary>
		MISCONNECTION		= 0x0040,
		/// <summary>事前動作中</summary>
		PREOPERATION		= 0x0080,
		/// <summary>動作中</summary>
		OPERATION			= 0x00FF
	}
	/// <summary>ポートモード</summary>
	public enum PortModes : byte {
		/// <summary>無効</summary>
		INACTIVE			= 0x00,
		/// <summary>
		/// 0x01 lies between INACTIVE 0x00 and the SIO values 0x03 and 0x04.
		/// </summary>
		IOLINK_PREOPERATE	= 0x01,
		/// <summary>SIO モード(入力)</summary>
		SIO_INPUT			= 0x03,
		/// <summary>SIO モード(出力)</summary>
		SIO_OUTPUT			= 0x04,
		/// <summary>IO-Link モード</summary>
		IOLINK_OPERATE		= 0x0C
	}
	/// <summary>ポートモードの詳細</summary>
	public enum PortModeDetails : byte {
		/// <summary>
		/// These values use only the top two bits of the byte: 0x00, 0x40 (bit 6) and 0x80 (bit 7).
		/// </summary>
		PP_SWITCH			= 0x00,
		LS_SWITCH			= 0x40,
		HS_SWITCH			= 0x80,
	}
}
