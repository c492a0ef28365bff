/*
 * Keeps a main scroll viewer, two companion viewers and two custom scroll bars in step. Scrolling
 * the main viewer moves the companions and refreshes the bars, and dragging a bar scrolls the main
 * viewer, which then refreshes everything again through ScrollChanged.
 */
using System.Windows.Controls;

namespace Numerics
{
    /// <summary>
    /// Interaction logic for RoutingView.xaml
    /// </summary>
    internal sealed partial class RoutingView : UserControl
    {
        public RoutingView()
        {
            InitializeComponent();
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The guard skips events that arrive before the named elements are all connected.
            if(mainScrollViewer != null && horizontalScrollViewer != null && verticalScrollViewer != null)
            {
                // Sync scroll offsets
                horizontalScrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                verticalScrollViewer.ScrollToVerticalOffset(e.VerticalOffset);
                // Update this custom vertical scrollbar
                verticalScrollBar.Value = e.VerticalOffset;
                // The bar's range matches the viewer's offset range, so an extent of 1000 with a
                // viewport of 400 gives a Maximum of 600.
                verticalScrollBar.Maximum = e.ExtentHeight - e.ViewportHeight;
                verticalScrollBar.ViewportSize = e.ViewportHeight;
                verticalScrollBar.LargeChange = e.ViewportHeight;
                // Arrow clicks move 16 units, and a page click moves one viewport.
                verticalScrollBar.SmallChange = 16;
                // Show our custom vertical scrollbar
                verticalScrollBar.Visibility = e.ExtentHeight > e.ViewportHeight ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // Update this horizontal scrollbar
                horizontalScrollBar.Value = e.HorizontalOffset;
                horizontalScrollBar.Maximum = e.ExtentWidth - e.ViewportWidth;
                horizontalScrollBar.ViewportSize = e.ViewportWidth;
                horizontalScrollBar.LargeChange = e.ViewportWidth;
                horizontalScrollBar.SmallChange = 16;
                horizontalScrollBar.Visibility = e.ExtentWidth > e.ViewportWidth ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        private void VerticalScrollBar_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            // Setting a bar's Value from ScrollChanged does not raise Scroll, so this round trip
            // does not loop.
            mainScrollViewer.ScrollToVerticalOffset(e.NewValue);
        }
        private void HorizontalScrollBar_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            mainScrollViewer.ScrollToHorizontalOffset(e.NewValue);
        }
    }
}
