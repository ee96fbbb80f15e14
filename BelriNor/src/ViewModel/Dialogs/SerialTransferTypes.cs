using BelriNor.Utilities.Attributes;

namespace BelriNor.ViewModel.Dialogs
{
	/// <summary>
	/// 表示<see cref="SerialTransferTypes"/>
	/// </summary>
	public enum SerialTransferTypes : int
	{
		/// <summary>
		/// 表示<see cref="SerialTransferTypes.RTU"/>
		/// </summary>
		[EnumDisplayName("SerialTransferTypesRTU")]
		RTU = 0,
		/// <summary>
		/// 表示<see cref="SerialTransferTypes.ASCII"/>
		/// </summary>
		[EnumDisplayName("SerialTransferTypesASCII")]
		ASCII = 1,
	}
}
