namespace BelriNor.ViewModel
{
    /// <summary>
    /// 表示<see cref="AddUnitTypes"/>
    /// </summary>
    public enum AddUnitTypes
	{
		/// <summary>
		/// 表示<see cref="AddUnitTypes.Online"/>
		/// </summary>
		Online,
		/// <summary>
		/// 表示<see cref="AddUnitTypes.Offline"/>
		/// </summary>
		Offline,
		/// <summary>
		/// 表示<see cref="AddUnitTypes.OnlineOffline"/>
		/// </summary>
		OnlineOffline,
	}
}
