/*
 * Lets the user drag the Guide element over the board canvas, keeping it inside the board and out
 * of a corner area sized by ZoneSetBorder. A left press starts the drag and captures the mouse,
 * each move sets Canvas.Right and Canvas.Bottom, and release ends it; PXLoggingGraph.MoveFlag
 * stays true for the whole drag. Resizing the page puts the guide back at the bottom right corner,
 * and opening the logging file combo box is passed to the view model.
 */
using BelriNor.UserControls.PXLoggingGraph;
using BelriNor.ViewModel.Pages;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelriNor.View.Pages
{
	public partial class PXControllerMonitorTabPage : Page
	{
		bool isDrag = false;
		Point dragOffset;
		/// <summary>
		/// Updated only by moves outside the corner area, so while the guide is held against that
		/// area it keeps the last point before it got there.
		/// </summary>
		Point prePoint;

		public PXControllerMonitorTabPage()
		{
			InitializeComponent();
		}

		private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			Canvas.SetRight(Guide, 0);
			Canvas.SetBottom(Guide, 0);
		}

		private void LoggingFileComboBox_DropDownOpened(object sender, EventArgs e)
		{
			PXControllerMonitorTabPageVm vm = (PXControllerMonitorTabPageVm)DataContext;
			vm.LoggingFileComboBoxOpened(sender, e);
		}

		private void Guide_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			UIElement element = sender as UIElement;

			if (element != null)
			{
				isDrag = true;
				PXLoggingGraph.MoveFlag = true;
				dragOffset = e.GetPosition(element);
				element.CaptureMouse();
			}
		}

		private void Guide_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (isDrag)
			{
				UIElement element = sender as UIElement;
				element.ReleaseMouseCapture();

				isDrag = false;
				PXLoggingGraph.MoveFlag = false;
			}
		}

		private void Guide_MouseMove(object sender, MouseEventArgs e)
		{
			if (isDrag)
			{
				// Both offsets count from the board's right and bottom edges because they feed
				// Canvas.Right and Canvas.Bottom. With an 800 wide board, cursor X 700,
				// dragOffset.X 10 and a 100 wide guide with no right margin, newLeft is 800 - 700
				// + 10 - 100 = 10.
				Point currentPoint = System.Windows.Input.Mouse.GetPosition(board);

				UIElement element = sender as UIElement;

				// 新しい位置を計算
				double newLeft = board.ActualWidth - currentPoint.X + dragOffset.X - Guide.Width - Guide.Margin.Right;
				double newTop = board.ActualHeight - currentPoint.Y + dragOffset.Y - Guide.Height - Guide.Margin.Bottom;

				// Geide右端、Borderの右端に被ったとき
				if ((newLeft < ZoneSetBorder.ActualWidth) && (newTop > board.ActualHeight - ZoneSetBorder.ActualHeight - Guide.Height - Guide.Margin.Top - Guide.Margin.Bottom))
				{
					// The previous point picks the side to push the guide to. If preLeft 150 is 10
					// from a 160 wide border but preTop is 50 from the height limit, the guide is
					// pinned at Right 160 and its Bottom is clamped into the board. Otherwise it
					// is pinned just below the area and its Right is clamped.
					double preLeft = board.ActualWidth - prePoint.X + dragOffset.X - Guide.Width - Guide.Margin.Right;
					double preTop = board.ActualHeight - prePoint.Y + dragOffset.Y - Guide.Height - Guide.Margin.Bottom;

					// 近い方の座標に移動させる
					if (Math.Abs(ZoneSetBorder.ActualWidth - preLeft) < Math.Abs(board.ActualHeight - ZoneSetBorder.ActualHeight - Guide.Height - Guide.Margin.Top - Guide.Margin.Bottom - preTop))
					{
						newLeft = ZoneSetBorder.ActualWidth;
						if (newTop < 0)
						{
							newTop = 0;
						}
						if (newTop > board.ActualHeight - Guide.Height - Guide.Margin.Top - Guide.Margin.Bottom)
						{
							newTop = board.ActualHeight - Guide.Height - Guide.Margin.Top - Guide.Margin.Bottom;
						}
					}
					else
					{
						if (newLeft < 0)
						{
							newLeft = 0;
						}
						if (newLeft > board.ActualWidth - Guide.Width - Guide.Margin.Left - Guide.Margin.Right)
						{
							newLeft = board.ActualWidth - Guide.Width - Guide.Margin.Left - Guide.Margin.Right;
						}
						newTop = board.ActualHeight - ZoneSetBorder.ActualHeight - Guide.Height - Guide.Margin.Top - Guide.Margin.Bottom;
					}
					// 要素の位置を更新
					Canvas.SetRight(element, newLeft);
					Canvas.SetBottom(element, newTop);
					return;
				}
				else
				{
					if (newLeft < 0)
					{
						newLeft = 0;
					}
					if (newLeft > board.ActualWidth - Guide.Width - Guide.Margin.Left - Guide.Margin.Right)
					{
						newLeft = board.ActualWidth - Guide.Width - Guide.Margin.Left - Guide.Margin.Right;
					}

					if (newTop < 0)
					{
						newTop = 0;
					}
					if (newTop > board.ActualHeight - Guide.Height - Guide.Margin.Top - Guide.Margin.Bottom)
					{
						newTop = board.ActualHeight - Guide.Height - Guide.Margin.Top - Guide.Margin.Bottom;
					}
					// 要素の位置を更新
					Canvas.SetRight(element, newLeft);
					Canvas.SetBottom(element, newTop);
				}
				prePoint = currentPoint;
			}
		}
	}
}
