/*
 * Draws a filter's amplitude response as a single WPF visual: a filled background, a red curve
 * sampled once per horizontal pixel, and a fixed text label. The visual is rebuilt from scratch
 * whenever the element's size changes or the Filter property is set. It is held in a
 * VisualCollection that the two visual-child overrides expose for rendering. Drawing uses the size
 * cached from the last SizeChanged event, so a rebuild triggered by Filter before the first layout
 * draws at zero size and is replaced once layout reports a real size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fenvitro.Briverel.Models;

namespace Numerics {
    internal sealed class FilterResponsePreview : FrameworkElement
    {
        /// <summary>
        /// Last size reported by SizeChanged. Until the first layout it is zero wide, so
        /// CreateVisual produces no frequency samples.
        /// </summary>
        private Size size;
        private readonly VisualCollection visuals;

        public FilterResponsePreview()
        {
            // Passing this as the parent makes each visual added to the collection a child of this
            // element.
            visuals = new VisualCollection(this);

            SizeChanged += delegate(object o, SizeChangedEventArgs e)
                {
                    this.size = e.NewSize;
                    // Clearing before adding keeps exactly one visual in the collection, so the
                    // stale drawing is replaced rather than stacked under the new one.
                    visuals.Clear();
                    visuals.Add(CreateVisual());
                };
        }

        public static readonly DependencyProperty FilterProperty =
         DependencyProperty.Register("Filter", typeof(IFilter), typeof(FilterResponsePreview),
         new PropertyMetadata(null,	new PropertyChangedCallback(OnValueChanged)));

        public static readonly DependencyProperty MinimumProperty =
          DependencyProperty.Register("Minimum", typeof(double), typeof(FilterResponsePreview),
          new PropertyMetadata(0.0));

        public static readonly DependencyProperty MaximumProperty =
         DependencyProperty.Register("Maximum", typeof(double), typeof(FilterResponsePreview),
         new PropertyMetadata(1.0));

        public IFilter Filter
        {
            get { return (IFilter)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var graphCanvas = d as FilterResponsePreview;
            // Rebuilds the drawing for the new filter at the size cached by the last SizeChanged.
            graphCanvas.visuals.Clear();
            graphCanvas.visuals.Add(graphCanvas.CreateVisual());
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        private DrawingVisual CreateVisual()
        {
            var drawingVisual = new DrawingVisual();
            var drawingContext = drawingVisual.RenderOpen();
            drawingContext.DrawRectangle(
                Brushes.Blue,
                null,
                new Rect(
                    new Point(0.0, 0.0),
                    new Point(size.Width, size.Height)));
            if (Filter != null)
            {
                // There is one frequency sample per whole pixel of width. The cast truncates, so a
                // width of 300.7 gives 300 samples.
                double[] fq = new double[(int)size.Width];
                for (int i = 0; i < fq.Length; i++)
                {
                    // Pixel i maps to frequency 20 + 20*i on a linear scale. For example, a width
                    // of 300 gives samples 20, 40, up to 6000.
                    fq[i]= 20 + i * 20;
                }

                PolarComplex[] f;
                // When f comes back non-null it is indexed in step with fq, so it needs at least
                // fq.Length entries.
                Filter.getTransfertFunction(fq, out f);

                Pen p = new Pen();
                p.Thickness = 5;
                p.Brush = new SolidColorBrush(Colors.Red);


                // Each amplitude is scaled by half the height and offset by half the height, so
                // amplitude 0 lands on the middle line and amplitude 1 on the bottom edge, because
                // WPF's y axis points down. A null transfer stands for unity gain.
                for (int i = 0; i < fq.Length - 1; i++)
                {
                    // Each pass draws the segment from sample i to sample i+1, so n samples give
                    // n-1 segments, and a width under 2 pixels draws no curve.
                    Point p1 = new Point(i, (f == null ? 1.0 : f[i].amplitude) * size.Height / 2 + size.Height / 2);
                    Point p2 = new Point(i + 1, (f == null ? 1.0 : f[i+1].amplitude) * size.Height / 2 + size.Height / 2);
                    drawingContext.DrawLine(p,p1,p2);

                }
            }
            drawingContext.DrawText(
                new FormattedText(
                    "Click Me!",
                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface("Verdana"),
                    36,
                    Brushes.Black),
                new Point(200, 116));
            drawingContext.Close();
            return drawingVisual;
        }
        /// <summary>
        /// Together with GetVisualChild this tells WPF about the visual held in visuals. Without
        /// these overrides the drawing would not be rendered.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= visuals.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return visuals[index];
        }
    }
}
