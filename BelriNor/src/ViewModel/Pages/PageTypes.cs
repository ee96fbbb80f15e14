namespace BelriNor.ViewModel.Pages
{
	/// <summary>
	/// メインページのタイプを定義します。
	/// </summary>
	public enum PageTypes
	{
		/// <summary>
		/// モニタページ
		/// </summary>
		Monitor,

		/// <summary>
		/// 設定ページ
		/// </summary>
		Setting,

		/// <summary>
		/// デバイス情報ページ
		/// </summary>
		Infomation,

		/// <summary>
		/// 評価ページ
		/// </summary>
		Valuation,
	}
}
