using BelriNor.Utilities.Attributes;



namespace BelriNor.ViewModel.Pages
{
	/// <summary>
	/// ゾーンタイプ
	/// </summary>
	/// <remarks>
	/// 可変長ビット 値のサイズ（データタイプ）
	/// 0 ビット 0 ／ 1 ビット 1 ／ 2 ビット 2 ／ 3 ビット 3
	/// </remarks>
	public enum ZoneTypes
	{
		/// <summary>
		/// ゾーン１
		/// </summary>
		[EnumDisplayName("ControllerZoneTypeZone1")]
		Zone1 = 0 ,

		/// <summary>
		/// ゾーン２
		/// </summary>
		[EnumDisplayName("ControllerZoneTypeZone2")]
		Zone2 = 1 ,

		/// <summary>
		/// ゾーン３
		/// </summary>
		[EnumDisplayName("ControllerZoneTypeZone3")]
		Zone3 = 2 ,
	}
}
