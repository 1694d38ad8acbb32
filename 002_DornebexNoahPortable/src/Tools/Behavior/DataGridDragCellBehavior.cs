/*
 * Adds a drag handle ("gizmo") to a WPF DataGrid at the corner of the focused cell and lets the
 * user drag it up or down the same column to pick a range of cells. Setting the IsEnabled attached
 * property attaches or removes the behavior. On Loaded it finds template parts, hooks each cell's
 * GotFocus through a derived cell style, and places the gizmo. A drag runs a blocking
 * DragDrop.DoDragDrop call with temporary handlers that auto-scroll, hit-test the cell under the
 * gizmo and report the range to the grid's DataContext through IDragCellSelectNotification. A drop
 * onto a different cell calls DoFillRange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Diagnostics.Eventing.Reader;
using System.Xml.Linq;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using Dornebex.Noah.Portable.Dialogs;

namespace Dornebex.Noah.Portable.Tools.Behavior
{
	public class DataGridDragCellBehavior : Microsoft.Xaml.Behaviors.Behavior<DataGrid>
	{
		/// <summary>
		/// Implemented by the grid's DataContext. Rows are passed as items and columns as
		/// data-definition ids. SetCellSelected reports the current from/to range, including
		/// single-cell and cleared (null, Guid.Empty) selections. DoFillRange is called only on a
		/// drop.
		/// </summary>
		public interface IDragCellSelectNotification
		{
			void SetCellSelected(CharacterizationDialogViewModel.CharacterizationItem? fromCellDataContext, CharacterizationDialogViewModel.CharacterizationItem? toCellDataContext,
				Guid fromIdDataDefinition, Guid toIdDataDefinition);
			void DoFillRange(CharacterizationDialogViewModel.CharacterizationItem? fromCellDataContext, CharacterizationDialogViewModel.CharacterizationItem? toCellDataContext,
				Guid fromIdDataDefinition, Guid toIdDataDefinition);
		}

		#region properties as registered dependency properties
		/// <summary>
		/// Setting it to true on an element adds one instance of this behavior to its Interaction
		/// behaviors; any other value removes it.
		/// </summary>
		public static DependencyProperty IsEnabledProperty =
			DependencyProperty.RegisterAttached("IsEnabled", typeof(bool?), typeof(DataGridDragCellBehavior),
				new FrameworkPropertyMetadata(null, OnIsEnabledChanged));

		public static bool GetIsEnabled(DependencyObject uie)
		{
			return (bool)uie.GetValue(IsEnabledProperty);
		}

		public static void SetIsEnabled(DependencyObject uie, bool value)
		{
			uie.SetValue(IsEnabledProperty, value);
		}

		/// <summary>
		/// Looks for an existing instance by exact type so that repeated true values add no
		/// duplicates. For example, null → true adds one, true → false removes it, and false → null
		/// does nothing because none is attached.
		/// </summary>
		private static void OnIsEnabledChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs e)
		{
			if (dpo is UIElement element)
			{
				BehaviorCollection behaviors = Interaction.GetBehaviors(element);
				DataGridDragCellBehavior? dragCellBehavior =
					behaviors.FirstOrDefault(b => b.GetType() == typeof(DataGridDragCellBehavior)) as DataGridDragCellBehavior;

				if (e.NewValue?.Equals(true) != true && dragCellBehavior != null)
				{
					behaviors.Remove(dragCellBehavior);
				}
				else if (e.NewValue?.Equals(true) == true && dragCellBehavior == null)
				{
					behaviors.Add(new DataGridDragCellBehavior());
				}
			}
		}
		#endregion properties as registered dependency properties

		/// <summary>
		/// Template parts resolved in AssociatedObject_Loaded; the drag code dereferences them
		/// without checks.
		/// </summary>
		ScrollViewer? scrollViewer;
		/// <summary>
		/// The focused cell with its row item and column id; these are the source of the next drag.
		/// </summary>
		DataGridCell? currentCell;
		CharacterizationDialogViewModel.CharacterizationItem? currentDataContext;
		Guid currentIdDataDefinition;
		DataGridColumnHeadersPresenter? headersPresenter;
		FrameworkElement? gizmo;
		ScrollBar? verticalScrollBar;
		ScrollBar? horizontalScrollBar;
		/// <summary>
		/// True only while DoDragDrop is blocking inside BeginDrag.
		/// </summary>
		bool isDragging;
		/// <summary>
		/// Horizontal offset from the gizmo's left margin to the point used to hit-test the cell
		/// under it. -5 probes just left of the gizmo, inside the cell. In the last column the
		/// gizmo sits left of the cell, so the probe shifts right by the gizmo width plus 5.
		/// </summary>
		int pointTestOffset = -5;

		protected override void OnAttached()
		{
			// If the grid is already loaded, Loaded will not fire again, so setup runs at once.
			AssociatedObject.Loaded += AssociatedObject_Loaded;
			if (AssociatedObject.IsLoaded)
			{
				AssociatedObject_Loaded(AssociatedObject, null);
			}
		}

		/// <summary>
		/// Reached through the EventSetter added in Loaded. It syncs the grid's CurrentCell,
		/// reports a one-cell range and moves the gizmo. The column id is Guid.Empty when the
		/// header is not a ColumnHeader, which keeps the gizmo hidden.
		/// </summary>
		void CellGotFocus(object sender, RoutedEventArgs e)
		{
			if (sender is DataGridCell cell)
			{
				currentCell = cell;
				AssociatedObject.CurrentCell = new DataGridCellInfo(cell);
				currentDataContext = cell.DataContext as CharacterizationDialogViewModel.CharacterizationItem;
				currentIdDataDefinition = (cell.Column.Header as CharacterizationDialogViewModel.ColumnHeader)?.DataDefinition?.Id ?? Guid.Empty;
				if (AssociatedObject.DataContext is IDragCellSelectNotification notificationTarget)
				{
					notificationTarget.SetCellSelected(currentDataContext, currentDataContext, currentIdDataDefinition, currentIdDataDefinition);
				}

				UpdateGizmoPosition();
			}
			else
			{
				currentCell = null;
				currentDataContext = null;
				currentIdDataDefinition = Guid.Empty;
			}
		}

		/// <summary>
		/// During a drag, the drag handler sets the margin itself. Otherwise the work is queued
		/// through Global.JobSchedule instead of running inline.
		/// </summary>
		private void UpdateGizmoPosition()
		{
			if (isDragging)
				return;

			Global.JobSchedule.AddDispatcher(50, () =>
			{
				// Hides the gizmo if there is no cell, the container now shows another item, there
				// is no column id, or the cell has left this grid.
				if (currentCell != null && currentCell.DataContext == currentDataContext && currentIdDataDefinition != Guid.Empty &&
					currentCell.IsDescendantOf(AssociatedObject))
				{
					try
					{
						bool isLastColumn =
							AssociatedObject.Columns.Count > 0 &&
							AssociatedObject.Columns[AssociatedObject.Columns.Count - 1] == currentCell.Column;

						// TransformToAncestor throws InvalidOperationException when the grid is
						// not an ancestor; the catch below hides the gizmo.
						Point cellInGrid = currentCell.TransformToAncestor(AssociatedObject).Transform(new Point(0, 0));
						if (!isLastColumn)
						{
							// Places the gizmo at the cell's bottom-right corner. For example, a
							// cell at (200,40) sized 80x20 gives margin (280,60).
							gizmo!.Margin = new Thickness(cellInGrid.X + currentCell.ActualWidth, cellInGrid.Y + currentCell.ActualHeight, 0, 0);
							pointTestOffset = -5;
						}
						else
						{
							// In the last column the gizmo goes left of the cell's left edge. With
							// a gizmo width of 8 and the cell at X 200, the margin left is 192 and
							// the offset is 13, so the probe lands at 205, inside the cell.
							gizmo!.Margin = new Thickness(cellInGrid.X - gizmo.ActualWidth, cellInGrid.Y + currentCell.ActualHeight, 0, 0);
							pointTestOffset = (int)gizmo.ActualWidth + 5;
						}

						// Hides the gizmo when it would overlap the frozen-column area or the
						// column headers, that is, when the cell is scrolled out of view.
						if (gizmo.Margin.Left < AssociatedObject.NonFrozenColumnsViewportHorizontalOffset - gizmo.ActualWidth ||
							gizmo.Margin.Top < headersPresenter!.ActualHeight - gizmo.ActualHeight)
						{
							gizmo.Visibility = Visibility.Hidden;
						}
						else
						{
							gizmo.Visibility = Visibility.Visible;
						}
					}
					catch (InvalidOperationException)
					{
						gizmo!.Visibility = Visibility.Hidden;
					}
				}
				else
				{
					gizmo!.Visibility = Visibility.Hidden;
				}
			});
		}

		private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
		{
			scrollViewer = Global.FindVisualChild<ScrollViewer>(AssociatedObject, "DG_ScrollViewer");

			gizmo = Global.FindVisualChild<FrameworkElement>(AssociatedObject, "dragCellGizmo");
			gizmo.Visibility = Visibility.Visible;
			gizmo.MouseLeftButtonDown += Gizmo_MouseLeftButtonDown;
			gizmo.TouchDown += Gizmo_TouchDown;

			verticalScrollBar = Global.FindVisualChild<ScrollBar>(AssociatedObject, "PART_VerticalScrollBar");
			horizontalScrollBar = Global.FindVisualChild<ScrollBar>(AssociatedObject, "PART_HorizontalScrollBar");

			scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;

			Style? parentStyle = AssociatedObject.CellStyle;
			if (parentStyle == null)
			{
				parentStyle = AssociatedObject.FindResource(typeof(DataGridCell)) as Style;
			}
			// Wraps the existing cell style, or the implicit DataGridCell style, so that the
			// cells' look is kept. OnDetaching undoes this through BasedOn.
			Style childStyle = new Style(typeof(DataGridCell), parentStyle);
			childStyle.Setters.Add(new EventSetter(DataGridCell.GotFocusEvent, new RoutedEventHandler(CellGotFocus)));
			AssociatedObject.CellStyle = childStyle;

			headersPresenter = Global.FindVisualChild<DataGridColumnHeadersPresenter>(AssociatedObject, "PART_ColumnHeadersPresenter");

			UpdateGizmoPosition();
		}

		private void Gizmo_TouchDown(object sender, TouchEventArgs e)
		{
			// Marking the press handled stops it from routing further up the tree.
			e.Handled = true;

			TouchPoint point = e.GetTouchPoint(AssociatedObject);
			BeginDrag(point.Position);
		}

		private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			UpdateGizmoPosition();
		}

		private void Gizmo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;

			Point pt = e.GetPosition(AssociatedObject);
			BeginDrag(pt);
		}

#pragma warning disable CS8604, CS8602 // Possible null reference argument.
		/// <summary>
		/// Positions are kept in content coordinates (scroll value plus margin), so scrolling
		/// during the drag does not move the start point. All handlers are local closures sharing
		/// the from/to state below.
		/// </summary>
		private void BeginDrag(Point mouseStartPosition)
		{
			Point lastMouseOffset = mouseStartPosition;

			DataGridCell fromCell = currentCell;
			CharacterizationDialogViewModel.CharacterizationItem? fromCellDataContext = currentDataContext;
			Guid fromIdDataDefinition = currentIdDataDefinition;

			DataGridCell toCell = currentCell;
			CharacterizationDialogViewModel.CharacterizationItem? toCellDataContext = fromCellDataContext;
			Guid toIdDataDefinition = fromIdDataDefinition;

			Point scrollBarPosition = new Point(horizontalScrollBar.Value, verticalScrollBar.Value);
			// For example, a vertical scroll of 30 and a gizmo top of 60 give a start Y of 90.
			Point startPosition = new Point(scrollBarPosition.X + gizmo.Margin.Left, scrollBarPosition.Y + gizmo.Margin.Top);
			Point currentGizmoPosition = startPosition;

			int gap = 100;
			// Inner area that excludes the frozen columns, the headers and a 100-pixel band on
			// each side. A pointer above or below it scrolls the view by one unit for each
			// DragOver event.
			Rect scrollMargin = new Rect(
				gap + AssociatedObject.NonFrozenColumnsViewportHorizontalOffset,
				gap + headersPresenter.ActualHeight,
				AssociatedObject.ActualWidth - (gap * 2 + AssociatedObject.NonFrozenColumnsViewportHorizontalOffset),
				AssociatedObject.ActualHeight - (gap * 2 + headersPresenter.ActualHeight));

			MouseEventHandler mouseMoveHandler = (o, me) =>
			{
			};

			DragEventHandler dragEnterHandler = (o, de) =>
			{
				de.Effects = DragDropEffects.Move;
			};

			DragEventHandler dragOverHandler = (o, de) =>
			{
				de.Effects = DragDropEffects.Move;

				Point mousePosition = de.GetPosition(AssociatedObject);
				// Pointer movement since the last event is added to the gizmo's content position.
				Point gizmoMdelta = new Point(mousePosition.X - lastMouseOffset.X, mousePosition.Y - lastMouseOffset.Y);
				currentGizmoPosition.Offset(gizmoMdelta.X, gizmoMdelta.Y);

				double horizontalDistance = currentGizmoPosition.X - startPosition.X;
				double verticalDistance = currentGizmoPosition.Y - startPosition.Y;
				// Moving more than 100 pixels sideways from the start resets the target to the
				// source and shows a no-drop cursor.
				if (Math.Abs(horizontalDistance) < 100)
				{
					if (mousePosition.Y > scrollMargin.Bottom)
					{
						int speed = 1;
						scrollViewer.ScrollToVerticalOffset(verticalScrollBar.Value + speed);
					}
					if (mousePosition.Y < scrollMargin.Top)
					{
						int speed = 1;
						scrollViewer.ScrollToVerticalOffset(verticalScrollBar.Value - speed);
					}

					// Keeps X fixed at the start column and lets Y follow the pointer, converted
					// back to viewport coordinates by subtracting the scroll values.
					gizmo.Margin = new Thickness(startPosition.X - horizontalScrollBar.Value, currentGizmoPosition.Y - verticalScrollBar.Value, 0, 0);
					// Probes 5 pixels above the gizmo's top, inside the cell whose lower edge it
					// sits on.
					Point target = new Point(gizmo.Margin.Left + pointTestOffset, gizmo.Margin.Top - 5);
					DataGridCell? dataGridCell = Global.TryFindFromPoint<DataGridCell>(AssociatedObject, target);
					if (dataGridCell != null)
					{
						CharacterizationDialogViewModel.CharacterizationItem? toCharacternizationItem = dataGridCell.DataContext as CharacterizationDialogViewModel.CharacterizationItem;
						CharacterizationDialogViewModel.ColumnHeader? columnHeader = dataGridCell.Column.Header as CharacterizationDialogViewModel.ColumnHeader;
						if (AssociatedObject.DataContext is IDragCellSelectNotification notificationTarget)
						{
							toCell = dataGridCell;
							toCellDataContext = toCharacternizationItem;
							toIdDataDefinition = columnHeader.DataDefinition.Id;
							notificationTarget.SetCellSelected(fromCellDataContext, toCellDataContext, fromIdDataDefinition, toIdDataDefinition);
						}
					}
				}
				else
				{
					de.Effects = DragDropEffects.None;
					if (AssociatedObject.DataContext is IDragCellSelectNotification notificationTarget)
					{
						toCell = fromCell;
						toCellDataContext = fromCellDataContext;
						toIdDataDefinition = fromIdDataDefinition;
						notificationTarget.SetCellSelected(fromCellDataContext, toCellDataContext, fromIdDataDefinition, toIdDataDefinition);
					}
				}

				lastMouseOffset = mousePosition;
			};

			DragEventHandler dropHandler = (o, de) =>
			{
				if (AssociatedObject.DataContext is IDragCellSelectNotification notificationTarget)
				{
					// A drop on the source cell changes nothing. Otherwise the target becomes the
					// current cell, is scrolled into view and is reported again after the fill.
					if ((fromCellDataContext != toCellDataContext) || (fromIdDataDefinition != toIdDataDefinition))
					{
						notificationTarget.DoFillRange(fromCellDataContext, toCellDataContext, fromIdDataDefinition, toIdDataDefinition);

						AssociatedObject.CurrentCell = new DataGridCellInfo(toCell);
						currentCell = toCell;
						currentDataContext = toCellDataContext;
						currentIdDataDefinition = toIdDataDefinition;
						AssociatedObject.ScrollIntoView(toCell.DataContext, toCell.Column);

						notificationTarget.SetCellSelected(fromCellDataContext, toCellDataContext, fromIdDataDefinition, toIdDataDefinition);
					}
				}
			};

			AssociatedObject.AllowDrop = true;
			AssociatedObject.PreviewMouseMove += mouseMoveHandler;
			AssociatedObject.DragEnter += dragEnterHandler;
			AssociatedObject.PreviewDragOver += dragOverHandler;
			AssociatedObject.Drop += dropHandler;

			// Set around the blocking call so that ScrollChanged during auto-scroll does not
			// reposition the gizmo.
			isDragging = true;
			var res = DragDrop.DoDragDrop(gizmo, this, DragDropEffects.Move);
			isDragging = false;

			// Removes the handlers after the drop or cancel so that the next drag does not stack
			// duplicate handlers.
			AssociatedObject.AllowDrop = false;
			AssociatedObject.PreviewMouseMove -= mouseMoveHandler;
			AssociatedObject.DragEnter -= dragEnterHandler;
			AssociatedObject.PreviewDragOver -= dragOverHandler;
			AssociatedObject.Drop -= dropHandler;

			UpdateGizmoPosition();
		}
#pragma warning restore CS8604, CS8602 // Possible null reference argument.

		/// <summary>
		/// Reverses the wiring done in Loaded and clears the selection by reporting nulls and empty
		/// ids.
		/// </summary>
		protected override void OnDetaching()
		{
			AssociatedObject.Loaded -= AssociatedObject_Loaded;

			if (gizmo != null)
			{
				gizmo.MouseLeftButtonDown -= Gizmo_MouseLeftButtonDown;
				gizmo.TouchDown -= Gizmo_TouchDown;

				gizmo.Visibility = Visibility.Hidden;
			}

			if (scrollViewer != null)
			{
				scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
			}

			Style? style = AssociatedObject.CellStyle;
			if (style != null)
			{
				// Reverts to the style that Loaded wrapped.
				AssociatedObject.CellStyle = style.BasedOn;
			}

			if (AssociatedObject.DataContext is IDragCellSelectNotification notificationTarget)
			{
				notificationTarget.SetCellSelected(null, null, Guid.Empty, Guid.Empty);
			}
		}

		#region Helpers
		/// <summary>
		/// Gets the row container for the current item, its cells presenter, and then the cell at
		/// the column's index. If that cell is not generated, it scrolls and retries once. Returns
		/// null when there is no valid current cell or the row is not realized.
		/// </summary>
		public static DataGridCell? GetCurrentCell(DataGrid dataGrid)
		{
			var currentCell = dataGrid.CurrentCell;
			if (!dataGrid.CurrentCell.IsValid)
				return null;

			var container = dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.CurrentCell.Item);
			if (container == null)
				return null;

			var rowContainer = GetVisualChild<DataGridCellsPresenter>(container);
			if (rowContainer == null)
				return null;

			var cell = rowContainer.ItemContainerGenerator.ContainerFromIndex(dataGrid.Columns.IndexOf(dataGrid.CurrentCell.Column));
			if (!(cell is DataGridCell))
			{
				dataGrid.ScrollIntoView(container, dataGrid.CurrentCell.Column);
				cell = rowContainer.ItemContainerGenerator.ContainerFromIndex(dataGrid.Columns.IndexOf(dataGrid.CurrentCell.Column));
			}

			return cell as DataGridCell;
		}

		/// <summary>
		/// Depth-first search that tests each child before descending into it and returns the first
		/// match of type TRet.
		/// </summary>
		public static TRet? GetVisualChild<TRet>(DependencyObject? target) where TRet : DependencyObject
		{
			if (target == null)
				return default(TRet);

			for (int iChild = 0; iChild < VisualTreeHelper.GetChildrenCount(target); iChild++)
			{
				var child = VisualTreeHelper.GetChild(target, iChild);
				if (child != null && child is TRet)
					return (TRet)child;

				var result = GetVisualChild<TRet>(child);
				if (result != null)
					return result;
			}
			return default(TRet);
		}
		#endregion
	}
}
