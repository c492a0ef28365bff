using Fenvitro.Briverel.Models;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Xml;
using System.Xml.Serialization;

namespace Numerics
{
    /// <summary>
    /// StripContainerView.xaml 的互動邏輯
    /// </summary>
    internal sealed partial class StripContainerView : UserControl
    {
        /// <summary>
        /// StripList is the config's matrixFilter.inputStrips (a FiltersCollection&lt;InputStrip&gt;)
        /// or its matrixFilter.outputStrips (an ObservableCollection&lt;OutputStrip&gt;); the
        /// handlers tell the two apart by that type.
        /// </summary>
        public static readonly DependencyProperty StripListProperty = DependencyProperty.Register
                                                        ("StripList",
                                                        typeof(object),
                                                        typeof(StripContainerView),
                                                        new PropertyMetadata(null, OnStripListChanged));
        public object StripList
        {
            get { return GetValue(StripListProperty); }
            set { SetValue(StripListProperty, value); }
        }

        private static void OnStripListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The registered name is lowercase "config", so bindings must use that exact spelling.
        /// </summary>
        public static readonly DependencyProperty configProperty = DependencyProperty.Register
                                                        ("config",
                                                        typeof(Config),
                                                        typeof(StripContainerView),
                                                        new PropertyMetadata(null));

        public Config config
        {
            get { return (Config)GetValue(configProperty); }
            set { SetValue(configProperty, value); }
        }

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register
                                                        ("Title",
                                                        typeof(string),
                                                        typeof(StripContainerView),
                                                        new PropertyMetadata(""));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Default tab colour is mid grey, RGB 139,139,139, used for the title background until a
        /// TabColor is set.
        /// </summary>
        public static readonly DependencyProperty TabColorProperty = DependencyProperty.Register
                                                        ("TabColor",
                                                        typeof(Color),
                                                        typeof(StripContainerView),
                                                        new PropertyMetadata(Color.FromRgb(139, 139, 139)));

        public Color TabColor
        {
            get { return (Color)GetValue(TabColorProperty); }
            set { SetValue(TabColorProperty, value); }
        }

        public StripContainerView()
        {
            this.InitializeComponent();
            this.Loaded += this.StripContainerView_Loaded;
        }

        void StripContainerView_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void InitWatch()
        {
        }

        static int staticAppVersion;
        static int staticAppVersion2;

        /// <summary>
        /// The last copied strip as XML text, shared by every container; empty until a copy.
        /// </summary>
        static string copiedStrip = string.Empty;

        #region Strip Buttons
        /// <summary>
        /// Appends one new strip, an output strip taking the config's next output colour, and
        /// scrolls the main window's strip scroller to the right end so the new strip is visible.
        /// Requires Application.Current.MainWindow to be a MainWindow.
        /// </summary>
        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            object strip;
            if (StripList is FiltersCollection<InputStrip>)
            {
                strip = new InputStrip();
            }
            else
            {
                strip = new OutputStrip() { color = config.colorGeneratorForOutputStrips.NextColor() };
            }

            ((IList)StripList).Add(strip);
            container.SelectedItem = strip;

            this.InitWatch();


            ((MainWindow)Application.Current.MainWindow).StripScroller.ScrollToRightEnd();
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            if (container.SelectedItem != null)
            {
                ((IList)StripList).Remove(container.SelectedItem);
            }

            this.InitWatch();
        }

        private void ButtonCopy_Click(object sender, RoutedEventArgs e)
        {
            var strip = container.SelectedItem;
            if (strip != null)
            {
                // The strip is copied as XML text, so a paste deserialises a new, separate strip
                // instead of sharing the copied one.
                var serializer = new XmlSerializer(strip.GetType());
                var writer = new StringWriter();
                serializer.Serialize(writer, strip);

                copiedStrip = writer.ToString();
            }
            else
            {
                copiedStrip = string.Empty;
            }
        }

        private void ButtonPaste_Click(object sender, RoutedEventArgs e)
        {
            // An empty string marks "nothing copied". A copied strip of the other kind (an input
            // strip pasted among outputs) is not readable by this container's serializer and is
            // left alone.
            if (copiedStrip != string.Empty)
            {
                var serializer = new XmlSerializer(StripList is FiltersCollection<InputStrip> ? typeof(InputStrip) : typeof(OutputStrip));
                var reader = XmlReader.Create(new StringReader(copiedStrip));
                if (serializer.CanDeserialize(reader))
                {
                    var strip = serializer.Deserialize(reader);

                    ((IList)StripList).Add(strip);
                    container.SelectedItem = strip;
                }
            }
        }
        #endregion

        #region Focus Setting
        /// <summary>
        /// A strip's own controls take the click, so the strip is selected when focus enters it;
        /// Delete and Copy act on that selection.
        /// </summary>
        private void InputStripView_GotFocus(object sender, RoutedEventArgs e)
        {
            container.SelectedItem = ((FrameworkElement)sender).DataContext;
        }

        private void OutputStripView_GotFocus(object sender, RoutedEventArgs e)
        {
            container.SelectedItem = ((FrameworkElement)sender).DataContext;
        }

        private void container_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Focus();
        }
        #endregion

        #region Drag Drop
        private System.Windows.Point container_PreviewDragStartPoint;
        private bool pastScrollThreshold = false;
        private ListBoxItem itemInBeingDragged, previousselectitem;
        private object MousetargetItem;

        /// <summary>
        /// Only a press on a strip's drag handle picks the strip to drag, so sliders and boxes
        /// inside a strip keep their own mouse handling.
        /// </summary>
        private void container_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            container_PreviewDragStartPoint = e.GetPosition(container);

            var src = (DependencyObject)e.OriginalSource;
            itemInBeingDragged = EqualizerView.IsInDragHandle(src) ? FindAncestor<ListBoxItem>(src) : null;
        }

        private void container_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            my_click_method();

            pastScrollThreshold = false;
            this.itemInBeingDragged = null;
            this.MousetargetItem = null;
            this.previousselectitem = null;
        }

        private void container_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (itemInBeingDragged == null)
                return;

            Point position = e.GetPosition(container);
            double sectionViewWidth = itemInBeingDragged.ActualWidth;

            // The first move past a fifth of the dragged strip's width only scrolls and sets
            // pastScrollThreshold, so the drag test below cannot run on that same event. Example:
            // width 200 gives a 40 pixel threshold.
            if ((pastScrollThreshold == false) && (Math.Abs(position.X - container_PreviewDragStartPoint.X) > sectionViewWidth / 5))
            {
                ScrollViewer viewer = EqualizerView.GetScrollViewer(this);
                viewer.ScrollToHorizontalOffset(position.X);

                pastScrollThreshold = true;
                return;
            }

            // Scrolls when the pointer is within 10 pixels of the right edge or more than 10
            // pixels left of the press point; negative X never scrolls.
            if (position.X >= 0)
            {
                if (position.X > container.ActualWidth - 10)
                {
                    ScrollViewer viewer = EqualizerView.GetScrollViewer(this);
                    viewer.ScrollToHorizontalOffset(position.X);
                }
                else if (position.X < container_PreviewDragStartPoint.X - 10)
                {
                    ScrollViewer viewer = EqualizerView.GetScrollViewer(this);
                    viewer.ScrollToHorizontalOffset(position.X);
                }
            }

            // A drag starts once either button is held and the pointer passes half of the strip's
            // width. The +40 shifts the horizontal test, so with width 200 it fires at
            // more than 60 pixels right or 140 left of the start.
            if (((e.LeftButton == System.Windows.Input.MouseButtonState.Pressed) || (e.RightButton == System.Windows.Input.MouseButtonState.Pressed)) && ((Math.Abs(position.X - container_PreviewDragStartPoint.X + 40) > sectionViewWidth / 2) || (Math.Abs(position.Y - container_PreviewDragStartPoint.Y) > sectionViewWidth / 2)))
            {
                DataObject dragData = new DataObject("myFormat", this);
                // DoDragDrop blocks until the drop finishes; marking the event handled keeps the
                // ListBox from treating this move as a selection drag.
                DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move);
                e.Handled = true;

                // The drag loop takes the button release, so the next press starts afresh.
                pastScrollThreshold = false;
                itemInBeingDragged = null;
            }
        }

        /// <summary>
        /// Only a strip dragged from this same container can be dropped here.
        /// </summary>
        private void container_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetData("myFormat") == this ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        private void container_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData("myFormat") == this && itemInBeingDragged != null)
            {
                Point position = e.GetPosition(container);
                ListBoxItem targetItem = GetItemAt(container, position);

                var inputStrips = StripList as FiltersCollection<InputStrip>;
                if (inputStrips != null)
                {
                    MoveStrip(container, inputStrips, (InputStrip)itemInBeingDragged.DataContext, targetItem, position);
                }
                else
                {
                    MoveStrip(container, (ObservableCollection<OutputStrip>)StripList, (OutputStrip)itemInBeingDragged.DataContext, targetItem, position);
                }
            }
        }

        /// <summary>
        /// Moves the dragged item to the slot under the pointer.
        /// </summary>
        private void MoveStrip<TStrip>(ListBox listBox, ObservableCollection<TStrip> strips, TStrip draggedStrip, ListBoxItem targetItem,
        Point currentPosition)
        {
            int oldIndex = strips.IndexOf(draggedStrip);

            int newIndex;

            if (targetItem != null)
            {
                newIndex = listBox.ItemContainerGenerator.IndexFromContainer(targetItem);
            }
            else
            {
                return;
            }

            // Both indexes must be in the list and differ; otherwise nothing moves.
            if ((oldIndex >= 0) && (newIndex >= 0) && (oldIndex != newIndex))
            {
                Point intersection = targetItem.TransformToAncestor(listBox).
                    Transform(new Point(0, 0));

                double shiftX = currentPosition.X - intersection.X;
                double itemWidth = targetItem.ActualWidth;

                int shiftIndex = newIndex;//指定されていたら、上書き
                // Past the target's midpoint the item lands after it when coming from the right;
                // before the midpoint it lands in front of it when coming from the left.
                if (shiftX >= itemWidth / 2)
                {
                    shiftIndex = newIndex;
                    if (oldIndex >= newIndex)
                    {
                        shiftIndex = newIndex + 1;
                    }
                }
                else
                {
                    if (oldIndex < newIndex)
                    {
                        shiftIndex = newIndex - 1;
                    }
                    else
                    {
                        shiftIndex = newIndex;
                    }
                }

                // Clamps to 0..Count-1. Example: Count 5 and computed 5 gives 4.
                shiftIndex = Math.Max(0, Math.Min(shiftIndex, strips.Count - 1));

                if (shiftIndex != oldIndex)
                {
                    strips.Move(oldIndex, shiftIndex);
                    // Reselecting and scrolling keeps the moved item visible and selected at its
                    // new place.
                    listBox.SelectedItem = draggedStrip;

                    listBox.ScrollIntoView(draggedStrip);
                }
            }
        }

        private void container_DragLeave(object sender, DragEventArgs e)
        {
        }
        #endregion

        #region Click Method
        private void my_click_method()
        {
        }
        #endregion

        #region Find Visual Tree Parent and Child
        /// <summary>
        /// Returns the ListBoxItem containing the visual hit at position, or null when nothing is
        /// hit.
        /// </summary>
        private ListBoxItem GetItemAt(ListBox listBox, Point position)
        {
            var hitTestResult = VisualTreeHelper.HitTest(listBox, position);
            if (hitTestResult == null)
            {
                return null;
            }

            return FindAncestor<ListBoxItem>((DependencyObject)hitTestResult.VisualHit);
        }

        /// <summary>
        /// Walks up the parents until a T is found; null when the root is passed without a match.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = EqualizerView.GetParentObject(current);
            }
            return null;
        }

        private static bool IsAnimated(DependencyObject parent)
        {
            return ((FrameworkElement)parent).HasAnimatedProperties;
        }
        #endregion
    }
}
