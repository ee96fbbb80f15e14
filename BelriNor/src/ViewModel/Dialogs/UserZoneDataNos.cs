namespace BelriNor.ViewModel.Dialogs
{
	/// <summary>
	/// ユーザゾーンデータ番号
	/// </summary>
	public enum UserZoneDataNos :byte
	{
		/// <summary>
		/// データ１
		/// </summary>
		Data1 = 0 ,
		/// <summary>
		/// データ２
		/// </summary>
		Data2 = 1 ,
		/// <summary>
		/// データ３
		/// </summary>
		Data3 = 2 ,
		/// <summary>
		/// 表示<see cref="UserZoneDataNos.Data4"/>
		/// </summary>
		Data4 = 3 ,
	}
}
