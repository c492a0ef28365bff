/*
 * A WPF element that draws a plot area with axes, curves and interactive handles, and turns mouse
 * and keyboard input into axis panning, rubber-band zoom, handle dragging and Shift-held value
 * readouts. Output is split across four stacked DrawingVisual layers: background, main content,
 * zoom rectangle and cursor labels. Layout reaches setSize through ArrangeOverride, which
 * recomputes the plot rectangle inside fixed margins and repaints every layer. The drawing helpers
 * all write through the shared dc field, so they work only while a repaint method has that field
 * open, such as from Paint (which derived classes override) or from the cursor repaint. A private
 * state field keeps the input modes exclusive, so only one of idle, axis drag, zoom selection or
 * handle drag holds at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices;
using System.Numerics;
using System.Globalization;
using Fenvitro.Briverel.Models;

namespace Fenvitro.Briverel.Graphics
{
    /// <summary>
    /// Base plot element: derived classes supply the content through Paint, CatchHandle and
    /// HoverHandles, and call the public Draw* helpers from inside Paint.
    /// </summary>
    public class Graphic : FrameworkElement, IWeakEventListener
    {
        /// <summary>
        /// Fixed margins between the element edge and the plot rectangle. Mouse handlers convert
        /// element coordinates to plot-relative ones by subtracting offsetLeft and offsetTop, which
        /// matches curvesRectangle.X and Y only because setSize places the rectangle at these same
        /// offsets.
        /// </summary>
        protected const int offsetTop = 15;
        protected const int offsetBottom = 30;
        protected const int offsetLeft = 40;
        protected const int offsetRight = 40;

        /// <summary>
        /// Last arranged size; the background layer fills exactly this rectangle.
        /// </summary>
        protected Size graphicSize;

        /// <summary>
        /// Axes registered through AddAxis; a property change on any of them triggers
        /// updateAllVisuals.
        /// </summary>
        protected List<Axis> axisList = new List<Axis>();
        /// <summary>
        /// Axes used to convert between handle values and plot pixels. Nothing in this class
        /// assigns them; they are read once a handle has been caught or is being dragged.
        /// </summary>
        protected Axis handleXAxis;
        protected Axis handleYAxis;
        /// <summary>
        /// Axes whose ranges the rubber-band zoom sets and the right-click reset restores to their
        /// limits. Nothing in this class assigns them.
        /// </summary>
        protected Axis zoomXAxis;
        protected Axis zoomYAxis;

        /// <summary>
        /// Centre and edge colours of the background gradient, opaque dark blue-greys.
        /// </summary>
        protected Color radialGradientCenterColor = Color.FromArgb(255, 45, 50, 60);
        protected Color radialGradientOuterColor = Color.FromArgb(255, 31, 36, 45);
        protected RadialGradientBrush radialGradient;
        /// <summary>
        /// Border and default grid-line pen, and the pen for the zoom selection rectangle; both are
        /// frozen in the constructor.
        /// </summary>
        protected Pen penAxis;
        protected Pen zoomInPen;

        /// <summary>
        /// Font settings for axis tick labels drawn by DrawAxisText.
        /// </summary>
        protected Typeface axisTypeface = new Typeface("Arial");
        protected int axisFontSize = 11;
        protected SolidColorBrush axisTextColorBrush = Brushes.Beige;

        /// <summary>
        /// Font settings for the value labels drawn by DrawAxisCursor while Shift is held.
        /// </summary>
        protected Typeface cursorTypeface = new Typeface("Arial");
        protected int cursorFontSize = 13;

        /// <summary>
        /// Child visuals in paint order: items added later are drawn over earlier ones.
        /// </summary>
        protected readonly VisualCollection _visuals;
        protected DrawingVisual backgroundVisual = new DrawingVisual();
        protected DrawingVisual mainVisual = new DrawingVisual();
        protected DrawingVisual zoomInVisual = new DrawingVisual();
        protected DrawingVisual cursorsVisual = new DrawingVisual();
        /// <summary>
        /// Drawing context shared by every Draw* helper. It is valid only between RenderOpen and
        /// Close inside one of the repaint methods, and each repaint overwrites it.
        /// </summary>
        protected DrawingContext dc;

        /// <summary>
        /// Mouse interaction modes; the left-button handlers move between Idle and one of the other
        /// three.
        /// </summary>
        private enum InteractionState
        {
            Idle,
            AxisDragging,
            ZoomSelecting,
            HandleDragging
        };

        /// <summary>
        /// Current interaction mode; every mouse and key handler branches on it.
        /// </summary>
        private InteractionState state = InteractionState.Idle;

        /// <summary>
        /// Win32 call that moves the system pointer to physical screen pixel coordinates; it is
        /// used to snap the pointer onto a handle's centre.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool SetCursorPos(int X, int Y);

        /// <summary>
        /// Corners of the rubber-band selection in element coordinates; the end point is kept
        /// clamped inside the plot rectangle.
        /// </summary>
        private Point zoomStartPoint;
        private Point zoomEndPoint;

        /// <summary>
        /// Press position for an axis drag, or the pointer position when Ctrl was pressed during a
        /// handle drag; the two uses never overlap because they belong to different states.
        /// </summary>
        private Point dragStartPoint;
        private Axis dragAxis = null;
        /// <summary>
        /// Axis under drag and a clone taken at press time; the clone keeps the starting range so
        /// each move converts the total drag offset against the original range instead of the one
        /// already shifted.
        /// </summary>
        private Axis replicAxis = null;

        // Handles
        private IHandle selectedHandle = null;
        /// <summary>
        /// True while a handle drag is in Ctrl-move mode, which makes MouseMove report relative
        /// offsets instead of absolute positions.
        /// </summary>
        private bool ctrlDown = false;

        /// <summary>
        /// Plot area in element coordinates, recomputed by setSize; curves are clipped to it and
        /// most hit tests use it.
        /// </summary>
        private Rect _curvesRectangle;
        public Rect curvesRectangle
        {
            get { return this._curvesRectangle; }
            set { this._curvesRectangle = value; }
        }

        /// <summary>
        /// Whether the value labels for the pointer position are currently drawn.
        /// </summary>
        private enum CursorState
        {
            Hidden,
            Shown
        }

        /// <summary>
        /// Shown only while Shift is held and the pointer is over the plot rectangle; several
        /// handlers keep this in sync.
        /// </summary>
        private CursorState mouseCursorState = CursorState.Hidden;

        // CONSTRUCTOR

        public Graphic()
        {
            // Focusable so that KeyDown and KeyUp (Escape, Ctrl) reach this element; a left press
            // calls Focus.
            Focusable = true;

            // Translucent white (alpha 50), 1 unit wide, used for the plot border and grid lines.
            penAxis = new Pen(new SolidColorBrush(Color.FromArgb(50, 255, 255, 255)), 1);
            penAxis.Freeze();

            // Brighter white (alpha 175), 2 units wide, for the zoom selection outline.
            zoomInPen = new Pen(new SolidColorBrush(Color.FromArgb(175, 255, 255, 255)), 2);
            zoomInPen.Freeze();

            // Centre and origin at (0.5, 0.5) with radius 0.5 in the brush's relative units, so
            // the gradient runs from the middle of the filled rectangle to its edges.
            radialGradient = new RadialGradientBrush();
            radialGradient.GradientOrigin = new Point(0.5, 0.5);
            radialGradient.Center = new Point(0.5, 0.5);
            radialGradient.RadiusX = 0.5;
            radialGradient.RadiusY = 0.5;
            radialGradient.GradientStops.Add(new GradientStop(radialGradientCenterColor, 0));
            radialGradient.GradientStops.Add(new GradientStop(radialGradientOuterColor, 1));
            // Freezing makes these resources read-only, so WPF does not track them for changes on
            // every render.
            radialGradient.Freeze();

            // Layers are added background, main, zoom, cursors, so the zoom rectangle and the
            // cursor labels always paint above the curves. These replace the visuals created by
            // the field initialisers.
            _visuals = new VisualCollection(this);
            backgroundVisual = new DrawingVisual();
            _visuals.Add(backgroundVisual);

            mainVisual = new DrawingVisual();
            _visuals.Add(mainVisual);

            zoomInVisual = new DrawingVisual();
            _visuals.Add(zoomInVisual);

            cursorsVisual = new DrawingVisual();
            _visuals.Add(cursorsVisual);

            // All interaction is handled in the events below; the state field coordinates them.
            MouseLeftButtonDown += Graphic_MouseLeftButtonDown;
            MouseLeftButtonUp += Graphic_MouseLeftButtonUp;
            MouseRightButtonUp += Graphic_MouseRightButtonUp;
            MouseMove += Graphic_MouseMove;
            MouseLeave += Graphic_MouseLeave;
            MouseEnter += Graphic_MouseEnter;
            KeyDown += Graphic_KeyDown;
            KeyUp += Graphic_KeyUp;
            // Shift key notifications come from a shared message source through weak event
            // managers, so that source does not keep this element alive; they arrive via
            // ReceiveWeakEvent.
            Fenvitro.Briverel.Models.Message.ShiftKeyDownEventManager.AddListener(Fenvitro.Briverel.Models.Message.singleton.shiftKeyDownEventSource, this);
            Fenvitro.Briverel.Models.Message.ShiftKeyUpEventManager.AddListener(Fenvitro.Briverel.Models.Message.singleton.shiftKeyUpEventSource, this);
        }

        // Methods

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Routes by manager type to the Shift handlers and returns true for every call, so the
            // manager always counts the event as handled.
            if (managerType == typeof(Fenvitro.Briverel.Models.Message.ShiftKeyDownEventManager))
            {
                shiftKeyDown_handler(sender, e);
            }
            else if (managerType == typeof(Fenvitro.Briverel.Models.Message.ShiftKeyUpEventManager))
            {
                shiftKeyUp_handler(sender, e);
            }
            return true;
        }

        /// <summary>
        /// Derives the plot rectangle from the new size. Example: 400×300 gives (40, 15, 320, 255).
        /// Math.Max keeps the width and height at 0 when the element is smaller than the margins
        /// (width under 80 or height under 45).
        /// </summary>
        public void setSize(Size size)
        {
            graphicSize = size;
            curvesRectangle = new Rect(offsetLeft,
                offsetTop,
                Math.Max(0, graphicSize.Width - offsetLeft - offsetRight),
                Math.Max(0, graphicSize.Height - offsetTop - offsetBottom));

            // The background depends only on size, so it is repainted here and not in
            // updateAllVisuals.
            repaintBackground();
            updateAllVisuals();
        }

        /// <summary>
        /// Every arrange pass recomputes the plot rectangle and repaints all layers before
        /// returning the base result.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            setSize(finalSize);
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Subscribes before storing so that later changes to the axis repaint the plot; adding the
        /// axis does not itself trigger a repaint.
        /// </summary>
        public void AddAxis(Axis axis)
        {
            axis.PropertyChanged += Axis_PropertyChanged;
            axisList.Add(axis);
        }
        /// <summary>
        /// Unsubscribes every axis before clearing, so removed axes no longer trigger repaints of
        /// this element.
        /// </summary>
        public void ClearAxis()
        {
            foreach (Axis a in axisList)
            {
                a.PropertyChanged -= Axis_PropertyChanged;
            }

            axisList.Clear();
        }

        /// <summary>
        /// Any property change on a registered axis repaints the main, zoom and cursor layers.
        /// </summary>
        private void Axis_PropertyChanged(object sender, EventArgs e)
        {
            updateAllVisuals();
        }

        // Provide a required override for the VisualChildrenCount property.
        protected override int VisualChildrenCount
        {
            // Exposes the four layers so WPF renders and hit-tests them as this element's
            // children.
            get { return _visuals.Count; }
        }

        // Provide a required override for the GetVisualChild method.
        protected override Visual GetVisualChild(int index)
        {
            // Valid indices are 0 to Count − 1, in the same order as the layers were added.
            if (index < 0 || index >= _visuals.Count) throw new ArgumentOutOfRangeException("index");

            return _visuals[index];
        }

        /// <summary>
        /// Repaints everything except the background, which only setSize refreshes.
        /// </summary>
        public void updateAllVisuals()
        {
            repaintMain();
            repaintZoomInVisual();
            repaintMouseCursors();
        }

        /// <summary>
        /// RenderOpen discards the visual's previous drawing, so the fill is replaced and does not
        /// accumulate.
        /// </summary>
        private void repaintBackground()
        {
            dc = backgroundVisual.RenderOpen();
            {
                // Dessine le fond
                dc.DrawRectangle(radialGradient, null, new Rect(graphicSize));
            }
            dc.Close();
        }

        /// <summary>
        /// Paint runs with dc open on the main layer; any Draw* helper it calls lands in this
        /// visual.
        /// </summary>
        private void repaintMain()
        {
            dc = mainVisual.RenderOpen();
            {
                this.Paint();
            }
            dc.Close();
        }
        /// <summary>
        /// Outside zoom selection the layer is opened and closed empty, which is how the selection
        /// rectangle is erased.
        /// </summary>
        private void repaintZoomInVisual()
        {
            dc = zoomInVisual.RenderOpen();
            {
                if (state == InteractionState.ZoomSelecting)
                {
                    // Rect built from two points normalises the corners, so a drag in any
                    // direction gives a positive width and height before pixel alignment.
                    Rect z = new Rect(zoomStartPoint, zoomEndPoint);
                    PixelAlignedRectangle(ref z);
                    dc.DrawRectangle(null, zoomInPen, z);
                }
            }
            dc.Close();
        }

        /// <summary>
        /// Draws one value label per axis for the current pointer position, or clears the layer
        /// when labels are hidden.
        /// </summary>
        private void repaintMouseCursors()
        {
            dc = cursorsVisual.RenderOpen();
            {
                if (mouseCursorState == CursorState.Shown)
                {
                    //Draw cursors
                    Point curPos = Mouse.GetPosition(this);

                    foreach (Axis a in axisList)
                    {
                        double delta;
                        string strValue;

                        // Horizontal axes read the pointer X and the rest read Y, both made
                        // plot-relative. Example: pointer X = 140 gives 100 plot pixels, which
                        // convertScreenToAxis turns into the axis value shown in the label.
                        if (a.isHorizontal())
                        {
                            delta = a.convertScreenToAxis(curPos.X - offsetLeft);
                            strValue = a.getCursorString(delta);

                            DrawAxisCursor(strValue, a, delta);
                        }
                        else
                        {
                            delta = a.convertScreenToAxis(curPos.Y - offsetTop);
                            strValue = a.getCursorString(delta);

                            DrawAxisCursor(strValue, a, delta);
                        }
                    }
                }
            }
            dc.Close();
        }

        /// <summary>
        /// Draws the plot border, then lets each axis draw itself while dc is still open on the
        /// current layer.
        /// </summary>
        public void DrawAllAxis()
        {
            Rect axisRect = curvesRectangle;

            // Both points come from the same rectangle, giving the plot's top-left and
            // bottom-right corners.
            Point axisTopLeft = new Point(axisRect.TopLeft.X, curvesRectangle.TopLeft.Y);
            Point axisBottomRight = new Point(axisRect.BottomRight.X, curvesRectangle.BottomRight.Y);

            // Snapping to half-pixel positions centres the 1-unit border on device pixels so it
            // renders crisp instead of blurred across two pixels.
            PixelAlignedPoint(ref axisTopLeft);
            PixelAlignedPoint(ref axisBottomRight);

            Rect axisBorder = new Rect(axisTopLeft, axisBottomRight);

            dc.DrawRectangle(null, penAxis, axisBorder);

            foreach (Axis axis in axisList)
            {
                axis.Draw();
            }
        }

        /// <summary>
        /// Grid line with the default translucent axis pen.
        /// </summary>
        public void DrawAxisLine(Axis axis, double delta)
        {
            DrawAxisLine(axis, delta, penAxis);
        }
        /// <summary>
        /// Draws a full-length grid line at an axis value, clipped to the plot; PushClip here is
        /// balanced by the Pop at the end.
        /// </summary>
        public void DrawAxisLine(Axis axis, double delta, Pen pen)
        {
            dc.PushClip(new RectangleGeometry(curvesRectangle));

            if (axis.isHorizontal())
            {
                // The truncated pixel offset is used only to skip lines at offset 0 or exactly at
                // the far edge, where the border is already drawn. Example: with width 320, values
                // mapping to 0 or 320 draw nothing.
                int currentPixelPosition = (int)axis.convertAxisToScreen(delta);

                if (currentPixelPosition != 0 && currentPixelPosition != curvesRectangle.Width)
                {
                    // The line position uses the unrounded conversion, then is pixel-aligned like
                    // the border.
                    Point transformedTopLeft = new Point(curvesRectangle.X + axis.convertAxisToScreen(delta),
                        curvesRectangle.Y);
                    PixelAlignedPoint(ref transformedTopLeft);

                    Point transformedBottomRight = new Point(curvesRectangle.X + axis.convertAxisToScreen(delta),
                        curvesRectangle.Y + curvesRectangle.Height);
                    PixelAlignedPoint(ref transformedBottomRight);

                    dc.DrawLine(pen, transformedTopLeft, transformedBottomRight);
                }
            }
            else
            {
                // Same rule for horizontal grid lines on a vertical axis, using the plot height as
                // the far edge.
                int currentPixelPosition = (int)axis.convertAxisToScreen(delta);

                if (currentPixelPosition != 0 && currentPixelPosition != curvesRectangle.Height)
                {
                    Point transformedTopLeft = new Point(curvesRectangle.X,
                        curvesRectangle.Y + axis.convertAxisToScreen(delta));
                    PixelAlignedPoint(ref transformedTopLeft);

                    Point transformedBottomRight = new Point(curvesRectangle.X + curvesRectangle.Width,
                        curvesRectangle.Y + axis.convertAxisToScreen(delta));
                    PixelAlignedPoint(ref transformedBottomRight);

                    dc.DrawLine(pen, transformedTopLeft, transformedBottomRight);
                }
            }

            dc.Pop();
        }

        /// <summary>
        /// Places a tick label outside the plot on the axis's side, centred on the value along the
        /// axis and set back offset + textOffset from the plot edge. Example: Bottom axis, plot
        /// from 15 with height 255, offset 5 and textOffset 3 gives a label top at 278.
        /// </summary>
        public void DrawAxisText(string strValue, Axis axis, double delta)
        {
            // Formatting culture is fixed to en-US, and Display mode snaps the glyphs to pixels.
            FormattedText formattedtext = new FormattedText(strValue,
               CultureInfo.GetCultureInfo("en-us"),
               FlowDirection.LeftToRight,
               axisTypeface,
               axisFontSize,
               axisTextColorBrush,
               null,
               TextFormattingMode.Display
               );

            Point axisTextRelativePosition = new Point();

            // Top and Left labels subtract the text height or width so the text ends at the
            // set-back edge; if position matches no case, the label is drawn at (0, 0).
            switch (axis.position)
            {
                case Axis.Position.Top:
                    axisTextRelativePosition = new Point(curvesRectangle.X + axis.convertAxisToScreen(delta) - formattedtext.Width / 2,
                        curvesRectangle.Y - axis.offset - axis.textOffset - formattedtext.Height);
                    break;
                case Axis.Position.Bottom:
                    axisTextRelativePosition = new Point(curvesRectangle.X + axis.convertAxisToScreen(delta) - formattedtext.Width / 2,
                        curvesRectangle.Y + curvesRectangle.Height + axis.offset + axis.textOffset);
                    break;
                case Axis.Position.Left:
                    axisTextRelativePosition = new Point(curvesRectangle.X - axis.offset - axis.textOffset - formattedtext.Width,
                        curvesRectangle.Y + axis.convertAxisToScreen(delta) - formattedtext.Height / 2);
                    break;
                case Axis.Position.Right:
                    axisTextRelativePosition = new Point(curvesRectangle.X + curvesRectangle.Width + axis.offset + axis.textOffset,
                        curvesRectangle.Y + axis.convertAxisToScreen(delta) - formattedtext.Height / 2);
                    break;
            }

            dc.DrawText(formattedtext, axisTextRelativePosition);
        }

        /// <summary>
        /// Draws the pointer value label the same way as a tick label, but over a light rounded box
        /// so it stands out from the tick labels.
        /// </summary>
        public void DrawAxisCursor(string strValue, Axis axis, double delta)
        {
            // The text is dark grey, each channel 30 taken from offsetBottom, and the near-white
            // brush fills the box behind it.
            SolidColorBrush backgroundBrush = new SolidColorBrush(Color.FromArgb(255, offsetBottom, offsetBottom, offsetBottom));
            backgroundBrush.Freeze();

            SolidColorBrush textBrush = new SolidColorBrush(Color.FromArgb(255, 245, 245, 245));
            textBrush.Freeze();

            FormattedText formattedtext = new FormattedText(strValue,
               CultureInfo.GetCultureInfo("en-us"),
               FlowDirection.LeftToRight,
               cursorTypeface,
               cursorFontSize,
               backgroundBrush,
               null,
               TextFormattingMode.Display
               );

            Point axisTextRelativePosition = new Point();

            // Same placement rules as DrawAxisText, so the readout sits where that axis's tick
            // labels would.
            switch (axis.position)
            {
                case Axis.Position.Top:
                    axisTextRelativePosition = new Point(
                        curvesRectangle.X + axis.convertAxisToScreen(delta) - formattedtext.Width / 2,
                        curvesRectangle.Y - axis.offset - axis.textOffset - formattedtext.Height
                    );
                    break;
                case Axis.Position.Bottom:
                    axisTextRelativePosition = new Point(
                        curvesRectangle.X + axis.convertAxisToScreen(delta) - formattedtext.Width / 2,
                        curvesRectangle.Y + curvesRectangle.Height + axis.offset + axis.textOffset
                    );
                    break;
                case Axis.Position.Left:
                    axisTextRelativePosition = new Point(
                        curvesRectangle.X - axis.offset - axis.textOffset - formattedtext.Width,
                        curvesRectangle.Y + axis.convertAxisToScreen(delta) - formattedtext.Height / 2
                    );
                    break;
                case Axis.Position.Right:
                    axisTextRelativePosition = new Point(curvesRectangle.X + curvesRectangle.Width + axis.offset + axis.textOffset,
                        curvesRectangle.Y + axis.convertAxisToScreen(delta) - formattedtext.Height / 2);
                    break;
            }

            // The box is widened by 2 units on each side of the text, with corner radius 2. The
            // default Pen has no brush, so only the fill shows. The box is drawn before the text
            // so the text lies on top.
            DrawRoundedRectangle(dc, textBrush, new Pen(), new Rect(axisTextRelativePosition.X - 2, axisTextRelativePosition.Y, formattedtext.Width + 4, formattedtext.Height), new CornerRadius(2.0));
            dc.DrawText(formattedtext, axisTextRelativePosition);

        }

        /// <summary>
        /// Moves the origin to the handle's screen position so IHandle.DrawHandle draws around (0,
        /// 0); the two Pops undo the transform and then the clip.
        /// </summary>
        public void DrawHandle(IHandle handle, Axis xAxis, Axis yAxis, bool selected)
        {
            dc.PushClip(new RectangleGeometry(curvesRectangle));
            dc.PushTransform(new TranslateTransform(curvesRectangle.X + xAxis.convertAxisToScreen(handle.handleFrequency),
                curvesRectangle.Y + yAxis.convertAxisToScreen(handle.handleAmplitude)));
            handle.DrawHandle(dc, selected);
            dc.Pop();
            dc.Pop();
        }

        /// <summary>
        /// Plots a filter's transfer function across the plot width, sampling every second pixel.
        /// Example: width 320 gives 160 samples at x = 0, 2, …, 318, each converted to a frequency
        /// through xAxis.
        /// </summary>
        public void DrawComplexFunction(Axis xAxis, Axis magAxis, Axis phaAxis, ITransfer filter, bool drawMag, Color magColor, float magThickness, bool fill, bool drawPha, Color phaColor, float phaThickness)
        {
            int spectrumSize = (int)curvesRectangle.Width / 2;

            double[] spectrumFreqArray = new double[spectrumSize];
            for (int i = 0; i < spectrumSize; i++)
            {
                int x = 2 * i;
                spectrumFreqArray[i] = xAxis.convertScreenToAxis(x);
            }

            Fenvitro.Briverel.Models.PolarComplex[] mag;

            // The filter fills mag for the sampled frequencies. A null result draws a flat
            // magnitude at 1 and a flat phase at 0°.
            filter.getTransfertFunction(spectrumFreqArray, out mag);

            // Only written when drawMag is set; the phase uses a growing list because wrap points
            // add extra vertices.
            Point[] points = new Point[spectrumSize];
            List<Point> pointsPha = new List<Point>();

            if (drawMag)
            {
                if (mag != null)
                {
                    for (int i = 0; i < spectrumSize; i++)
                    {
                        points[i].X = i * 2;
                        points[i].Y = magAxis.convertAxisToScreen(mag[i].amplitude);
                    }
                }
                else
                {
                    for (int i = 0; i < spectrumSize; i++)
                    {
                        points[i].X = i * 2;
                        points[i].Y = magAxis.convertAxisToScreen(1);
                    }
                }
            }

            if (drawPha)
            {
                if (mag != null)
                {
                    int old_k = 0;

                    for (int i = 0; i < spectrumSize; i++)
                    {
                        double phase_deg = mag[i].phase;
                        // k counts how many 360° turns the phase lies outside [−180, 180), and
                        // subtracting k·360 folds it back. Examples: 200° gives k = 1 and −160°;
                        // 170° gives k = 0.
                        int k = (int)Math.Floor((phase_deg + 180.0) / 360.0);
                        double phase_deg_wrap = phase_deg - k * 360.0;

                        // The first sample only seeds old_k; no point is added for it, so the
                        // phase polyline starts at x = 2.
                        if (i >= 1)
                        {
                            // When k rises between samples, a vertical segment from +180 to −180
                            // is inserted at x = 2i − 1, so the wrap appears as a jump at the
                            // boundary rather than a slanted line across the plot. A falling k
                            // inserts the reverse jump.
                            if (k > old_k)
                            {
                                Point p1 = new Point() { X = i * 2 - 1, Y = phaAxis.convertAxisToScreen(180.0) };
                                pointsPha.Add(p1);
                                Point p2 = new Point() { X = i * 2 - 1, Y = phaAxis.convertAxisToScreen(-180.0) };
                                pointsPha.Add(p2);
                                Point p3 = new Point() { X = i * 2, Y = phaAxis.convertAxisToScreen(phase_deg_wrap) };
                                pointsPha.Add(p3);
                            }
                            else if (k < old_k)
                            {
                                Point p1 = new Point() { X = i * 2 - 1, Y = phaAxis.convertAxisToScreen(-180.0) };
                                pointsPha.Add(p1);
                                Point p2 = new Point() { X = i * 2 - 1, Y = phaAxis.convertAxisToScreen(180.0) };
                                pointsPha.Add(p2);
                                Point p3 = new Point() { X = i * 2, Y = phaAxis.convertAxisToScreen(phase_deg_wrap) };
                                pointsPha.Add(p3);
                            }
                            else
                            {
                                Point p3 = new Point() { X = i * 2, Y = phaAxis.convertAxisToScreen(phase_deg_wrap) };
                                pointsPha.Add(p3);
                            }
                        }

                        old_k = k;
                    }
                }
                else
                {
                    // No transfer data: a flat phase line at 0° across the sampled positions.
                    double zero_phi = phaAxis.convertAxisToScreen(0.0);

                    for (int i = 0; i < spectrumSize; i++)
                    {
                        Point p1 = new Point() { X = i * 2, Y = zero_phi };
                        pointsPha.Add(p1);
                    }
                }
            }

            // Points are plot-relative, so the translation places them inside the plot and the
            // clip trims anything off-axis; both are popped at the end of the block.
            dc.PushClip(new RectangleGeometry(curvesRectangle));
            dc.PushTransform(new TranslateTransform(curvesRectangle.X, curvesRectangle.Y));
            {
                if (drawPha)
                {
                    // curve phase
                    StreamGeometry geometryPha = new StreamGeometry();
                    using (StreamGeometryContext sgc = geometryPha.Open())
                    {
                        // With fewer than two points the geometry stays empty and nothing visible
                        // is drawn.
                        if (pointsPha.Count >= 2)
                        {
                            sgc.BeginFigure(pointsPha[0], false, false);

                            for (int i = 1; i < pointsPha.Count; i++)
                            {
                                sgc.LineTo(pointsPha[i], true, false);
                            }
                        }
                    }
                    geometryPha.Freeze();
                    Pen penPha = new Pen(new SolidColorBrush(phaColor), phaThickness);
                    // Dash lengths are multiples of the pen thickness: 3 on, 4 off.
                    penPha.DashStyle = new DashStyle(new double[] { 3, 4 }, 0);
                    penPha.Freeze();
                    dc.DrawGeometry(null, penPha, geometryPha);
                }

                //curve magnitude
                if (drawMag)
                {
                    StreamGeometry geometry = new StreamGeometry();
                    using (StreamGeometryContext sgc = geometry.Open())
                    {
                        if (points.Length >= 2)
                        {
                            // Filled mode closes the curve down to the level of magnitude 1,
                            // across to the first x and back to the start, so the area between the
                            // curve and that level is filled.
                            if (fill)
                            {
                                sgc.BeginFigure(points[0], true, true);

                                for (int i = 1; i < points.Length; i++)
                                {
                                    sgc.LineTo(points[i], true, false);
                                }
                                Point p2 = new Point();
                                p2.X = points[points.Length - 1].X;
                                p2.Y = magAxis.convertAxisToScreen(1);

                                Point p3 = new Point();
                                p3.X = points[0].X;
                                p3.Y = magAxis.convertAxisToScreen(1);

                                Point p4 = new Point();
                                p4.X = points[0].X;
                                p4.Y = points[0].Y;

                                sgc.LineTo(p2, true, false);
                                sgc.LineTo(p3, true, false);
                                sgc.LineTo(p4, true, false);
                            }
                            else
                            {
                                sgc.BeginFigure(points[0], false, false);

                                for (int i = 1; i < points.Length; i++)
                                {
                                    sgc.LineTo(points[i], true, false);
                                }
                            }
                        }
                    }
                    geometry.Freeze();
                    // Filled curves get only a brush and no outline; unfilled ones get only a pen
                    // of magThickness.
                    if (fill)
                    {
                        Brush brush = new SolidColorBrush(magColor);
                        brush.Freeze();
                        dc.DrawGeometry(brush, null, geometry);
                    }
                    else
                    {
                        Pen pen = new Pen(new SolidColorBrush(magColor), magThickness);
                        pen.Freeze();
                        dc.DrawGeometry(null, pen, geometry);
                    }
                }
                dc.Pop();
                dc.Pop();
            }
        }

        /// <summary>
        /// Tries, in priority order, to start an axis drag, a handle drag or a zoom selection. Each
        /// test runs only if state is still Idle, so the first match wins.
        /// </summary>
        private void Graphic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Taking focus here lets Escape and Ctrl reach KeyDown during the interaction this
            // press starts.
            Focus();

            Point mouseDownPoint = e.GetPosition(this);

            // Click on Axis
            if (state == InteractionState.Idle)
            {
                foreach (Axis axis in axisList)
                {
                    // The first movable axis whose Contains matches the press starts the drag.
                    if (axis.isMovable && axis.Contains(mouseDownPoint))
                    {
                        state = InteractionState.AxisDragging;
                        dragStartPoint = mouseDownPoint;
                        dragAxis = axis;
                        replicAxis = axis.Clone();
                        // Capture keeps move and release events coming while the pointer is
                        // outside the element.
                        Mouse.Capture(this, CaptureMode.Element);
                        break;
                    }
                }
            }


            if (state == InteractionState.Idle)
            {
                if (curvesRectangle.Contains(mouseDownPoint))
                {
                    // CatchHandle gets plot-relative coordinates; a null result leaves state Idle
                    // so the zoom test below runs.
                    selectedHandle = CatchHandle(mouseDownPoint.X - offsetLeft, mouseDownPoint.Y - offsetTop);
                    if (selectedHandle != null)
                    {
                      // The pointer is moved onto the handle centre, converted to physical screen
                      // pixels, so the absolute positions used by the following moves do not jump
                      // by the grab offset.
                      Point handlePoint = new Point((int)handleXAxis.convertAxisToScreen(selectedHandle.handleFrequency) + offsetLeft,
                                                    (int)handleYAxis.convertAxisToScreen(selectedHandle.handleAmplitude)  + offsetTop);
                         Point p = PointToScreen(handlePoint);
                        SetCursorPos((int)p.X, (int)PointToScreen(handlePoint).Y);
                        Mouse.Capture(this, CaptureMode.Element);
                        updateAllVisuals();
                        state = InteractionState.HandleDragging;
                    }
                }
            }


            // Begin Zoom
            if (state == InteractionState.Idle)
            {
                // A press inside the plot that hit no axis and no handle starts a zoom selection
                // with both corners at the press point.
                if (curvesRectangle.Contains(mouseDownPoint))
                {
                    // Begin Zoom
                    zoomStartPoint = mouseDownPoint;
                    zoomEndPoint = mouseDownPoint;


                    //fix screen limit
                    if (zoomEndPoint.X < curvesRectangle.X)
                        zoomEndPoint.X = curvesRectangle.X;
                    // The end point is clamped to [X, X + W − 1] × [Y, Y + H − 1], the same limits
                    // used on every later move and on release.
                    if (zoomEndPoint.X > curvesRectangle.X + curvesRectangle.Width - 1)
                        zoomEndPoint.X = curvesRectangle.X + curvesRectangle.Width - 1;
                    if (zoomEndPoint.Y < curvesRectangle.Y)
                        zoomEndPoint.Y = curvesRectangle.Y;
                    if (zoomEndPoint.Y > curvesRectangle.Y + curvesRectangle.Height - 1)
                        zoomEndPoint.Y = curvesRectangle.Y + curvesRectangle.Height - 1;


                    Mouse.Capture(this, CaptureMode.Element);

                    state = InteractionState.ZoomSelecting;
                }
            }
        }

        /// <summary>
        /// Ends whichever interaction the left press started.
        /// </summary>
        private void Graphic_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point mouseUpPoint = e.GetPosition(this);

            // The axis range was already updated on every move, so ending the drag only releases
            // capture.
            if (state == InteractionState.AxisDragging)
            {
                Mouse.Capture(this, CaptureMode.None);
                state = InteractionState.Idle;

                return;
            }

            if (state == InteractionState.ZoomSelecting)
            {
                zoomEndPoint = mouseUpPoint;



                //fix screen limit
                if (zoomEndPoint.X < curvesRectangle.X)
                    zoomEndPoint.X = curvesRectangle.X;
                if (zoomEndPoint.X > curvesRectangle.X + curvesRectangle.Width - 1)
                    zoomEndPoint.X = curvesRectangle.X + curvesRectangle.Width - 1;
                if (zoomEndPoint.Y < curvesRectangle.Y)
                    zoomEndPoint.Y = curvesRectangle.Y;
                if (zoomEndPoint.Y > curvesRectangle.Y + curvesRectangle.Height - 1)
                    zoomEndPoint.Y = curvesRectangle.Y + curvesRectangle.Height - 1;


                // Both sides must exceed 5 units; a smaller selection counts as a click and leaves
                // the ranges unchanged.
                double Width = Math.Abs(zoomEndPoint.X - zoomStartPoint.X);
                double Height = Math.Abs(zoomEndPoint.Y - zoomStartPoint.Y);

                if (Width > 5 && Height > 5)
                {
                    // Zoom
                    double A = zoomXAxis.convertScreenToAxis(zoomStartPoint.X - offsetLeft);
                    double B = zoomXAxis.convertScreenToAxis(zoomEndPoint.X - offsetLeft);
                    zoomXAxis.range.SetProperties(Math.Min(A, B), Math.Max(A, B));


                    double C = zoomYAxis.convertScreenToAxis(zoomStartPoint.Y - offsetTop);
                    double D = zoomYAxis.convertScreenToAxis(zoomEndPoint.Y - offsetTop);
                    zoomYAxis.range.SetProperties(Math.Min(C, D), Math.Max(C, D));
                }
                else
                {
                    // No Zoom
                    updateAllVisuals();
                }

                Mouse.Capture(this, CaptureMode.None);

                state = InteractionState.Idle;

                // State is Idle again, so this repaint erases the selection rectangle.
                repaintZoomInVisual();

                return;
            }

            // Releasing during Ctrl-move ends it on the handle before the handle is dropped.
            if (state == InteractionState.HandleDragging)
            {
                if (ctrlDown)
                {
                    ctrlDown = false;
                    selectedHandle.StopCtrlMove();
                }
                selectedHandle = null;
                Mouse.Capture(this, CaptureMode.None);
                state = InteractionState.Idle;
            }
        }

        /// <summary>
        /// Right click while idle restores both zoom axes to their full limits.
        /// </summary>
        private void Graphic_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (state == InteractionState.Idle)
            {
                zoomXAxis.range.SetProperties(zoomXAxis.range.limits.min, zoomXAxis.range.limits.max);
                zoomYAxis.range.SetProperties(zoomYAxis.range.limits.min, zoomYAxis.range.limits.max);

                state = InteractionState.Idle;
            }
        }

        /// <summary>
        /// Runs several independent blocks in order, each keyed to the current state, then updates
        /// the Shift value labels.
        /// </summary>
        private void Graphic_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Point mouseUpPoint = e.GetPosition(this);

            if (state == InteractionState.Idle)
            {

                // Cross inside the plot; outside it, a scroll cursor over a movable axis,
                // otherwise an arrow.
                Cursor cursor = Cursors.Arrow;
                if (curvesRectangle.Contains(e.GetPosition(this)))
                {
                    cursor = Cursors.Cross;
                }
                else
                {
                    // The loop does not stop at a match, so the last matching axis decides the
                    // cursor.
                    foreach (Axis axis in axisList)
                    {
                        if (axis.isMovable && axis.Contains(mouseUpPoint))
                        {
                            if (axis.isHorizontal())
                            {
                                cursor = Cursors.ScrollWE;
                            }
                            else
                            {
                                cursor = Cursors.ScrollNS;
                            }
                        }
                    }
                }
                Cursor = cursor;
            }

            if (state == InteractionState.ZoomSelecting)
            {
                zoomEndPoint = e.GetPosition(this);

                //fix screen limit
                if (zoomEndPoint.X < curvesRectangle.X)
                    zoomEndPoint.X = curvesRectangle.X;
                if (zoomEndPoint.X > curvesRectangle.X + curvesRectangle.Width - 1)
                    zoomEndPoint.X = curvesRectangle.X + curvesRectangle.Width - 1;
                if (zoomEndPoint.Y < curvesRectangle.Y)
                    zoomEndPoint.Y = curvesRectangle.Y;
                if (zoomEndPoint.Y > curvesRectangle.Y + curvesRectangle.Height - 1)
                    zoomEndPoint.Y = curvesRectangle.Y + curvesRectangle.Height - 1;

                repaintZoomInVisual();
            }


            double newMin;
            double newMax;

            if (state == InteractionState.AxisDragging)
            {
                if (dragAxis.isHorizontal())
                {
                    // Pans by shifting the original window by the total drag distance. Example:
                    // dragging right by 50 makes the new minimum the value that sat at pixel −50
                    // in the original range, so the content follows the pointer.
                    newMin = replicAxis.convertScreenToAxis(0 - (mouseUpPoint.X - dragStartPoint.X));
                    newMax = replicAxis.convertScreenToAxis(curvesRectangle.Width - (mouseUpPoint.X - dragStartPoint.X));
                }
                else
                {
                    // On vertical axes the minimum belongs to the bottom edge (pixel Height) and
                    // the maximum to the top (pixel 0), and the drag offset is applied to both.
                    newMin = replicAxis.convertScreenToAxis(curvesRectangle.Height - (mouseUpPoint.Y - dragStartPoint.Y));
                    newMax = replicAxis.convertScreenToAxis(0 - (mouseUpPoint.Y - dragStartPoint.Y));
                }

                dragAxis.range.SetProperties(newMin, newMax);
            }


            if (state == InteractionState.Idle)
            {
                // Only idle moves inside the plot feed hover feedback, with plot-relative
                // coordinates.
                if (curvesRectangle.Contains(mouseUpPoint))
                    HoverHandles(mouseUpPoint.X - offsetLeft, mouseUpPoint.Y - offsetTop);
            }


            if (state == InteractionState.HandleDragging)
            {
                // Absolute mode clamps the pointer to [0, W − 1] × [0, H − 1] inside the plot and
                // passes the matching axis values to the handle.
                if (ctrlDown == false)
                {
                    Point newPosition = mouseUpPoint;
                    newPosition.X = newPosition.X - curvesRectangle.X;
                    newPosition.Y = newPosition.Y - curvesRectangle.Y;

                    if (newPosition.X < 0)
                        newPosition.X = 0;
                    if (newPosition.X > curvesRectangle.Width - 1)
                        newPosition.X = curvesRectangle.Width - 1;
                    if (newPosition.Y < 0)
                        newPosition.Y = 0;
                    if (newPosition.Y > curvesRectangle.Height - 1)
                        newPosition.Y = curvesRectangle.Height - 1;

                    selectedHandle.Move(handleXAxis.convertScreenToAxis(newPosition.X), handleYAxis.convertScreenToAxis(newPosition.Y));
                }
                else
                {
                    // Ctrl mode passes the raw pixel offset since Ctrl was pressed; the handle
                    // decides how to apply it.
                    Point distance = new Point(mouseUpPoint.X - dragStartPoint.X, mouseUpPoint.Y - dragStartPoint.Y);
                    selectedHandle.CtrlMove(distance);
                }
            }


            // Cursor
            if (mouseCursorState == CursorState.Hidden)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    Point pt = e.GetPosition(this);
                    if (curvesRectangle.Contains(pt))
                    {
                        mouseCursorState = CursorState.Shown;
                        repaintMouseCursors();
                    }
                }
            }

            if (mouseCursorState == CursorState.Shown)
            {
                // Labels stay shown, and follow the pointer, only while Shift is held and the
                // pointer is inside the plot; otherwise they are hidden and the layer is cleared.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    if (curvesRectangle.Contains(mouseUpPoint))
                    {
                        repaintMouseCursors();
                        return;
                    }
                }

                mouseCursorState = CursorState.Hidden;
                repaintMouseCursors();
            }
        }

        /// <summary>
        /// Shows the labels immediately if the pointer enters over the plot with Shift already
        /// held.
        /// </summary>
        private void Graphic_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Point mouseUpPoint = e.GetPosition(this);
            if (mouseCursorState == CursorState.Hidden)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    if (curvesRectangle.Contains(mouseUpPoint))
                    {
                        mouseCursorState = CursorState.Shown;
                        repaintMouseCursors();
                    }
                }
            }
        }
        /// <summary>
        /// Clears the labels when the pointer leaves the element.
        /// </summary>
        private void Graphic_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (mouseCursorState == CursorState.Shown)
            {
                mouseCursorState = CursorState.Hidden;
                repaintMouseCursors();
            }
        }

        /// <summary>
        /// Escape during zoom selection cancels it and leaves the axis ranges unchanged.
        /// </summary>
        public void Graphic_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (state == InteractionState.ZoomSelecting && e.Key == Key.Escape)
            {
                state = InteractionState.Idle;
                repaintZoomInVisual();
                Mouse.Capture(this, CaptureMode.None);
            }

            if (state == InteractionState.HandleDragging)
            {
                // The ctrlDown check makes Ctrl key repeats enter Ctrl-move only once per press.
                if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                {
                    if (ctrlDown == false)
                    {
                        ctrlDown = true;

                        // The pointer is snapped to the handle only if the handle lies inside the
                        // plot, and the start point is read afterwards so offsets are measured
                        // from there.
                        Point handlePoint = new Point((int)handleXAxis.convertAxisToScreen(selectedHandle.handleFrequency) + offsetLeft,
                                                   (int)handleYAxis.convertAxisToScreen(selectedHandle.handleAmplitude) + offsetTop);
                        if (curvesRectangle.Contains(handlePoint))
                        {
                            Point p = PointToScreen(handlePoint);
                            SetCursorPos((int)p.X, (int)PointToScreen(handlePoint).Y);
                        }

                        dragStartPoint = Mouse.GetPosition(this);

                        selectedHandle.StartCtrlMove();
                    }
                }
            }
        }

        /// <summary>
        /// Releasing Ctrl always clears the flag; during a handle drag it also ends Ctrl-move and
        /// puts the pointer back on the handle so the next absolute move does not jump.
        /// </summary>
        public void Graphic_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                ctrlDown = false;

                if (state == InteractionState.HandleDragging)
                {
                    selectedHandle.StopCtrlMove();

                    Point handlePoint = new Point((int)handleXAxis.convertAxisToScreen(selectedHandle.handleFrequency) + offsetLeft,
                       (int)handleYAxis.convertAxisToScreen(selectedHandle.handleAmplitude) + offsetTop);
                    if (curvesRectangle.Contains(handlePoint))
                    {
                        Point p = PointToScreen(handlePoint);
                        SetCursorPos((int)p.X, (int)PointToScreen(handlePoint).Y);
                    }
                }
            }
        }

        /// <summary>
        /// Keyboard path for showing the labels, using the current pointer position because no
        /// mouse event carries it.
        /// </summary>
        private void shiftKeyDown_handler(object source, EventArgs args)
        {
            if (mouseCursorState == CursorState.Hidden)
            {
                Point pt = Mouse.GetPosition(this);
                if (curvesRectangle.Contains(pt))
                {
                    mouseCursorState = CursorState.Shown;
                    repaintMouseCursors();
                }
            }
        }

        /// <summary>
        /// Releasing Shift hides the labels wherever the pointer is.
        /// </summary>
        private void shiftKeyUp_handler(object source, EventArgs args)
        {
            if (mouseCursorState == CursorState.Shown)
            {
                mouseCursorState = CursorState.Hidden;
                repaintMouseCursors();
            }
        }

        /// <summary>
        /// Hook for derived classes to draw the main layer; it runs with dc open on mainVisual.
        /// </summary>
        public virtual void Paint()
        {
        }

        /// <summary>
        /// Hook for hover feedback, called with plot-relative coordinates while idle.
        /// </summary>
        public virtual void HoverHandles(double x, double y)
        {
        }

        /// <summary>
        /// Returns the handle at the plot-relative point, or null for none, in which case the press
        /// falls through to zoom; the base class never catches a handle.
        /// </summary>
        public virtual IHandle CatchHandle(double x, double y)
        {
            return null;
        }

        /// <summary>
        /// Rounds to whole units and adds 0.5 so 1-unit lines sit on pixel centres. Example: 40.3
        /// becomes 40.5.
        /// </summary>
        private void PixelAlignedPoint(ref Point point)
        {
            point.X = Math.Round(point.X) + 0.5;
            point.Y = Math.Round(point.Y) + 0.5;
        }

        /// <summary>
        /// Offsets the corner like a point but only rounds the size. Example: (10.6, 20.2, 99.7,
        /// 50.4) becomes (11.5, 20.5, 100, 50).
        /// </summary>
        void PixelAlignedRectangle(ref Rect rect)
        {
            rect.X = Math.Round(rect.X) + 0.5;
            rect.Y = Math.Round(rect.Y) + 0.5;
            rect.Width = Math.Round(rect.Width);
            rect.Height = Math.Round(rect.Height);
        }
        /// <summary>
        /// Builds a closed rounded-rectangle outline clockwise from the left edge just below the
        /// top-left corner, one straight side and one 90° arc per corner. The figure is filled only
        /// if brush is non-null and stroked only if pen is non-null, and it draws through the dc
        /// parameter rather than the field.
        /// </summary>
        public void DrawRoundedRectangle(DrawingContext dc, Brush brush, Pen pen, Rect rect, CornerRadius cornerRadius)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                bool isStroked = pen != null;
                ctx.BeginFigure(rect.TopLeft + new Vector(0, cornerRadius.TopLeft), brush != null, true);
                ctx.ArcTo(new Point(rect.TopLeft.X + cornerRadius.TopLeft, rect.TopLeft.Y), new Size(cornerRadius.TopLeft, cornerRadius.TopLeft), 90, false, SweepDirection.Clockwise, isStroked, true);

                ctx.LineTo(rect.TopRight - new Vector(cornerRadius.TopRight, 0), isStroked, true);
                ctx.ArcTo(new Point(rect.TopRight.X, rect.TopRight.Y + cornerRadius.TopRight), new Size(cornerRadius.TopRight, cornerRadius.TopRight), 90, false, SweepDirection.Clockwise, isStroked, true);

                ctx.LineTo(rect.BottomRight - new Vector(0, cornerRadius.BottomRight), isStroked, true);
                ctx.ArcTo(new Point(rect.BottomRight.X - cornerRadius.BottomRight, rect.BottomRight.Y), new Size(cornerRadius.BottomRight, cornerRadius.BottomRight), 90, false, SweepDirection.Clockwise, isStroked, true);

                ctx.LineTo(rect.BottomLeft + new Vector(cornerRadius.BottomLeft, 0), isStroked, true);
                ctx.ArcTo(new Point(rect.BottomLeft.X, rect.BottomLeft.Y - cornerRadius.BottomLeft), new Size(cornerRadius.BottomLeft, cornerRadius.BottomLeft), 90, false, SweepDirection.Clockwise, isStroked, true);
                ctx.Close();
            }

            dc.DrawGeometry(brush, pen, geometry);
        }
    }
}
