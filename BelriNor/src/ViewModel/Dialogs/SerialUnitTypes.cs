using BelriNor.Utilities.Attributes;


namespace BelriNor.ViewModel.Dialogs
{
	/// <summary>
	/// 表示<see cref="SerialUnitTypes"/>
	/// </summary>
	public enum SerialUnitTypes :int
	{
		/// <summary>
		/// 表示<see cref="SerialUnitTypes.HGT"/>
		/// </summary>
		[EnumDisplayName("SerialUnitTypesHGT")]
		HGT = 0 ,
		/// <summary>
		/// 表示<see cref="SerialUnitTypes.HLG2"/>
		/// </summary>
		[EnumDisplayName("SerialUnitTypesHLG2")]
		HLG2 = 1 ,
	}
}
