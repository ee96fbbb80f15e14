/*
 * Manages the list of controllers monitored under the selected communication unit and keeps that
 * list in step with the unit's MonitorControllers. EnterPage rebuilds Items from the unit and
 * subscribes to the fast polling event, and ExitPage unsubscribes and clears Items. On each poll,
 * ReceivedWaveFunc copies MonitorControllers under monitorLock, reads waves and IO state outside
 * the lock, and then updates each item's mask on the UI thread. Drag and drop adds or reorders
 * items and then rewrites MonitorControllers from Items. Delete removes an item after the user
 * confirms. All writes to MonitorControllers take monitorLock so that the polling thread never
 * copies a list that is only partly built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using static Solriro.Types.ConetEnums;
using AldaTia.Logs;
using CommonUI.Utilities.Helpers;
using static SolveRex.MessageDialog;
using SolveRex.ViewModel;

using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.ViewModel.Items;

namespace BelriNor.ViewModel.Pages
{
	/// <summary>
	/// 通信ユニットモニタタブの画面表示を取り扱うクラスです。
	/// </summary>
	public class UnitMonitorTabPageVm : ViewModelBase, IPageVm
	{
		#region メンバ変数

		/// <summary>
		/// 親である通信ユニットのアイテムです。
		/// </summary>
		private HGUnit hgUnit;
		/// <summary>
		/// マルチスレッド対策で参照先の通信ユニットのリストの同時アクセスを防止するためのブロック用オブジェクトです。
		/// </summary>
		private object monitorLock = new object();

		#endregion

		#region プロパティ

		/// <summary>
		/// モニタするコントローラの一覧を取得します。
		/// </summary>
		public ObservableCollection<HGUnitMonitorItem> Items { get; } = new ObservableCollection<HGUnitMonitorItem>();

		/// <summary>
		/// 選択中のデバイスを取得します。
		/// </summary>
		public ConetDevice ConetDevice { get; private set; }

		/// <summary>
		/// 選択中のデバイスをコントローラとして取得します。
		/// </summary>
		public HGController HgController
		{
			get
			{
				return this.ConetDevice as HGController;
			}
		}

		#endregion

		#region コンストラクタ

		/// <summary>
		/// 通信ユニットモニタのビューモデルのインスタンスを初期化します。
		/// </summary>
		public UnitMonitorTabPageVm()
		{
			this.ItemDropCommand = new DelegateCommand(this.ExecuteItemDropCommand);
		}

		#endregion

		#region コマンド

		/// <summary>
		/// アイテムがドラッグ&ドロップされたときに実行するコマンドを取得します。
		/// </summary>
		public DelegateCommand ItemDropCommand { get; private set; }

		#endregion

		#region パブリック関数

		/// <summary>
		/// 通信ユニットモニタ画面に入った場合に呼び出す関数です。
		/// </summary>
		public void EnterPage()
		{
			// EnterPage expects a selected device; the cast to HGUnit below relies on it.
			ConetLog.Assert(AppManager.Instance.SelectedDevice != null, LogTypes.Application, "設計上ここには来ない。");

			this.ConetDevice = AppManager.Instance.SelectedDevice;

			// 受光波形更新したら、通信ユニットモニタタブの各描画領域も更新してもらうため、ここにて（一回だけ）登録する（DataContextの書き換えによる再描画コストを抑えるため。View側で登録すると多い）。
			PollingManager.Instance.EventFast -= this.ReceivedWaveFunc;
			// Removing the handler before adding it keeps one subscription when EnterPage runs
			// again without ExitPage.
			PollingManager.Instance.EventFast += this.ReceivedWaveFunc;

			//Deviceはこの段階ではnullではない
			hgUnit = (HGUnit)AppManager.Instance.SelectedDevice;

			// IsRecievedWaveFlipが変わる可能性がある前に値をUnitMonitorItemの方に保存しておく。
			// さらに、IsRecievedWaveFlipをリセットしておく。
			foreach (var item in this.Items)
			{
				// Each flag is saved onto its controller and then reset, so it can be restored
				// after the items are rebuilt.
				item.HgController.IsUnitMonitorRecievedWaveFlip = item.HgController.IsRecievedWaveFlip;
				item.HgController.IsRecievedWaveFlip = false;
			}

			// Items is rebuilt from the unit's list, so that list and its order are what the page
			// shows.
			this.Items.Clear();
			foreach (HGController hgController in hgUnit.MonitorControllers)
			{
				HGUnitMonitorItem unitMonitorItem = new HGUnitMonitorItem(hgController, false);
				// Every item gets the same delete handler, which receives the item as its
				// parameter.
				unitMonitorItem.DeleteCommand = new DelegateCommand(this.ExecuteDeleteCommand);
				this.Items.Add(unitMonitorItem);
			}

			// UnitMonitorAreaContainerViewのコンストラクタにて、最後にやると表示されないので別途タイミング。
			// データを復元する。
			foreach (var item in this.Items)
			{
				// The saved flag is restored only after all new items exist.
				item.HgController.IsRecievedWaveFlip = item.HgController.IsUnitMonitorRecievedWaveFlip;
			}
		}

		/// <summary>
		/// 通信ユニットモニタ画面から退場する場合に呼び出す関数です。
		/// </summary>
		/// <returns>正常に退場できる場合は true を、できない場合は false を返します。</returns>
		public bool ExitPage()
		{
			// 受光波形更新イベントの購読を解除。
			PollingManager.Instance.EventFast -= this.ReceivedWaveFunc;

			// IsRecievedWaveFlipが変わる可能性がある前に値をUnitMonitorItemの方に保存しておく。
			// さらに、IsRecievedWaveFlipをリセットしておく。
			foreach (var item in this.Items)
			{
				// Saving and resetting the flags here lets EnterPage restore them on the next
				// visit.
				item.HgController.IsUnitMonitorRecievedWaveFlip = item.HgController.IsRecievedWaveFlip;
				item.HgController.IsRecievedWaveFlip = false;
			}

			this.Items.Clear();

			// Leaving this page is never refused.
			return true;
		}
		#endregion

		#region プライベートメソッド

		/// <summary>
		/// グラフがドラッグ&ドロップされたときの処理です。
		/// </summary>
		/// <param name="parameter">ドラッグドロップイベント情報。</param>
		private void ExecuteItemDropCommand(object parameter)
		{
			// Anything other than a drag event is ignored.
			if (!(parameter is DragEventArgs))
			{
				return;
			}

			// 通信ユニットに接続してるコントローラの波形モニタエリアにドロップされた場合の処理。
			var foundConet = (parameter as DragEventArgs)?.Data.GetData(typeof(HGController));
			// A controller dropped from elsewhere is checked, given a new item and positioned by
			// the drop helper.
			if (foundConet is HGController hc)
			{
				// 他の通信ユニットに接続しているコントローラの場合はエラーとする。
				foreach (HGUnit unit in AppManager.Instance.EditDevices.FindAll(x => x is HGUnit).Cast<HGUnit>())
				{
					// The drop is refused if the controller is a child of a different
					// communication unit.
					if (unit.Children_.Any(x => x.Id == hc.Id) && unit.Id != hgUnit.Id)
					{
						((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Properties.Resources.MsgUnitMonitorItemAddWrongComUnitError, MessageTypes.Error);
						return;
					}
				}

				// A controller that is already monitored cannot be added twice.
				if (hgUnit.MonitorControllers.Contains(hc))
				{
					((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Properties.Resources.MsgUnitMonitorItemDuplicate, MessageTypes.Error);
					return;
				}

				var info = new HGUnitMonitorItem(hc, false) { DeleteCommand = new DelegateCommand(this.ExecuteDeleteCommand)};
				DropSortHelper.SortDropItem(parameter as DragEventArgs, info);
				lock (monitorLock)
				{
					// The rebuild at the end of this method replaces this list from Items, so the
					// order shown in Items becomes the stored order.
					hgUnit.MonitorControllers.Add(hc);
				}

				// UnitMonitorAreaContainerViewのコンストラクタにて、最後にやると表示されないので別途タイミング。

				info.HgController.IsRecievedWaveFlip = info.HgController.IsUnitMonitorRecievedWaveFlip;
			}

			// ドラッグ&ドロップで並べ替えた場合の処理。
			object droppedItem = (parameter as DragEventArgs)?.Data.GetData(typeof(HGUnitMonitorItem));
			// An existing item dragged within the list is only repositioned.
			if (droppedItem != null)
			{
				var changedItem = droppedItem as HGUnitMonitorItem;
				DropSortHelper.SortDropItem(parameter as DragEventArgs, changedItem);
			}

			var dummyItem = this.Items.FirstOrDefault(item => item.IsDummyItem);
			if (dummyItem != null)
			{
				int index = this.Items.IndexOf(dummyItem);
				// The placeholder item is always moved to the end. Example: with four items and
				// the placeholder at index 1, Move(1, 3) places it last.
				this.Items.Move(index, this.Items.Count - 1);
			}

			// Rewrites the unit's list from Items under the lock so the polling thread never
			// copies a half-built list. The placeholder is skipped, as it holds no real controller.
			lock (monitorLock)
			{
				hgUnit.MonitorControllers.Clear();
				foreach (var item in this.Items)
					if (!item.IsDummyItem)
						hgUnit.MonitorControllers.Add(item.HgController);
			}
		}

		/// <summary>
		/// モニタアイテムの削除ボタンクリック時の処理です。
		/// </summary>
		/// <param name="parameter">削除するモニタアイテムです。</param>
		private void ExecuteDeleteCommand(object parameter)
		{
			// Removal goes ahead only if the user answers Yes.
			var result = ((MainWindowVm)Application.Current.MainWindow.DataContext).ShowMessageDialog(Properties.Resources.MsgUnitMonitorItemDelete, MessageTypes.YesNo);
			if (result != System.Windows.MessageBoxResult.Yes)
			{
				return;
			}
			// Removing from Items updates the view, and the unit's list is changed under the lock
			// below.
			this.Items.Remove(parameter as HGUnitMonitorItem);
			var item = (HGUnitMonitorItem)parameter;
			lock (monitorLock)
			{
				// UIの操作からの要求なので、この処理はUIのタスクId==1で動くことを想定。↑のlockは念のため。
				hgUnit.MonitorControllers.Remove(item.HgController);
			}
		}

		/// <summary>
		/// ポーリングスレッドから受光波形を読み込んだとき、波形表示を反映させます。
		/// </summary>
		/// <param name="sender">イベント通知元。</param>
		/// <param name="arg">ポーリングしてるか。オフラインになったか。</param>
		private void ReceivedWaveFunc(object sender, PollingEventArgs arg)
		{
			// Nothing is read before EnterPage sets the unit, while the unit is offline, or when
			// polling reports it is not running.
			if (hgUnit != null && hgUnit.IsOnline && arg.Running)
			{
				// 描画データを作成中に編集されると一部のデータだけコピーできるので、lockして処理する。
				List<HGController> controllers = null;

				lock (monitorLock)
				{
					// Copying under the lock lets the slow device reads run without holding it, so
					// UI edits are not blocked.
					controllers = new List<HGController>(hgUnit.MonitorControllers);
				}

				// The three reads are independent; a failure is only logged and the remaining
				// reads still run.
				foreach (var c in controllers)
				{
					// 波形とIO情報を同時に読みたいが、機能的には完了しなくてもよいので、別に読む。

					// 波形
					if( !c.ReadRecievedWave() )
					{
						// 波形とりにくい、通信の状態が悪い
						ConetLog.Print(LogLevels.Warning, LogTypes.Application, "通信ユニットモニタ画面で受光波形の読み込みに失敗しました。");
					}

					// IO情報
					if ( !c.ReadIoIndicator() )
					{
						// 通信不良 最悪画面更新が止まる
						ConetLog.Print(LogLevels.Warning, LogTypes.Application, "通信ユニットモニタ画面でIO情報の読み込みに失敗しました。");
					}

					// 基準波形
					if (!c.ReadReferenceWave())
					{
						ConetLog.Print(LogLevels.Warning, LogTypes.Application, "通信ユニットモニタ画面で基準波形の読み込みに失敗しました。");
					}
				}

				// Invoke blocks the polling thread until the UI thread has updated every item's
				// mask.
				Application.Current.Dispatcher.Invoke(
					() => {
						foreach (var item in this.Items)
							item.ChangeMonitorMask();
					}
				);
			}
		}
		#endregion
	}
}
