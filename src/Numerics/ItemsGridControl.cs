/*
 * Shows each item's template content as a row of one Grid named PART_Grid, with a draggable
 * splitter row between neighbouring items. The layout alternates rows: item i sits at child and
 * row 2i, and the splitter above it at 2i - 1. Element rows share the space by star sizing, with a
 * minimum height of 150, and splitter rows size to their content. Collection changes are replayed
 * on the grid by adding, moving, removing or rebuilding rows, and rows are renumbered after each
 * edit.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Numerics {
	internal sealed class LayoutException:Exception {
		internal LayoutException(string message):base(message){
		}
	}

	internal sealed class ItemsGridControl:ItemsControl {
		private Grid _grid;
		public ItemsGridControl () {
		}
		/// <summary>
		/// The grid exists only once the template is applied, so items already in the collection
		/// are laid out here. Before that, AddItem builds content but attaches nothing.
		/// </summary>
		public override void OnApplyTemplate() {			base.OnApplyTemplate();
			if(Template != null) {
				_grid = Template.FindName("PART_Grid", this)as Grid;
			}
			foreach(var item in Items) {				AddItem(item);
			}
		}
		/// <summary>
		/// Only single-item changes are replayed. Add and Replace use only the first new item, and
		/// Remove or Move with several items throws.
		/// </summary>
		protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
			base.OnItemsChanged(e);
			switch(e.Action) {
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					// The new item's panel is appended at the bottom, then moved to the item's
					// index.
					if(Items.Count > 0) {
						AddItem(e.NewItems[0]);
						MoveItem(Items.Count - 1, e.NewStartingIndex);
					}
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
					// The old item's panel goes, and the new item's panel takes its place.
					RemoveItem(e.OldStartingIndex);
					AddItem(e.NewItems[0]);
					MoveItem(Items.Count - 1, e.NewStartingIndex);
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
					if(e.OldItems.Count > 1) {
						throw new Exception();
					}
					RemoveItem(e.OldStartingIndex);
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
					if(e.OldItems.Count != 1) {
						throw new Exception();
					}
					MoveItem(e.OldStartingIndex, e.NewStartingIndex);
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
					ResetItems();
					break;
				default:
					throw new Exception("Action not handled");
			}
		}
		/// <summary>
		/// The first item gets one star row. Each later item adds an auto-sized splitter row and
		/// then a star row, which keeps the even/odd pattern of children.
		/// </summary>
		private void AddItem(object item) {
			var element = ItemTemplate.LoadContent()as FrameworkElement;
			if(element != null) {
				element.DataContext = item;
				if(_grid != null) {
					if(_grid.RowDefinitions.Count == 0) {
						_grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star), MinHeight = 150 });
						Grid.SetRow(element, _grid.RowDefinitions.Count - 1);
						_grid.Children.Add(element);
					}
					else {
						_grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
						_grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star), MinHeight = 150 });
						var splitter = CreateSplitter();
						Grid.SetRow(splitter, _grid.RowDefinitions.Count - 2);
						Grid.SetRow(element, _grid.RowDefinitions.Count - 1);

						_grid.Children.Add(splitter);
						_grid.Children.Add(element);
					}
				}
			}
		}
		/// <summary>
		/// Takes out the element at child 2 * oldIndex together with one adjacent splitter. It then
		/// inserts the element and a new splitter at newIndex, with index 0 putting the element
		/// first. Every child is renumbered to its position.
		/// </summary>
		private void MoveItem(int oldIndex, int newIndex) {
			if(oldIndex == newIndex) {
				return;
			}
			if(_grid != null) {
				var numberOfChildren = _grid.Children.Count;
				var oldChildIndex = oldIndex * 2;
				var childToMove = _grid.Children[oldChildIndex];
				_grid.Children.RemoveAt(oldChildIndex);

				// The last element has no splitter after it, so the splitter before it is removed
				// instead. For example, with e0 s e1 s e2, moving item 2 removes children 4 and
				// then 3.
				if(oldChildIndex == numberOfChildren - 1) {
					_grid.Children.RemoveAt(oldIndex * 2 - 1);
				}
				else {
					_grid.Children.RemoveAt(oldIndex * 2);
				}
				if(newIndex == 0) {
					_grid.Children.Insert(0, CreateSplitter());
					_grid.Children.Insert(0, childToMove);
				}
				else {
					_grid.Children.Insert(newIndex * 2 - 1, childToMove);
					_grid.Children.Insert(newIndex * 2 - 1, CreateSplitter());
				}
				// Swaps the heights of the two element rows so that the sizes follow the moved
				// item.
				var tmp = _grid.RowDefinitions[oldIndex * 2].Height;
				_grid.RowDefinitions[oldIndex * 2].Height = _grid.RowDefinitions[newIndex * 2].Height;
				_grid.RowDefinitions[newIndex * 2].Height = tmp;

				for(int i = 0; i < _grid.Children.Count; i++) {
					Grid.SetRow(_grid.Children[i], i);
				}
			}
		}
		/// <summary>
		/// A lone item removes its row and its child. Item 0 also removes the splitter after it,
		/// and any other item removes the splitter before it. The remaining children are then
		/// renumbered.
		/// </summary>
		private void RemoveItem(int index) {
			var element = ItemTemplate.LoadContent()as FrameworkElement;
			if(element != null && _grid != null && _grid.RowDefinitions.Count > 0) {
				if(_grid.Children.Count == 1) {					_grid.RowDefinitions.RemoveAt(0);
					_grid.Children.RemoveAt(0);
				}
				else {
					if(index == 0) {
						_grid.RowDefinitions.RemoveAt(0);
						_grid.RowDefinitions.RemoveAt(0);
						_grid.Children.RemoveAt(0);
						_grid.Children.RemoveAt(0);
					}
					else {
						_grid.RowDefinitions.RemoveAt(index * 2 - 1);
						_grid.RowDefinitions.RemoveAt(index * 2 - 1);
						_grid.Children.RemoveAt(index * 2 - 1);
						_grid.Children.RemoveAt(index * 2 - 1);
					}
				}
				for(int i = 0; i < _grid.Children.Count; i++) {
					Grid.SetRow(_grid.Children[i], i);
				}
			}
		}
		/// <summary>
		/// Rebuilds the whole grid from Items, so any heights set with the splitters are lost.
		/// </summary>
		private void ResetItems() {
			var element = ItemTemplate.LoadContent()as FrameworkElement;
			if(element != null) {
				if(_grid != null) {
					_grid.RowDefinitions.Clear();
					_grid.Children.Clear();
					foreach(var item in Items) {
						AddItem(item);
					}
				}
			}
		}
		/// <summary>
		/// Each call creates its own thin splitter that resizes rows. The brush is frozen, which
		/// makes it unmodifiable.
		/// </summary>
		private static GridSplitter CreateSplitter() {
			GridSplitter splitter = new GridSplitter() { ResizeDirection = GridResizeDirection.Rows };

			splitter.Height = 2;
			splitter.Margin = new Thickness(2, 0, 2, 0);
			splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
			BrushConverter converter = new BrushConverter();
			Brush brush = (Brush)converter.ConvertFromString("#FF0D0F14");
			brush.Freeze();
			splitter.Background = brush;
			return splitter;
		}
	}
}
