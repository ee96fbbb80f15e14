namespace BelriNor.ViewModel.Items
{
	/// <summary>
	/// 保存場所タイプ
	/// </summary>
	public enum StyleType
	{
		/// <summary>
		/// デバイス
		/// </summary>
		Device,

		/// <summary>
		/// コンポート
		/// </summary>
		ComPort,
	}
}
