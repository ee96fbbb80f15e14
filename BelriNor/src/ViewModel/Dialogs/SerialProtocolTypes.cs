using BelriNor.Utilities.Attributes;

namespace BelriNor.ViewModel.Dialogs
{
	/// <summary>
	/// 表示<see cref="SerialProtocolTypes"/>
	/// </summary>
	public enum SerialProtocolTypes :int
	{
		/// <summary>
		/// 表示<see cref="SerialProtocolTypes.MODBUS"/>
		/// </summary>
		[EnumDisplayName("SerialProtocolTypesModbus")]
		MODBUS = 0,
		/// <summary>
		/// 表示<see cref="SerialProtocolTypes.MEWTOCOL"/>
		/// </summary>
		[EnumDisplayName("SerialProtocolTypesMewtocol")]
		MEWTOCOL = 1,
	}
}
