using BelriNor.Utilities.Attributes;


namespace BelriNor.ViewModel.Items
{
	/// <summary>
	/// 出力タイプ<see cref="OutTypes"/>
	/// </summary>
	public enum OutTypes :byte
	{
		/// <summary>
		/// 表示<see cref="OutTypes.NPN"/>
		/// </summary>
		[EnumDisplayName("ControllerControllerOutTypesNPN")]
		NPN = 0 ,
		/// <summary>
		/// 表示<see cref="OutTypes.PNP"/>
		/// </summary>
		[EnumDisplayName("ControllerControllerOutTypesPNP")]
		PNP = 1 ,

		/// <summary>
		/// 表示<see cref="OutTypes.Unknown"/>
		/// </summary>
		[EnumDisplayName("ControllerControllerOutTypesUnknown")]
		Unknown = 2 ,
	}
}
