using BelriNor.Utilities.Attributes;

namespace BelriNor.ViewModel.Items
{
	/// <summary>
	/// センサタイプ<see cref="SensorTypes"/>
	/// </summary>
	public enum SensorTypes :byte
	{
		/// <summary>
		/// 表示<see cref="SensorTypes.Parent"/>
		/// </summary>
		[EnumDisplayName("ControllerControllerTypesParent")]
		Parent = 0 ,
		/// <summary>
		/// 表示<see cref="SensorTypes.Child"/>
		/// </summary>
		[EnumDisplayName("ControllerControllerTypesChild")]
		Child = 1 ,
	}
}
