using Fenvitro.Briverel.Models;
using System;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Numerics
{
    /// <summary>
    /// StripContainerView.xaml 的互動邏輯
    /// </summary>
    internal sealed partial class StripContainerView : UserControl
    {
        /// <summary>
        /// StripList is typed as object, but the button handlers cast it to
        /// ObservableCollection&lt;Object&gt;; any other collection type makes that cast yield null
        /// and the Add, Clear or RemoveAt call throw.
        /// </summary>
        public static readonly DependencyProperty StripListProperty = DependencyProperty.Register
                                                        ("StripList",
                                                        typeof(object),
                                                        typeof(StripContainerView),
                                                        new PropertyMetadata(null, OnStripListChanged));
        public object StripList
        {
            get { return (object)GetValue(StripListProperty); }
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
                                                        new PropertyMetadata(PropertyChangedCallbackHolder.Callback));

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

        #region Strip Buttons
        /// <summary>
        /// Appends one empty strip and scrolls the main window's strip scroller to the right end so
        /// the new strip is visible. Requires Application.Current.MainWindow to be a MainWindow.
        /// </summary>
        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            var stripView = StripList as ObservableCollection<Object>;

            EmptyStripView EmptyStrip = new EmptyStripView();

            stripView.Add(EmptyStrip);

            this.InitWatch();


            MainWindow mw = ((MainWindow)Application.Current.MainWindow);
            mw.StripScroller.ScrollToRightEnd();
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // With no InputStripView in the logical tree, delete resets the list to a single
                // empty strip instead of removing one.
                if (LogicalTreeHelper.FindLogicalNode(this, "InputStripView") == null)
                {
                    var stripViews = StripList as ObservableCollection<Object>;
                    stripViews.Clear();

                    var EmptyStrip = new EmptyStripView();
                    stripViews.Add(EmptyStrip);

                    return;
                }

                var Strips = StripList as ObservableCollection<Object>;

                var config = MainUI.Instance.config;
                if (config != null)
                {
                    // Trims from the end until the count is at most sectionCount - 1. Example:
                    // sectionCount 4 with 5 strips removes two, leaving 3. The Count > 0 test
                    // stops the loop on an empty list.
                    while (config.sectionCount - 1 < Strips.Count && Strips.Count > 0)
                    {
                        Strips.RemoveAt(Strips.Count - 1);
                    }
                }

                this.InitWatch();

            }
            catch (Exception ex)
            {
                // Failures are only written to debug output, so a failed delete leaves the list as
                // it was at the point of failure.
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }

        private void ButtonCopy_Click(object sender, RoutedEventArgs e)
        {
            if (LogicalTreeHelper.FindLogicalNode(this, "InputStripView") == null)
                return;

            // The array is sized by sectionCount; index 0 is passed for the input-side container
            // and 1 for any other parent name.
            SectionView[] sDatas = new SectionView[((Config)config).sectionCount];

            StackPanel stackPanel = this.Parent as StackPanel;
            ((SectionViewDataSet)config.sectionViews).CopyData(sDatas, stackPanel.Name == "StripContainerViewForInput" ? 0 : 1);
        }

        private void ButtonPaste_Click(object sender, RoutedEventArgs e)
        {
            // Paste picks side 0 when this view sits directly under the main UI's input container,
            // otherwise side 1.
            SectionView[] sDatas = ((SectionViewDataSet)config.sectionViews).PasteData(Parent == MainUI.Instance.StripContainerViewForInput ? 0 : 1); int count = sDatas.Length;

            // Adds or deletes one strip per pass until sectionCount equals the pasted length. The
            // loop ends only if those handlers change sectionCount; if they do not, it never
            // exits.
            while (((Config)config).sectionCount != count)
            {
                if (((Config)config).sectionCount < count)
                {
                    ButtonAdd_Click(null, null);
                }
                else if (((Config)config).sectionCount > count)
                {
                    ButtonDelete_Click(null, null);
                }
            }
        }
        #endregion

        #region Focus Setting
        private void InputStripView_GotFocus(object sender, RoutedEventArgs e)
        {
            if (config.noteControl != null)
                config.noteControl.current = config.sectionCount == 0 ? "" : config.sectionViews[0].sectionTypeString();
        }

        private void OutputStripView_GotFocus(object sender, RoutedEventArgs e)
        {
            if (config.noteControl != null)
                config.noteControl.current = config.sectionCount == 0 ? "" : config.sectionViews[0].sectionTypeString();
        }

        private void container_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Focus();
        }
        #endregion

        #region Drag Drop
        private System.Windows.Point container_PreviewDragStartPoint;
        private bool isChecked = false;
        private ListBoxItem itemInBeingDragged, previousselectitem;
        private object MousetargetItem;

        private void container_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBox listbox = ((InputStripView)LogicalTreeHelper.FindLogicalNode(this, "InputStripView")).listBox;
            container_PreviewDragStartPoint = e.GetPosition(listbox);
        }

        private void container_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            my_click_method();

            isChecked = false;
            this.MousetargetItem = null;
            this.previousselectitem = null;
        }

        private void container_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ListBox listBox = ((InputStripView)LogicalTreeHelper.FindLogicalNode(this, "InputStripView")).listBox;
            Point position = e.GetPosition(listBox);

            // The first move past a fifth of sectionViewWidth only scrolls and sets isChecked, so
            // the drag test below cannot run on that same event. Example: width 200 gives a 40
            // pixel threshold.
            if ((isChecked == false) && (Math.Abs(position.X - container_PreviewDragStartPoint.X) > ((Config)config).sectionViewWidth / 5))
            {
                ScrollViewer viewer = GetScrollViewer(this);
                viewer.ScrollToHorizontalOffset(position.X);

                isChecked = true;
                return;
            }

            // Scrolls when the pointer is within 10 pixels of the right edge or more than 10
            // pixels left of the press point; negative X never scrolls.
            if (position.X >= 0)
            {
                if (position.X > listBox.ActualWidth - 10)
                {
                    ScrollViewer viewer = GetScrollViewer(this);
                    viewer.ScrollToHorizontalOffset(position.X);
                }
                else if (position.X < container_PreviewDragStartPoint.X - 10)
                {
                    ScrollViewer viewer = GetScrollViewer(this);
                    viewer.ScrollToHorizontalOffset(position.X);
                }
            }

            // A drag starts once either button is held and the pointer passes half of
            // sectionViewWidth. The +40 shifts the horizontal test, so with width 200 it fires at
            // more than 60 pixels left or 140 right of the start.
            if (((e.LeftButton == System.Windows.Input.MouseButtonState.Pressed) || (e.RightButton == System.Windows.Input.MouseButtonState.Pressed)) && ((Math.Abs(position.X - container_PreviewDragStartPoint.X + 40) > ((Config)config).sectionViewWidth / 2) || (Math.Abs(position.Y - container_PreviewDragStartPoint.Y) > ((Config)config).sectionViewWidth / 2)))
            {
                DataObject dragData = new DataObject("myFormat", this);
                // DoDragDrop blocks until the drop finishes; marking the event handled keeps the
                // ListBox from treating this move as a selection drag.
                DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move);
                e.Handled = true;
            }
        }

        private void container_DragOver(object sender, DragEventArgs e)
        {
        }

        private void container_Drop(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Moves the dragged item to the slot under the pointer. Index 0 is never moved or
        /// targeted.
        /// </summary>
        private void SwapElement<TVehicle>(ListBox listBox, ObservableCollection<TVehicle> vehicleCollection, TVehicle draggedVehicle, ListBoxItem draggedItem,
        Point currentPosition)
        {
            int oldIndex = vehicleCollection.IndexOf(draggedVehicle);

            int newIndex;

            if (draggedItem != null)
            {
                newIndex = listBox.ItemContainerGenerator.IndexFromContainer(draggedItem);
            }
            else
            {
                return;
            }

            // Both indexes must be at least 1 and differ; otherwise nothing moves.
            if ((oldIndex >= 1) && (newIndex >= 1) && (oldIndex != newIndex))
            {
                Point intersection = draggedItem.TransformToAncestor(listBox).
                    Transform(new Point(0, 0));

                double shiftX = currentPosition.X - intersection.X;
                double itemWidth = draggedItem.ActualWidth;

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

                // Clamps to 1..Count-1. Example: Count 5 and computed 6 gives 4.
                shiftIndex = Math.Max(1, Math.Min(shiftIndex, vehicleCollection.Count - 1));

                if (shiftIndex != oldIndex)
                {
                    vehicleCollection.Move(oldIndex, shiftIndex);
                    // Reselecting and scrolling keeps the moved item visible and selected at its
                    // new place.
                    listBox.SelectedItem = draggedVehicle;

                    listBox.ScrollIntoView(draggedVehicle);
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
        /// Depth-first search of the logical tree that returns the first node whose type is exactly
        /// ScrollViewer, so a subclass is not matched; null if none is found.
        /// </summary>
        private static ScrollViewer GetScrollViewer(DependencyObject root)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(root))
            {
                var obj = child as DependencyObject;

                if (obj != null)
                {
                    if (obj.GetType() == typeof(ScrollViewer))
                    {
                        return (ScrollViewer)obj;
                    }

                    var recursionResult = GetScrollViewer(obj);
                    if (recursionResult != null)
                    {
                        return recursionResult;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the ListBoxItem containing the visual hit at position, or null when nothing is
        /// hit.
        /// </summary>
        private ListBoxItem GetItemIndex(ListBox listBox, Point position)
        {
            var hitTestResult = VisualTreeHelper.HitTest(listBox, position);
            if (hitTestResult == null)
            {
                return null;
            }

            var item = VisualTreeHelpers.FindAncestor<ListBoxItem>((DependencyObject)hitTestResult.VisualHit);
            return item;
        }

        private static DependencyObject GetParentObject(DependencyObject child)
        {
            return Utils.GetParentObject(child);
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
                current = GetParentObject(current);
            }
            return null;
        }

        private static bool isCrearChildren(DependencyObject parent)
        {
            return ((FrameworkElement)parent).HasAnimatedProperties;
        }
        #endregion
    }
}
