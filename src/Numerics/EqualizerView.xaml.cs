/*
 * Code-behind for a control that edits an equalizer strip's list of IIR filters. It adds, deletes
 * and clears filters, copies and pastes them as XML through a shared string, imports and exports
 * biquad coefficients through dialogs, and reorders filters by drag and drop. The chosen strip
 * flows into the Config's graphic view model through the SelectedFilter property, and an incoming
 * view-EQ event can select a strip in the combo box. Dragging runs in order: a press on a
 * "DragHandle" element records the item, a mouse move past the system threshold starts DoDragDrop,
 * DragOver scrolls and marks the target, and Drop moves the item. Wheel and double-click handlers
 * nudge or reset the strip's gain and delay.
 */
using Fenvitro.Briverel.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace Numerics
{
    /// <summary>
    /// Interaction logic for EqualizerView.xaml
    /// </summary>
    internal sealed partial class EqualizerView : UserControl, IWeakEventListener
    {
		#region Data members
		/// <summary>
		/// Window-relative press position, since the handlers pass null to GetPosition; mouse move
		/// compares against it to decide when a drag starts.
		/// </summary>
		private Point dragStartPoint;
		/// <summary>
		/// Set while DoDragDrop runs so that further mouse moves do not start a nested drag; reset
		/// once DoDragDrop returns.
		/// </summary>
		private bool isDragging = false;
		/// <summary>
		/// The single ListBoxItem whose Tag currently holds a drop marker, kept so ClearDropMarker
		/// can reset it.
		/// </summary>
		private ListBoxItem dropMarkerItem;
		/// <summary>
		/// Row and bound data captured at press time; mouse move starts a drag only when both are
		/// non-null.
		/// </summary>
		private ListBoxItem dragItem;
		private object dragData;
		#endregion

		/// <summary>
		/// Defaults to null; every change runs SelectedFilter_OnValueChanged.
		/// </summary>
		public static readonly DependencyProperty SelectedFilterProperty = DependencyProperty.Register(
			"SelectedFilter",
			typeof(IFilter),
			typeof(EqualizerView),
			new PropertyMetadata(null, SelectedFilter_OnValueChanged)
		);
		public IFilter SelectedFilter
		{
			get { return (IFilter)GetValue(SelectedFilterProperty); }
			set { SetValue(SelectedFilterProperty, value); }
		}

		// The strip picked in the combo box is the one the config's EQ graphs show.
		private static void SelectedFilter_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Changes made before the DataContext is a Config are not forwarded.
			var config = ((EqualizerView)d).DataContext as Config;
			if (config != null)
			{
				config.graphicVMBase.selectedStrip = (IFilter)e.NewValue;
			}
		}

		public EqualizerView()
        {
            // Registers with the view-EQ event manager; its events arrive through
            // ReceiveWeakEvent.
            Message.ViewEqEventManager.AddListener(Message.singleton.viewEqEventSource, this);

            InitializeComponent();

            // Expanded and Collapsed share one handler that resizes expanderRow.
            iirExpander.Expanded += new RoutedEventHandler(iirExpandedOrCollapsed);
            iirExpander.Collapsed += new RoutedEventHandler(iirExpandedOrCollapsed);
        }


        /// <summary>
        /// Treats every incoming event as a ViewEqEventArgs and reports it as handled by returning
        /// true.
        /// </summary>
        public Boolean ReceiveWeakEvent(Type managerType, Object sender, EventArgs e)
        {
            viewEq_handler(sender, (Message.ViewEqEventSource.ViewEqEventArgs)e);
            return true;
        }

        private void viewEq_handler(object source, Message.ViewEqEventSource.ViewEqEventArgs args)
        {
            // A strip that is not among the combo box items leaves the current selection
            // unchanged.
            if (filterComboBox.Items.Contains(args.strip))
            {
                filterComboBox.SelectedItem = args.strip;
            }
        }

		

		private void ButtonAdd_Click(object sender, RoutedEventArgs e)
		{
			// The button's DataContext must be an EqFilter or null; the hard cast assumes nothing
			// else.
			var eqFilter = (EqFilter)((Button)sender).DataContext;
			if (eqFilter != null)
			{
				// Each filter added here takes the next colour from the strip's own generator.
				var color = eqFilter.colorGeneratorForIIRFilters.NextColor();
				var iirFilter = new IIRFilter();
				iirFilter.color = color;

				eqFilter.iirFilters.Add(iirFilter);

				// Selecting and scrolling keeps the new row visible at the end of the list.
				iirListBox.SelectedItem = iirFilter;
				iirListBox.ScrollIntoView(iirListBox.SelectedItem);
			}
		}

		private void ButtonDelete_Click(object sender, RoutedEventArgs e)
		{
			var eqFilter = (EqFilter)((Button)sender).DataContext;
			if (eqFilter != null)
			{
				eqFilter.iirFilters.Remove((IIRFilter)iirListBox.SelectedItem);
			}
		}

		private void ButtonClearAll_Click(object sender, RoutedEventArgs e)
		{
			var eqFilter = (EqFilter)((Button)sender).DataContext;
			if (eqFilter != null)
			{
				eqFilter.iirFilters.Clear();
			}
		}

		private void ButtonAdd50_Click(object sender, RoutedEventArgs e)
		{
			var eqFilter = (EqFilter)((Button)sender).DataContext;
			if (eqFilter != null)
			{
				// These 50 filters are not given a colour from the generator, unlike a single Add.
				for (var i = 0; i < 50; ++i)
				{
					eqFilter.iirFilters.Add(new IIRFilter());
				}
			}
		}

		private void ButtonExportBiquad_Click(object sender, RoutedEventArgs e)
		{
			var eqFilter = (sender as Button).DataContext as EqFilter;
			if (eqFilter != null)
			{
				var exportWindow = new BiquadExportWindow(eqFilter);
				exportWindow.Owner = Application.Current.MainWindow;
				exportWindow.ShowDialog();
			}
		}

		private void ButtonCopy_Click(object sender, RoutedEventArgs e)
		{
			var iirFilter = iirListBox.SelectedItem as IIRFilter;
			if (iirFilter != null)
			{
				// The copy is an XML string held in ClipboardState rather than on the system
				// clipboard. Copying with no selection empties it, which makes paste do nothing.
				var serializer = new XmlSerializer(typeof(IIRFilter));
				var writer = new StringWriter();
				serializer.Serialize(writer, iirFilter);

				ClipboardState.copiedIirFilter = writer.ToString();
			}
			else
			{
				ClipboardState.copiedIirFilter = string.Empty;
			}
		}

		private void ButtonPaste_Click(object sender, RoutedEventArgs e)
		{
			var eqFilter = (sender as Button).DataContext as EqFilter;
			// Each paste deserializes a fresh object, so pasting twice adds two independent
			// filters.
			if (eqFilter != null && ClipboardState.copiedIirFilter != string.Empty)
			{
				var serializer = new XmlSerializer(typeof(IIRFilter));
				var reader = new StringReader(ClipboardState.copiedIirFilter);
				var iirFilter = serializer.Deserialize(reader) as IIRFilter;

				eqFilter.iirFilters.Add(iirFilter);

				iirListBox.SelectedItem = iirFilter;
				iirListBox.ScrollIntoView(iirListBox.SelectedItem);
			}
		}

		private void ImportExportButton_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as Button;
			if (button != null && button.ContextMenu != null)
			{
				// Setting PlacementTarget before opening lets GetContextMenuFilter reach the
				// button's EqFilter from a menu item.
				button.ContextMenu.PlacementTarget = button;
				button.ContextMenu.IsOpen = true;
			}
		}

		/// <summary>
		/// Walks from the menu item to its parent ContextMenu, then to the PlacementTarget, then to
		/// that element's DataContext; any missing link yields null.
		/// </summary>
		private EqFilter GetContextMenuFilter(object sender)
		{
			var menuItem = sender as MenuItem;
			if (menuItem == null)
				return null;

			var contextMenu = menuItem.Parent as ContextMenu;
			if (contextMenu == null)
				return null;

			var element = contextMenu.PlacementTarget as FrameworkElement;
			if (element == null)
				return null;

			return element.DataContext as EqFilter;
		}

		private void MenuItemImportBiquads_Click(object sender, RoutedEventArgs e)
		{
			var eqFilter = GetContextMenuFilter(sender);
			if (eqFilter == null)
				return;

			// Add new iir filter into the list
			var color = eqFilter.colorGeneratorForIIRFilters.NextColor();
			// A placeholder filter of type Imported is added before the file is chosen. It
			// survives only when ImportBiquadsDialog returns true, and is removed on file-dialog
			// cancel, import-dialog cancel, or any exception.
			var newFilter = new IIRFilter();
			newFilter.color = color;
			newFilter.type = IIRFilter.Type.Imported;
			eqFilter.iirFilters.Add(newFilter);
			iirListBox.SelectedItem = newFilter;
			iirListBox.ScrollIntoView(newFilter);

			var dlg = new Microsoft.Win32.OpenFileDialog()
			{
				FileName = "",
				DefaultExt = ".txt",
				Filter = "Biquad coefficients |*.txt|All files |*.*",
				Title = "Import Biquad Coefficients",
			};

			var dlgResult = dlg.ShowDialog();
			if (dlgResult.HasValue && dlgResult.Value)
			{
				try
				{
					// The import dialog receives the new filter and the chosen path; exceptions
					// from constructing or showing it land in the catch below.
					var importWindow = new ImportBiquadsDialog(newFilter, dlg.FileName);
					importWindow.Owner = Application.Current.MainWindow;
					var result = importWindow.ShowDialog();
					if (!(result.HasValue && result.Value))
					{
						// Dialog was cancelled. Remove the new (invalid) IIRFilter we added above.
						eqFilter.iirFilters.Remove(newFilter);
					}
				}
				catch (Exception ex)
				{
					// Remove the new (invalid) IIRFilter we added above.
					eqFilter.iirFilters.Remove(newFilter);

					MessageBox.Show("Error during import:\n" + ex.Message, "BRIVEREL", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			else
			{
				// Remove the new (invalid) IIRFilter we added above.
				eqFilter.iirFilters.Remove(newFilter);
			}
		}

		private void MenuItemExportBiquads_Click(object sender, RoutedEventArgs e)
		{
			var eqFilter = GetContextMenuFilter(sender);
			if (eqFilter != null)
			{
				var exportWindow = new BiquadExportWindow(eqFilter);
				exportWindow.Owner = Application.Current.MainWindow;
				exportWindow.ShowDialog();
			}
		}


		// Mouse left button watch for a previous MouseDown; otherwise, items get dragged on mere MouseMove.
		private void iirListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// A new press always cancels any pending drag state.
			dragStartPoint = e.GetPosition(null);
			isDragging = false;

			// OriginalSource is the innermost element hit, possibly a text element inside the row
			// template, so the handle and row are found by walking up from it.
			var src = (DependencyObject)e.OriginalSource;

			// Only allow dragging when the drag operation starts on a designated drag handle.
			if (!IsInDragHandle(src))
			{
				// Instead, just clear the selection.
				dragItem = null;
				dragData = null;
				return;
			}

			// The row's DataContext, the bound IIRFilter, becomes the drag payload.
			dragItem = FindAncestor<ListBoxItem>(src);

			if (dragItem != null)
				dragData = dragItem.DataContext;
			else
				dragData = null;
		}

		private void iirListBox_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed && !isDragging && dragItem != null && dragData != null)
			{
				var currentPosition = e.GetPosition(null);
				var diff = dragStartPoint - currentPosition;

				// The drag starts when either axis exceeds its threshold; for example, with both
				// thresholds at 4 pixels, moving 3 right and 5 down starts it.
				if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
						Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
				{
					var listBox = sender as ListBox;

					isDragging = true;

					if (listBox != null)
					{
						// Selecting the dragged item first keeps it highlighted during the drag.
						listBox.SelectedItem = dragData;
					}

					// DoDragDrop blocks until the drop or cancel finishes, so the cleanup after it
					// always runs once per drag.
					DragDrop.DoDragDrop(dragItem, dragData, DragDropEffects.Move);
					isDragging = false;

					ClearDropMarker();

					dragItem = null;
					dragData = null;
				}
			}
		}

		private void iirListBox_DragOver(object sender, DragEventArgs e)
		{
			// Only IIRFilter payloads are accepted; anything else shows no-drop and clears the
			// marker.
			if (e.Data.GetDataPresent(typeof(IIRFilter)))
			{
				e.Effects = DragDropEffects.Move;

				var listBox = sender as ListBox;
				if (listBox == null)
					return;

				var position = e.GetPosition(listBox);
				AutoScroll(listBox, position);

				// When the pointer is not over a row, GetEdgeItem falls back to the first or last
				// row if the pointer is outside the list's height; otherwise there is no target
				// and no marker.
				var targetItem = FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource) ?? GetEdgeItem(listBox, position);
				UpdateDropMarker(listBox, targetItem, position);
			}
			else
			{
				e.Effects = DragDropEffects.None;

				ClearDropMarker();
			}
		}

		private void iirListBox_Drop(object sender, DragEventArgs e)
		{
			ClearDropMarker();

			if (e.Data.GetDataPresent(typeof(IIRFilter)))
			{
				var listBox = sender as ListBox;
				var obj = e.Data.GetData(typeof(IIRFilter)) as IIRFilter;
				if (listBox == null || obj == null)
					return;

				var dropPosition = e.GetPosition(listBox);
				var targetItem = FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource) ?? GetEdgeItem(listBox, dropPosition);

				var eqFilter = listBox.DataContext as EqFilter;

				if (eqFilter != null)
				{
					// Get the indices of the currently moving object and the drop destination object.
					var sourceIndex = eqFilter.iirFilters.IndexOf(obj);
					// The container index is taken as the item's index in iirFilters, which holds
					// while the list shows that collection in order.
					var targetIndex = targetItem != null ? listBox.ItemContainerGenerator.IndexFromContainer(targetItem) : -1;

					// Dropping on the item itself or on an unresolved row does nothing.
					if (sourceIndex < 0 || targetIndex < 0 || sourceIndex == targetIndex)
						return;

					// Compute target index based up on the position of the drop location, i.e. whether the target item was dragged above or below it compared to the mouse position.
					// If dragging from top to bottom, consider the target index to be below the target item so that it can be placed into the last position.
					var targetOrigin = targetItem.TransformToAncestor(listBox).Transform(new Point(0, 0));
					var offsetY = dropPosition.Y - targetOrigin.Y;
					var itemHeight = targetItem.ActualHeight;

					var newIndex = targetIndex;

					// Rows of height 20: moving index 1 onto index 4 with offset 15 (lower half)
					// gives 4, so the item lands after the old item 4, while offset 5 gives 3,
					// landing before it. Moving index 5 onto index 2 gives 3 in the lower half and
					// 2 in the upper half, again after or before the target.
					if (offsetY >= itemHeight / 2.0)
					{
						newIndex = targetIndex;

						if (sourceIndex >= targetIndex)
							newIndex = targetIndex + 1;
					}
					else if (sourceIndex < targetIndex)
						newIndex = targetIndex - 1;
					else
						newIndex = targetIndex;

					// Clamps the result into 0..Count-1 so Move always gets a valid index.
					newIndex = Math.Max(0, Math.Min(newIndex, eqFilter.iirFilters.Count - 1));

					// For example, dropping item 3 in the upper half of item 4 yields 3, so
					// nothing moves.
					if (newIndex != sourceIndex)
					{
						eqFilter.iirFilters.Move(sourceIndex, newIndex);
						listBox.SelectedItem = obj;
						listBox.ScrollIntoView(obj);
					}
				}
			}
		}

		// Compute where the dragged item will be placed and show a marker.
		private void UpdateDropMarker(ListBox listBox, ListBoxItem targetItem, Point position)
		{
			// Uses the same half-height split as Drop, so "DropAbove" and "DropBelow" match where
			// Drop places the item.
			ClearDropMarker();

			if (targetItem != null)
			{
				var targetOrigin = targetItem.TransformToAncestor(listBox).Transform(new Point(0, 0));
				var itemHeight = targetItem.ActualHeight;

				var offsetY = position.Y - targetOrigin.Y;

				if (offsetY < itemHeight / 2.0)
				{
					targetItem.Tag = "DropAbove";
				}
				else
				{
					targetItem.Tag = "DropBelow";
				}

				dropMarkerItem = targetItem;
			}
		}

		private void iirListBox_DragLeave(object sender, DragEventArgs e)
		{
			ClearDropMarker();
		}

		/// <summary>
		/// Only the one remembered row's Tag is reset to null.
		/// </summary>
		private void ClearDropMarker()
		{
			if (dropMarkerItem != null)
			{
				dropMarkerItem.Tag = null;
				dropMarkerItem = null;
			}
		}

		private void AutoScroll(FrameworkElement target, Point position)
		{
			var scrollViewer = GetScrollViewer(target);
			if (scrollViewer == null)
				return;

			// A pointer 10 pixels from the top scrolls up 16 pixels per DragOver event, never
			// below offset 0; within 24 pixels of the bottom it scrolls down 16.
			var edgeDistance = 24.0;   // Max pixel distance from top or bottom of ListBox to trigger scrolling.
			var scrollSpeed = 16.0;   // Scrolling speed.        

			// Logic for scrolling window as the mouse cursor approaches the various edges.
			if (position.Y < edgeDistance)
			{
				scrollViewer.ScrollToVerticalOffset(Math.Max(0.0, scrollViewer.VerticalOffset - scrollSpeed));
			}
			else if (position.Y > target.RenderSize.Height - edgeDistance)
			{
				scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + scrollSpeed);
			}
		}

		// Find ScrollViewer recursively on a UI element.
		internal static ScrollViewer GetScrollViewer(DependencyObject root)
		{
			// Depth-first search over the visual tree that returns the root itself if it is a
			// ScrollViewer, else the first one found among its descendants.
			if (root == null)
				return null;
			var scrollViewer = root as ScrollViewer;
			if (scrollViewer != null)
				return scrollViewer;
			var children = VisualTreeHelper.GetChildrenCount(root);
			for (var i = 0; i < children; ++i)
			{
				var child = VisualTreeHelper.GetChild(root, i);
				var result = GetScrollViewer(child);
				if (result != null)
					return result;
			}
			return null;
		}

		private ListBoxItem GetEdgeItem(ListBox listBox, Point position)
		{
			// A position at or above the top maps to the first container and at or below the
			// bottom to the last; anything inside the list yields null.
			if (listBox == null || listBox.Items.Count == 0)
				return null;

			if (position.Y <= 0.0)
				return listBox.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
			if (position.Y >= listBox.RenderSize.Height)
				return listBox.ItemContainerGenerator.ContainerFromIndex(listBox.Items.Count - 1) as ListBoxItem;

			return null;
		}

		internal static DependencyObject GetParentObject(DependencyObject child)
		{
			if (child == null)
				return null;

			//handle content elements separately
			var content = child as ContentElement;
			// ContentElements such as text runs are not Visuals, and VisualTreeHelper.GetParent
			// throws for them, so they are resolved through ContentOperations and then
			// FrameworkContentElement.Parent.
			if (content != null)
			{
				var parent = ContentOperations.GetParent(content);
				if (parent != null)
					return parent;

				var fce = content as FrameworkContentElement;
				return fce != null ? fce.Parent : null;
			}

			//if it's not a ContentElement, rely on VisualTreeHelper
			if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
				return VisualTreeHelper.GetParent(child);

			//if we're here, it means that the visual tree ended abruptly and that 
			//we should use LogicalTreeHelper instead to walk up the logical tree.
			//Not using LogicalTreeHelper by default since it's substantial slower 

			return LogicalTreeHelper.GetParent(child);
		}

		private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
		{
			// The starting element itself is tested first, so a ListBoxItem passed in is returned
			// as is.
			while (current != null)
			{
				if (current is T)
					return (T)current;
				current = GetParentObject(current);
			}
			return null;
		}

		// Logic to enforce that dragging only starts in designated drag handle regions of an UI element.
		internal static Boolean IsInDragHandle(DependencyObject current)
		{
			while (current != null)
			{
				var conductor = current as FrameworkElement;

				// object.Equals compares by value, so only a Tag equal to the string "DragHandle"
				// matches on the element or any ancestor.
				if (conductor != null && object.Equals(conductor.Tag, "DragHandle"))
					return true;

				current = GetParentObject(current);
			}
			return false;
		}
		

		private void IIRFilterView_GotFocus(object sender, RoutedEventArgs e)
		{
			// Focusing any control inside a row's view selects that row.
			iirListBox.SelectedItem = ((FrameworkElement)sender).DataContext;
		}

		private void ImportedBiquadsView_GotFocus(object sender, RoutedEventArgs e)
		{
			var element = sender as FrameworkElement;
			if (element != null)
			{
				iirListBox.SelectedItem = element.DataContext;
			}
		}

		private void iirListBox_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// A mouse-down reaching the list itself clears the selection.
			iirListBox.SelectedItem = null;
		}


		private void iirExpandedOrCollapsed(object sender, RoutedEventArgs e)
		{
			Expander expander = sender as Expander;
			if (expander.IsExpanded)
			{
				// The expanded section fills the remaining space; collapsed, the row shrinks to
				// its content.
				expanderRow.Height = new GridLength(1, GridUnitType.Star);
			}
			else
			{
				expanderRow.Height = GridLength.Auto;
			}
		}

		private void GainSlider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var filter = (sender as Slider).DataContext as EqFilter;
			if (filter != null)
			{
				// Double-click resets gain to 0 dB.
				filter.gainDb = 0;
			}
		}

		private void GainSlider_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			var filter = (sender as Slider).DataContext as EqFilter;
			if (filter != null)
			{
				// One step of 0.1 dB per wheel event whatever the delta's size; on the slider,
				// wheel up lowers gain and wheel down raises it.
				if (e.Delta > 0)
					filter.gainDb -= 0.1;
				if (e.Delta < 0)
					filter.gainDb += 0.1;
			}
		}

		private void GainTextBox_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			var filter = (sender as TextBox).DataContext as EqFilter;
			if (filter != null)
			{
				// On the text box, wheel up raises gain by 0.1 dB and wheel down lowers it.
				if (e.Delta > 0)
					filter.gainDb += 0.1;
				if (e.Delta < 0)
					filter.gainDb -= 0.1;
			}
		}

		private void DelaySlider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var filter = (sender as Slider).DataContext as EqFilter;
			if (filter != null)
			{
				// Double-click resets delay to 0 ms.
				filter.delayMs = 0;
			}
		}

		private void DelaySlider_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			var filter = (sender as Slider).DataContext as EqFilter;
			if (filter != null)
			{
				// One step of 0.01 ms per wheel event; on the slider, wheel up lowers delay and
				// wheel down raises it.
				if (e.Delta > 0)
					filter.delayMs -= 0.01;
				if (e.Delta < 0)
					filter.delayMs += 0.01;
			}
		}

		private void DelayTextBox_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			var filter = (sender as TextBox).DataContext as EqFilter;
			if (filter != null)
			{
				// On the text box, wheel up raises delay by 0.01 ms and wheel down lowers it.
				if (e.Delta > 0)
					filter.delayMs += 0.01;
				if (e.Delta < 0)
					filter.delayMs -= 0.01;
			}
		}
	}
}
