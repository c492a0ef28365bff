/*
 * A vertical bar gauge that draws its static parts once per size change and then moves a clip and
 * a marker on every WPF render frame. DrawGraphics rebuilds one DrawingVisual from the current
 * size, Minimum and Maximum: a border, a dimmed background, a bright banded bar, a marker strip,
 * and scale labels and ticks. UpdateDrawing runs from the rendering weak event; it narrows the
 * bright bar's clip to show Value and moves and recolors the marker for ValueMax. Both share the
 * unfrozen drawing objects stored in fields, so per-frame changes show up without redrawing the
 * visual.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Globalization;

namespace Numerics
{

    /// <summary>
    /// Hosts its own visual children, so it overrides VisualChildrenCount and GetVisualChild
    /// instead of rendering in OnRender.
    /// </summary>
    sealed class VerticalGauge : FrameworkElement, IWeakEventListener
    {
        public VerticalGauge()
        {
            color_Red = Color.FromRgb(255, 0, 0);
            color_Orange = Color.FromRgb(244, 156, 078);
            color_Gold = Color.FromRgb(244, 230, 078);
            color_Blue = Color.FromRgb(093, 216, 247);

            // The manager holds this gauge weakly, and from then on ReceiveWeakEvent is called
            // once per rendered frame.
            Fenvitro.Briverel.Views.RenderingEventManager.AddListener(this);
            visuals = new VisualCollection(this);

            // Each size change stores the new size, which both drawing methods read, and rebuilds
            // the whole drawing, since every shape is laid out from that size.
            SizeChanged += delegate (object o, SizeChangedEventArgs e)
            {
                sizePPMBar = e.NewSize;
                DrawGraphics();
            };
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double),
            typeof(VerticalGauge), new FrameworkPropertyMetadata(0.5,
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(OnValueChanged)));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Position of the marker strip, on the same scale as Value and clamped to the
        /// Minimum..Maximum range by UpdateDrawing.
        /// </summary>
        public static readonly DependencyProperty ValueMaxProperty = DependencyProperty.Register("ValueMax", typeof(double),
            typeof(VerticalGauge), new FrameworkPropertyMetadata(0.5,
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(OnValueMaxChanged)));

        public double ValueMax
        {
            get { return (double)GetValue(ValueMaxProperty); }
            set { SetValue(ValueMaxProperty, value); }
        }

        public static void OnValueMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double),
            typeof(VerticalGauge), new FrameworkPropertyMetadata(0.0,
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(OnValueMinimumChanged)));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static void OnValueMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double),
            typeof(VerticalGauge), new FrameworkPropertyMetadata(1.0,
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(OnValueMaximumChanged)));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static void OnValueMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Returning true tells the weak event manager the event was handled; the update is skipped
        /// until DrawGraphics has built the drawing objects.
        /// </summary>
        bool IWeakEventListener.ReceiveWeakEvent(System.Type managerType, object sender, EventArgs e)
        {
            // Redraw whenever the event fires
            UpdateDrawing(null, EventArgs.Empty);
            return true;
        }


        /// <summary>
        /// Last size reported by SizeChanged; stays at the default empty size until the first
        /// layout.
        /// </summary>
        Size sizePPMBar;

        // Create a collection of child visual objects.
        private readonly VisualCollection visuals;
        /// <summary>
        /// Clip rectangle for the bright bar; UpdateDrawing replaces it each frame.
        /// </summary>
        Rect barclip;
        DrawingGroup barbetDrawingGroup;
        DrawingGroup barclipDrawingGroup;
        GeometryDrawing barbetGeometryDrawing;
        GeometryDrawing barGeometryDrawing;

        Color color_Red;
        Color color_Orange;
        Color color_Gold;
        Color color_Blue;

        SolidColorBrush redBrush;
        SolidColorBrush orangeBrush;
        SolidColorBrush goldBrush;
        SolidColorBrush blueBrush;

        /// <summary>
        /// Clears and rebuilds the single child visual; it must run before UpdateDrawing can do
        /// anything, because it creates the drawing objects that UpdateDrawing changes.
        /// </summary>
        private void DrawGraphics()
        {
            visuals.Clear();

            double borderWidth = 10;
            double heightPPMBar = sizePPMBar.Height;
            if (borderWidth < 0) borderWidth = 0;
            if (heightPPMBar < 0) heightPPMBar = 0;

            // Halving each channel gives the darker versions of the band colors used for the unlit
            // background.
            Color color_OrangeDark = Color.FromRgb((byte)(color_Orange.R / 2), (byte)(color_Orange.G / 2), (byte)(color_Orange.B / 2));
            Color color_GoldDark = Color.FromRgb((byte)(color_Gold.R / 2), (byte)(color_Gold.G / 2), (byte)(color_Gold.B / 2));
            Color color_BlueDark = Color.FromRgb((byte)(color_Blue.R / 2), (byte)(color_Blue.G / 2), (byte)(color_Blue.B / 2));

            redBrush = new SolidColorBrush(color_Red);
            redBrush.Freeze();
            orangeBrush = new SolidColorBrush(color_Orange);
            orangeBrush.Freeze();
            goldBrush = new SolidColorBrush(color_Gold);
            goldBrush.Freeze();
            blueBrush = new SolidColorBrush(color_Blue);
            blueBrush.Freeze();

            // Start at the bottom (0.5,1) and end at the top (0.5,0), so offset 0 is the bottom.
            // Stops placed in pairs at the same offset give hard edges: blue for the lower 75%,
            // gold up to 93.75%, orange for the top 6.25%.
            LinearGradientBrush barbetbackGroundBrush = new LinearGradientBrush();
            barbetbackGroundBrush.StartPoint = new Point(0.5, 1);
            barbetbackGroundBrush.EndPoint = new Point(0.5, 0);
            barbetbackGroundBrush.GradientStops.Add(new GradientStop(color_Blue, 0.0));

            barbetbackGroundBrush.GradientStops.Add(new GradientStop(color_Blue, 0.75));
            barbetbackGroundBrush.GradientStops.Add(new GradientStop(color_Gold, 0.75));

            barbetbackGroundBrush.GradientStops.Add(new GradientStop(color_Gold, 0.9375));
            barbetbackGroundBrush.GradientStops.Add(new GradientStop(color_Orange, 0.9375));

            barbetbackGroundBrush.GradientStops.Add(new GradientStop(color_Orange, 1.0));
            barbetbackGroundBrush.Freeze();

            LinearGradientBrush barBackGroundBrush = new LinearGradientBrush();
            barBackGroundBrush.StartPoint = new Point(0.5, 1);
            barBackGroundBrush.EndPoint = new Point(0.5, 0);
            barBackGroundBrush.GradientStops.Add(new GradientStop(color_BlueDark, 0.0));

            barBackGroundBrush.GradientStops.Add(new GradientStop(color_BlueDark, 0.75));
            barBackGroundBrush.GradientStops.Add(new GradientStop(color_GoldDark, 0.75));

            barBackGroundBrush.GradientStops.Add(new GradientStop(color_GoldDark, 0.9375));
            barBackGroundBrush.GradientStops.Add(new GradientStop(color_OrangeDark, 0.9375));

            barBackGroundBrush.GradientStops.Add(new GradientStop(color_OrangeDark, 1.0));
            barBackGroundBrush.Freeze();

            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            // Retrieve the DrawingContext in order to create new drawing content.
            DrawingVisual dv = new DrawingVisual();
            DrawingContext dc = dv.RenderOpen();

            DrawingGroup drawingGroup = new DrawingGroup();

            RectangleGeometry rectsBarLimits = new RectangleGeometry(new Rect(0, 0,
                borderWidth, heightPPMBar));
            rectsBarLimits.Freeze();
            GeometryDrawing barborderGeometryDrawing = new GeometryDrawing(
                Brushes.DarkGray, null, rectsBarLimits);
            barborderGeometryDrawing.Freeze();
            drawingGroup.Children.Add(barborderGeometryDrawing);

            // Inset by one pixel on each side so the dark-gray border rectangle shows around it.
            Rect barbetground = new Rect(1, 1, borderWidth - 2, Math.Max(0, heightPPMBar - 2));

            GeometryDrawing barbetgroundGeometryDrawing = new GeometryDrawing(
                barBackGroundBrush, null, new RectangleGeometry(barbetground));
            barbetgroundGeometryDrawing.Freeze();
            drawingGroup.Children.Add(barbetgroundGeometryDrawing);

            // Left unfrozen so UpdateDrawing can swap its ClipGeometry after it has been drawn.
            barbetDrawingGroup = new DrawingGroup();

            Rect barbetrect = new Rect(1, 1, borderWidth - 2, Math.Max(0, heightPPMBar - 2));

            barbetGeometryDrawing = new GeometryDrawing(
                barbetbackGroundBrush, null, new RectangleGeometry(barbetrect));
            barbetGeometryDrawing.Freeze();
            barbetDrawingGroup.Children.Add(barbetGeometryDrawing);

            // A zero-height clip hides the bright bar until the first UpdateDrawing sets a real
            // one.
            barclip = new Rect(0, 0, borderWidth - 2, 0.0);
            barbetDrawingGroup.ClipGeometry = new RectangleGeometry(barclip);

            barclipDrawingGroup = new DrawingGroup();

            // Not frozen, so UpdateDrawing can change its Geometry and Brush each frame; the
            // starting position is replaced on the first update.
            barGeometryDrawing = new GeometryDrawing(
                Brushes.Blue, null, new RectangleGeometry(new Rect(1, 20, borderWidth - 2, 2)));
            barclipDrawingGroup.Children.Add(barGeometryDrawing);

            // Drawing order sets the stacking: border and dim background at the bottom, then the
            // clipped bright bar, then the marker on top.
            dc.DrawDrawing(drawingGroup);
            dc.DrawDrawing(barbetDrawingGroup);
            dc.DrawDrawing(barclipDrawingGroup);

            ////// scale labels

            double originMax = 12;
            Typeface tyface = new Typeface("Segoe UI");
            int textsize = 8;

            SolidColorBrush solidcolorbrushWhite = Brushes.White;

            // Finds the first multiple of 12 at or above Minimum. Example with Minimum -30,
            // Maximum 6: -30/12 = -2.5, ceiling -2, times 12 gives -24, so labels are drawn for
            // -24, -12 and 0, shown as 24, 12 and 0 because of Math.Abs.
            double originValue = Minimum / originMax;
            int originVal = (int)Math.Ceiling(originValue);
            originVal = originVal * (int)originMax;

            while (originVal <= Maximum)
            {
                int textNumber = Math.Abs(originVal);
                FormattedText formattedText = new FormattedText(
                    textNumber.ToString(), CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight, tyface, textsize, solidcolorbrushWhite, null, TextFormattingMode.Display);

                // Maps a scale value to a y offset with Maximum at the top. With inner height 100,
                // Minimum -30, Maximum 6: value -12 gives 100 * 18 / 36 = 50.
                double textPositionY = barbetrect.Height * (Maximum - originVal) / (Maximum - Minimum);

                Point TextPoint = new Point(borderWidth + 7,
                    textPositionY + 1 - formattedText.Height / 2);

                dc.DrawText(formattedText, TextPoint);
                originVal = (int)(originVal + originMax);
            }

            ////// scale ticks

            originMax = 6;
            Pen graphPen = new Pen(Brushes.White, 1.0);
            // Same stepping as the labels but every 6 units, so there is a tick at each label and
            // one between each pair of labels.
            originValue = Minimum / originMax;
            originVal = (int)Math.Ceiling(originValue);
            originVal = originVal * (int)originMax;

            while (originVal <= Maximum)
            {
                double textPositionY = barbetrect.Height * (Maximum - originVal) / (Maximum - Minimum);

                Point StartGraphPoint = new Point(borderWidth + 2,
                    textPositionY + 1);

                Point EndGraphPoint = new Point(StartGraphPoint.X + 3,
                   StartGraphPoint.Y);


                dc.DrawLine(graphPen, StartGraphPoint, EndGraphPoint);
                originVal = (int)(originVal + originMax);
            }
            // The context must be closed before the visual's content is committed and the visual
            // is added as the only child.
            dc.Close();

            visuals.Add(dv);
        }

        /// <summary>
        /// Recomputes the clip and marker from Value, ValueMax, Minimum and Maximum on each
        /// rendering frame, without rebuilding the visual.
        /// </summary>
        protected void UpdateDrawing(object sender, EventArgs e)
        {
            if (barbetDrawingGroup == null || barGeometryDrawing == null) return;

            double width = sizePPMBar.Width - 2;
            double height = sizePPMBar.Height - 2;

            if (width < 0) width = 0;
            if (height < 0) height = 0;

            // Fraction of the inner height that Value covers, clamped to 0..height and then
            // flipped to a distance from the top. Example: height 100, Minimum -30, Maximum 6,
            // Value -12 gives 50, flipped to 50; Value 6 gives 100, flipped to 0, showing the
            // whole bar.
            double gap = height * (Value - Minimum) / (Maximum - Minimum);
            if (gap < 0) gap = 0;
            if (gap > height) gap = height;
            gap = height - gap;

            // The clip starts at the flipped gap and runs down past the bottom, so only the part
            // of the bright bar below the level is visible.
            barclip = new Rect(1, gap, width, Math.Max(0, sizePPMBar.Height - 1));
            barbetDrawingGroup.ClipGeometry = new RectangleGeometry(barclip);


            // Same mapping, clamping and flipping as for Value, giving the marker's top edge.
            double gap1 = height * (ValueMax - Minimum) / (Maximum - Minimum);

            if (gap1 < 0) gap1 = 0;
            if (gap1 > height) gap1 = height;
            gap1 = height - gap1;

            // The marker is a strip 8 wide and 2 high; the width equals borderWidth - 2 from
            // DrawGraphics.
            barGeometryDrawing.Geometry = new RectangleGeometry(new Rect(1, gap1, 8, 2));

            // The brush is chosen by comparing ValueMax with fixed thresholds, checked from
            // highest to lowest: above 0 red, above -3 orange, above -12 gold, otherwise blue.
            // Example: ValueMax -5 fails the first two tests and gets gold.
            if (ValueMax > 0)  //red
            {
                barGeometryDrawing.Brush = redBrush;
            }
            else if (ValueMax > -03)  //orange
            {
                barGeometryDrawing.Brush = orangeBrush;
            }
            else if (ValueMax > -12)  // gold
            {
                barGeometryDrawing.Brush = goldBrush;
            }
            else
            {
                barGeometryDrawing.Brush = blueBrush;
            }
        }

        /// <summary>
        /// Always 0 or 1, because DrawGraphics clears the collection before adding its one visual.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }

        /// <summary>
        /// WPF walks the visual tree through this method; indices outside the collection throw
        /// instead of returning null.
        /// </summary>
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
