using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using Solriro.Types;
using Solriro.Models;

namespace CommonUI.UserControls.DeviceTree
{
	/// <summary>
	/// Contract for one row in the connected-device tree, split into device data and control state
	/// bound by the view.
	/// </summary>
	public interface IDeviceTreeItem
	{
		#region プロパティ

		#region DeviceTreeItemの持っているデータ

		/// <summary>
		/// DeviceTreeのアイテムの種別を取得する
		/// </summary>
		DeviceTreeItemTypes DeviceTreeItemTypes { get; }

		/// <summary>
		/// デバイスの種別を取得する
		/// </summary>
		DeviceTreeDeviceTypes DeviceTreeDeviceTypes { get; }


		/// <summary>
		/// シーケンス IPアドレス指定による接続用
		/// </summary>
		int SequenceNo { get; }

		/// <summary>
		/// デバイス画像を取得する
		/// </summary>
		ImageSource DeviceImage { get; }

		/// <summary>
		/// 型名を取得する
		/// </summary>
		string ModelName { get; }

		/// <summary>
		/// ラベルを取得する
		/// </summary>
		string Label { get; }


		/// <summary>
		/// エラーが存在するかを取得する
		/// </summary>
		int ErrorCount { get; }

		/// <summary>
		/// 警告が存在するかを取得する
		/// </summary>
		int WarningCount { get; }

		/// <summary>
		/// 接続可否状態を取得する
		/// </summary>
		ConetEnums.ConnectionTypes ConnectionType { get; }

		/// <summary>
		/// 接続状態を取得または設定する
		/// </summary>
		ConetEnums.ConnectionStatus ConnectionState { get; set; }

		/// <summary>
		/// 子要素を持っているかを取得する
		/// </summary>
		bool HasChildrenItem { get; }

		/// <summary>
		///	子ノードを持つかどうか
		/// </summary>
		bool IsClipping { get; set; }

		/// <summary>
		/// 子要素を取得する
		/// </summary>
		List<IDeviceTreeItem> Children { get; }

		/// <summary>
		/// 状態を取得する
		/// </summary>
		DisplayStates DisplayState { get; }

		/// <summary>
		/// 状態文字列を取得する
		/// </summary>
		string DisplayStateText { get; }

		/// <summary>
		/// 操作アプリ文字列を取得する
		/// </summary>
		string OperationAppText { get; }

		/// <summary>
		/// 測定値文字列を取得する
		/// </summary>
		string MeasuredValueText { get; }

		/// <summary>
		/// 測定値詳細文字列を取得する
		/// </summary>
		string MeasuredValueDetailText { get; }

		/// <summary>
		/// IoTフラグ種別
		/// </summary>
		IoTFlagTypes IoTFlagType { get; }

		/// <summary>
		/// ヘッダ種別文字列を取得する
		/// </summary>
		string HeadTypeText { get; }

		/// <summary>
		/// 取付・取外ボタンが活性か
		/// </summary>
		bool IsAddDeviceButtonEnabled { get; }
		#endregion

		#region Controlの持っているデータ

		/// <summary>
		/// 選択可能かを取得または設定する
		/// </summary>
		bool IsEnabled { get; set; }

		/// <summary>
		/// 展開状態を取得または設定する
		/// </summary>
		bool IsExpanded { get; set; }

		/// <summary>
		/// 選択状態を取得または設定する
		/// </summary>
		bool IsSelected { get; set; }

		/// <summary>
		/// 子for自身が末端かどうか
		/// </summary>
		bool IsLastItem { get; set; }

		/// <summary>
		/// 親が選択されているか（IsChild時に有効）
		/// </summary>
		bool IsParentSelected { get; set; }

		/// <summary>
		/// マスターかどうか
		/// </summary>
		bool IsMaster { get; }

		/// <summary>
		/// ラベルフィル状態
		/// </summary>
		Visibility Visibility { get; set; }

		/// <summary>
		/// ラベルエラーフラグ
		/// </summary>
		bool IsLabelError { get; set; }
		#endregion

		#endregion
	}
}
