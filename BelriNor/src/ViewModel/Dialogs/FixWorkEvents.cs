namespace BelriNor.ViewModel.Dialogs
{
	/// <summary>
	/// 表示<see cref="FixWorkEvents"/>
	/// </summary>
	public enum FixWorkEvents
	{
		/// <summary>
		/// 表示<see cref="FixWorkEvents.OnePointMasterFixed"/>
		/// </summary>
		OnePointMasterFixed,
		/// <summary>
		/// 表示<see cref="FixWorkEvents.OnePointMasterUnfixed"/>
		/// </summary>
		OnePointMasterUnfixed,
		/// <summary>
		/// 表示<see cref="FixWorkEvents.TwoPoint1stFixed"/>
		/// </summary>
		TwoPoint1stFixed,
		/// <summary>
		/// 表示<see cref="FixWorkEvents.TwoPoint1stUnfixed"/>
		/// </summary>
		TwoPoint1stUnfixed,
		/// <summary>
		/// 表示<see cref="FixWorkEvents.TwoPoint2ndFixed"/>
		/// </summary>
		TwoPoint2ndFixed,
		/// <summary>
		/// 表示<see cref="FixWorkEvents.TwoPoint2ndUnfixed"/>
		/// </summary>
		TwoPoint2ndUnfixed,
		/// <summary>
		/// 表示<see cref="FixWorkEvents.ThreePointHiFixed"/>
		/// </summary>
		ThreePointHiFixed,
		/// <summary>
		/// 表示<see cref="FixWorkEvents.ThreePointHiUnfixed"/>
		/// </summary>
		ThreePointHiUnfixed,
		/// <summary>
		/// 表示<see cref="FixWorkEvents.ThreePointGoFixed"/>
		/// </summary>
		ThreePointGoFixed,
		/// <summary>
		/// 表示<see cref="FixWorkEvents.ThreePointGoUnfixed"/>
		/// </summary>
		ThreePointGoUnfixed,
		/// <summary>
		/// 表示<see cref="FixWorkEvents.ThreePointLoFixed"/>
		/// </summary>
		ThreePointLoFixed,
		/// <summary>
		/// 表示<see cref="FixWorkEvents.ThreePointLoUnfixed"/>
		/// </summary>
		ThreePointLoUnfixed,

	}
}
