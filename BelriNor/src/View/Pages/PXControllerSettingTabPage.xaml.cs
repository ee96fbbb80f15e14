/*
 * Connects the PX controller setting page to PXControllerSettingTabPageVm by forwarding grid
 * edits, key presses and slider drags. On load it subscribes to view model events that move the
 * grid selection, focus the undo or redo button, or scroll the zone selector. The property grid's
 * left column is resized from propStack's width.
 */
using SolveRex.CustomControls;
using BelriNor.ViewModel.Pages;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace BelriNor.View.Pages
{
	public partial class PXControllerSettingTabPage : Page
	{
		public PXControllerSettingTabPage()
		{
			InitializeComponent();
		}

		private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			AdjustPropGridSize();
		}

		private void Page_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			AdjustPropGridSize();
		}

		/// <summary>
		/// Sets the left column to half of propStack's width minus 2, never below zero, so a width
		/// of 402 gives 200 pixels. It waits until DataContext is a PXControllerSettingTabPageVm.
		/// </summary>
		private void AdjustPropGridSize()
		{
			if (DataContext is PXControllerSettingTabPageVm vm)
			{
				double w = System.Math.Max(0, propStack.ActualWidth - 2);
				vm.GridColWidthLeft = new GridLength(w * 0.5, GridUnitType.Pixel);        // 左の列を固定
			}
		}

		private void DataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			PXControllerSettingTabPageVm vm = (PXControllerSettingTabPageVm)DataContext;
			vm.OnBeginningEdit(sender, e);
		}

		private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			PXControllerSettingTabPageVm vm = (PXControllerSettingTabPageVm)DataContext;
			vm.OnCellEditEnding(sender, e);
		}

		private void DataGrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			PXControllerSettingTabPageVm vm = (PXControllerSettingTabPageVm)DataContext;
			vm.PreviewKeyDown(sender, e);
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			PXControllerSettingTabPageVm vm = (PXControllerSettingTabPageVm)DataContext;
			vm.SelectedPointUpdated += new System.EventHandler(SelectedPoint_Updated);
			vm.UndoButtonFocusSetted += new System.EventHandler(UndoButton_FocusSetted);
			vm.RedoButtonFocusSetted += new System.EventHandler(RedoButton_FocusSetted);
			vm.ZoneSetSelectorSelectedItemViewScrolled += new System.EventHandler(ZoneSelectorSelectedItem_ViewScroll);
		}

		/// <summary>
		/// The sender is the view model. The row at SelectedPointItem.Index is selected and the
		/// current column is kept; a null item leaves the grid unchanged.
		/// </summary>
		private void SelectedPoint_Updated(object sender, System.EventArgs e)
		{
			PXControllerSettingTabPageVm vm = (PXControllerSettingTabPageVm)sender;
			CustomDataGrid dgTgt = this.dataGrid;
			if (vm.SelectedPointItem != null)
				DataGridSelectCell(dgTgt, vm.SelectedPointItem.Index, -1);
		}

		/// <summary>
		/// DataGridのセルを選択する
		/// </summary>
		/// <param name="dgTgt">セル変更対象のDataGrid</param>
		/// <param name="row">行indexを指定（0～）</param>
		/// <param name="column">列indexを指定（0～）。Columnを変えたくないときは-1を指定</param>
		/// <param name="isBeginEdit">trueのとき編集モードにする</param>
		private void DataGridSelectCell(System.Windows.Controls.DataGrid dgTgt, int row, int column, bool isBeginEdit = false)
		{
			//number check
			if (row < 0 || dgTgt.Items.Count <= row || column < -1 || dgTgt.Columns.Count <= column)
				return;

			// A column of -1 becomes the current column's DisplayIndex, or 0 when no column is
			// current. Out-of-range indexes have already returned without changes.
			if (column == -1)
				column = (dgTgt.CurrentColumn != null) ? dgTgt.CurrentColumn.DisplayIndex : 0;

			System.Windows.Controls.DataGridCellInfo cell = new System.Windows.Controls.DataGridCellInfo(dgTgt.Items[row], dgTgt.Columns[column]);

			dgTgt.Focus();          //fous DataGrid1
			dgTgt.SelectedIndex = row;
			dgTgt.CurrentCell = cell;

			//BeginEdit
			if (isBeginEdit)
				dgTgt.BeginEdit();
		}

		/// <summary>
		/// DragEnter and DragLeave are called as a pair from the slider thumb's drag start and
		/// completion.
		/// </summary>
		private void Slider_DragStarted(object sender, DragStartedEventArgs e)
		{
			PXControllerSettingTabPageVm vm = (PXControllerSettingTabPageVm)DataContext;
			vm.DragEnter();
		}

		private void Slider_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			PXControllerSettingTabPageVm vm = (PXControllerSettingTabPageVm)DataContext;
			vm.DragLeave();
		}

		/// <summary>
		/// Marks the wheel event handled so the grid does not consume it, then raises a copy on the
		/// grid's parent so the enclosing container scrolls. Events already handled elsewhere are
		/// left alone.
		/// </summary>
		private void DataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (!e.Handled)
			{
				e.Handled = true;
				var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
				eventArg.RoutedEvent = MouseWheelEvent;
				eventArg.Source = sender;
				var parent = ((Control)sender).Parent as UIElement;
				parent?.RaiseEvent(eventArg);

			}
		}

		private void UndoButton_FocusSetted(object sender, System.EventArgs e)
		{
			undoBtn.Focus();
		}

		private void RedoButton_FocusSetted(object sender, System.EventArgs e)
		{
			redoBtn.Focus();
		}

		private void ZoneSelectorSelectedItem_ViewScroll(object sender, System.EventArgs e)
		{
			pxZoneSelector.ScrollIntoView();
		}
	}
}
