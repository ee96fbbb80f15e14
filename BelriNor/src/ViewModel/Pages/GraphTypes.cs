namespace BelriNor.ViewModel.Pages
{
	/// <summary>
	/// グラフタイプ
	/// </summary>
	public enum GraphTypes
	{
		/// <summary>
		/// 波形グラフ
		/// </summary>
		Wave,
		/// <summary>
		/// 計測値グラフ
		/// </summary>
		Measured,
	}
}
