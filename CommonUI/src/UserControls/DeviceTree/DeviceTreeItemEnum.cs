/*
 * Defines the enumerations for indicator light size, item display state, tree item kind and device
 * kind that the device tree items expose, several with alias names that share a value.
 */
using System.Windows;

namespace CommonUI.UserControls.DeviceTree
{
	/// <summary>
	/// 表示灯のサイズ
	/// </summary>
	public enum DisplayLightingSize
	{
		Small,
		Medium,
		Big
	}

	/// <summary>
	/// 状態
	/// </summary>
	public enum DisplayStates
	{
		Non,
		Off,
		Normal,
		Warrning,
		Error,
		Notification,
		Event,
		HiLo,
		Go,
		Alarm,
		/// <summary>
		/// These aliases reuse the values of Non and Warrning, so either spelling compares equal in
		/// code.
		/// </summary>
		None = Non,
		Warning = Warrning,
		Warn = Warrning,
	}

	/// <summary>
	/// DeviceTreeItemのアイテムタイプ
	/// </summary>
	public enum DeviceTreeItemTypes
	{
		Unknown,
		Parent,
		Child,
		MonitoringObject,
		Device,
		Unit,
		IOLinkMaster
	}

	public enum DeviceTreeDeviceTypes
	{
		HGT,
		PX321,
		HLG2,
		IOLink,
		MonitoringObject,
		Hg = HGT,
		HLG = HLG2,
		Monitouring = MonitoringObject
	}
}
