/*
 * Draws one of five audio views on a single plotting surface: an editable EQ curve with draggable
 * filter handles, an amplitude frequency response, a group delay plot, an off-axis response and a
 * transfer function. The view is chosen by graphicType. Its change callback runs the matching
 * set*Config method, which rebuilds the axis list, the handle and zoom axes, the display flags,
 * the tooltip and the settings context menu. It then calls updateAllVisuals. Paint, HoverHandles
 * and CatchHandle each pick the matching update*Visuals, *HoverHandles or *CatchHandle method by
 * the same graphicType. Curve data comes from outputSelection and from the EQ of StripFilter, and
 * changes to either, or to any display option, lead to updateAllVisuals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Fenvitro.Briverel.Models;
using Fenvitro.Briverel.Misc;
using Fenvitro.Briverel.Graphics;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Data;
using System.ComponentModel;
using Numerics;

namespace Fenvitro.Briverel.Graphics
{
    /// <summary>
    /// The four axis objects are built once in the constructor and reused by every view. Each
    /// set*Config only chooses which of them are attached, so a range assigned to an axis stays in
    /// place when the view is switched away and back.
    /// </summary>
    public class GraphicPartial: Graphic, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to Eq. WPF does not run the change callback for a default value, so the
        /// constructor calls setEqConfig itself to match.
        /// </summary>
        public static readonly DependencyProperty graphicTypeProperty = DependencyProperty.Register(
            "graphicType",
            typeof(GraphicType),
            typeof(GraphicPartial),
            new PropertyMetadata(GraphicType.Eq, graphicTypeProperty_OnValueChanged));

        public GraphicType graphicType
        {
            get
            {
                return (GraphicType)GetValue(graphicTypeProperty);
            }
            set
            {
                SetValue(graphicTypeProperty, value);
            }
        }

        // called when property changed
        public static void graphicTypeProperty_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicPartial s = d as GraphicPartial;
            // The view's configuration must be applied before updateAllVisuals so that the redraw
            // uses the axes and flags of the new view. Any value outside the five handled cases
            // throws before anything is redrawn.
            switch (s.graphicType)
            {
                case GraphicType.Eq:
                    s.setEqConfig();
                    break;
                case GraphicType.FrequencyResponse:
                    s.setAmplitudeFrequencyResponseConfig();
                    break;
                case GraphicType.GroupDelay:
                    s.setGroupDelayConfig();
                    break;
                case GraphicType.OffAxisResponse:
                    s.setOffAxisResponseConfig();
                    break;
                case GraphicType.TransferFunction:
                    s.setTransferFunctionConfig();
                    break;
                default:
                    throw new Exception();
            }
            s.updateAllVisuals();
        }
        
        /// <summary>
        /// Holds the frequency axis range used while UseSyncFrequencyRange is false. It defaults to
        /// null.
        /// </summary>
        public static readonly DependencyProperty FrequencyRangeProperty = DependencyProperty.Register(
            "FrequencyRange",
            typeof(Range),
            typeof(GraphicPartial),
            new PropertyMetadata(null, FrequencyRangeProperty_OnValueChanged));

        public Range FrequencyRange
        {
            get
            {
                return (Range)GetValue(FrequencyRangeProperty);
            }
            set
            {
                SetValue(FrequencyRangeProperty, value);
            }
        }

        // called when property changed
        public static void FrequencyRangeProperty_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicPartial s = d as GraphicPartial;
            // Only one of FrequencyRange and SyncFrequencyRange drives the axis at a time. For
            // example, with the flag true, setting FrequencyRange to 100–1000 Hz leaves the axis
            // alone, and the value waits until the flag is turned off.
            if(!s.UseSyncFrequencyRange)
                s.frequencyXAxis.range = s.FrequencyRange;

        }

        /// <summary>
        /// Holds the frequency range applied to the axis while UseSyncFrequencyRange is true. The
        /// same Range object is handed to the axis, so it stays in place until one of the range
        /// callbacks assigns another.
        /// </summary>
        public static readonly DependencyProperty SyncFrequencyRangeProperty = DependencyProperty.Register(
            "SyncFrequencyRange",
            typeof(Range),
            typeof(GraphicPartial),
            new PropertyMetadata(null, SyncFrequencyRangeProperty_OnValueChanged));

        public Range SyncFrequencyRange
        {
            get
            {
                return (Range)GetValue(SyncFrequencyRangeProperty);
            }
            set
            {
                SetValue(SyncFrequencyRangeProperty, value);
            }
        }

        // called when property changed
        public static void SyncFrequencyRangeProperty_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicPartial s = d as GraphicPartial;
            // Mirrors the rule in FrequencyRangeProperty_OnValueChanged: a new sync range reaches
            // the axis only while synchronization is on.
            if (s.UseSyncFrequencyRange)
                s.frequencyXAxis.range = s.SyncFrequencyRange;

        }

        /// <summary>
        /// Holds the range of the magnitude axis, which the EQ, frequency response, off-axis and
        /// transfer function views attach.
        /// </summary>
        public static readonly DependencyProperty AmplitudeRangeProperty = DependencyProperty.Register(
            "AmplitudeRange",
            typeof(Range),
            typeof(GraphicPartial),
            new PropertyMetadata(null, AmplitudeRangeProperty_OnValueChanged));

        public Range AmplitudeRange
        {
            get
            {
                return (Range)GetValue(AmplitudeRangeProperty);
            }
            set
            {
                SetValue(AmplitudeRangeProperty, value);
            }
        }

        // called when property changed
        public static void AmplitudeRangeProperty_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicPartial s = d as GraphicPartial;
            // The new value is assigned to the axis unconditionally, including null. The range
            // therefore applies in every view that attaches this axis.
            s.magnitudeYAxis.range = e.NewValue as Range;
        }

        /// <summary>
        /// Holds the range of the group delay view's y axis, in milliseconds.
        /// </summary>
        public static readonly DependencyProperty TimeMsRangeProperty = DependencyProperty.Register(
            "TimeMsRange",
            typeof(Range),
            typeof(GraphicPartial),
            new PropertyMetadata(null, TimeMsRangeProperty_OnValueChanged));

        public Range TimeMsRange
        {
            get
            {
                return (Range)GetValue(TimeMsRangeProperty);
            }
            set
            {
                SetValue(TimeMsRangeProperty, value);
            }
        }

        // called when property changed
        public static void TimeMsRangeProperty_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicPartial s = d as GraphicPartial;
            // Like AmplitudeRange, the value is passed to the axis as is, with no check against
            // the limits set in the constructor.
            s.timeMsYAxis.range = e.NewValue as Range;
        }

        /// <summary>
        /// Read only by the frequency response view, where it controls the magnitude of the summed
        /// curve. It is on by default. The menu items built by the innerSet*Config methods bind to
        /// this and the other Show* properties.
        /// </summary>
        public static readonly DependencyProperty ShowTotalMagnitudeProperty = DependencyProperty.Register(
            "ShowTotalMagnitude",
            typeof(bool),
            typeof(GraphicPartial),
            new PropertyMetadata(true, ShowTotalMagnitudeProperty_OnValueChanged));

        public bool ShowTotalMagnitude
        {
            get
            {
                return (bool)GetValue(ShowTotalMagnitudeProperty);
            }
            set
            {
                SetValue(ShowTotalMagnitudeProperty, value);
            }
        }

        // called when property changed
        public static void ShowTotalMagnitudeProperty_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicPartial s = d as GraphicPartial;
            s.updateAllVisuals();
        }

        /// <summary>
        /// Read only by the frequency response view, where it controls the phase of the summed
        /// curve. Each Show* callback only redraws.
        /// </summary>
        public static readonly DependencyProperty ShowTotalPhaseProperty = DependencyProperty.Register(
            "ShowTotalPhase",
            typeof(bool),
            typeof(GraphicPartial),
            new PropertyMetadata(false, ShowTotalPhaseProperty_OnValueChanged));

        public bool ShowTotalPhase
        {
            get
            {
                return (bool)GetValue(ShowTotalPhaseProperty);
            }
            set
            {
                SetValue(ShowTotalPhaseProperty, value);
            }
        }

        // called when property changed
        public static void ShowTotalPhaseProperty_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicPartial s = d as GraphicPartial;
            s.updateAllVisuals();
        }

        /// <summary>
        /// Read only by the EQ view, where it is passed as the phase flag of the orange total
        /// curve.
        /// </summary>
        public static readonly DependencyProperty ShowEqTotalPhaseProperty = DependencyProperty.Register(
            "ShowEqTotalPhase",
            typeof(bool),
            typeof(GraphicPartial),
            new PropertyMetadata(false, ShowEqTotalPhaseProperty_OnValueChanged));

        public bool ShowEqTotalPhase
        {
            get
            {
                return (bool)GetValue(ShowEqTotalPhaseProperty);
            }
            set
            {
                SetValue(ShowEqTotalPhaseProperty, value);
            }
        }

        // called when property changed
        public static void ShowEqTotalPhaseProperty_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicPartial s = d as GraphicPartial;
            s.updateAllVisuals();
        }

        /// <summary>
        /// Read by the frequency response and transfer function views. Either this or
        /// ShowIndividualPhases must be true for any per-element curve to be drawn there.
        /// </summary>
        public static readonly DependencyProperty ShowIndividualMagnitudesProperty = DependencyProperty.Register(
            "ShowIndividualMagnitudes",
            typeof(bool),
            typeof(GraphicPartial),
            new PropertyMetadata(true, ShowIndividualMagnitudesProperty_OnValueChanged));

        public bool ShowIndividualMagnitudes
        {
            get
            {
                return (bool)GetValue(ShowIndividualMagnitudesProperty);
            }
            set
            {
                SetValue(ShowIndividualMagnitudesProperty, value);
            }
        }

        // called when property changed
        public static void ShowIndividualMagnitudesProperty_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicPartial s = d as GraphicPartial;
            s.updateAllVisuals();
        }

        /// <summary>
        /// Read by the frequency response and transfer function views, where it is passed as the
        /// phase flag of each element's curve.
        /// </summary>
        public static readonly DependencyProperty ShowIndividualPhasesProperty = DependencyProperty.Register(
            "ShowIndividualPhases",
            typeof(bool),
            typeof(GraphicPartial),
            new PropertyMetadata(false, ShowIndividualPhasesProperty_OnValueChanged));

        public bool ShowIndividualPhases
        {
            get
            {
                return (bool)GetValue(ShowIndividualPhasesProperty);
            }
            set
            {
                SetValue(ShowIndividualPhasesProperty, value);
            }
        }

        // called when property changed
        public static void ShowIndividualPhasesProperty_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicPartial s = d as GraphicPartial;
            s.updateAllVisuals();
        }

        /// <summary>
        /// Read only by the EQ view, where it is passed as the phase flag of each enabled filter's
        /// curve.
        /// </summary>
        public static readonly DependencyProperty ShowEqIndividualPhasesProperty = DependencyProperty.Register(
            "ShowEqIndividualPhases",
            typeof(bool),
            typeof(GraphicPartial),
            new PropertyMetadata(false, ShowEqIndividualPhasesProperty_OnValueChanged));

        public bool ShowEqIndividualPhases
        {
            get
            {
                return (bool)GetValue(ShowEqIndividualPhasesProperty);
            }
            set
            {
                SetValue(ShowEqIndividualPhasesProperty, value);
            }
        }

        // called when property changed
        public static void ShowEqIndividualPhasesProperty_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicPartial s = d as GraphicPartial;
            s.updateAllVisuals();
        }

        /// <summary>
        /// Selects which of FrequencyRange and SyncFrequencyRange feeds the frequency axis. Each
        /// view's context menu has a checkable item bound to it.
        /// </summary>
        public static readonly DependencyProperty UseSyncFrequencyRangeProperty = DependencyProperty.Register(
            "UseSyncFrequencyRange",
            typeof(bool),
            typeof(GraphicPartial),
            new PropertyMetadata(false, UseSyncFrequencyRangeProperty_OnValueChanged));

        public bool UseSyncFrequencyRange
        {
            get
            {
                return (bool)GetValue(UseSyncFrequencyRangeProperty);
            }
            set
            {
                SetValue(UseSyncFrequencyRangeProperty, value);
            }
        }

        // called when property changed
        public static void UseSyncFrequencyRangeProperty_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicPartial s = d as GraphicPartial;
            // Turning synchronization on hands SyncFrequencyRange itself to the axis.
            if(s.UseSyncFrequencyRange)
                s.frequencyXAxis.range = s.SyncFrequencyRange;
            else
            {
                // Turning synchronization off requires SyncFrequencyRange to be set, because Clone
                // is called on it. Assigning FrequencyRange runs its own callback, which already
                // sets the axis since the flag is now false. The next line then sets the axis
                // again regardless.
                s.FrequencyRange = s.SyncFrequencyRange.Clone();
                s.frequencyXAxis.range = s.FrequencyRange;
            }
        }

        /// <summary>
        /// Read by the frequency response and off-axis views, which map it to a fraction-of-octave
        /// number before building SmoothedTransfer objects.
        /// </summary>
        public static readonly DependencyProperty SmoothingProperty = DependencyProperty.Register(
            "Smoothing",
            typeof(GraphicSmoothing),
            typeof(GraphicPartial),
            new PropertyMetadata(GraphicSmoothing.None, SmoothingProperty_OnValueChanged));

        public GraphicSmoothing Smoothing
        {
            get
            {
                return (GraphicSmoothing)GetValue(SmoothingProperty);
            }
            set
            {
                SetValue(SmoothingProperty, value);
            }
        }

        // called when property changed
        public static void SmoothingProperty_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicPartial s = d as GraphicPartial;
            s.updateAllVisuals();
        }

        /// <summary>
        /// Read only by the off-axis view, where it chooses between the horizontal and the vertical
        /// off-axis response lists of each element.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation",
            typeof(GraphicOrientation),
            typeof(GraphicPartial),
            new PropertyMetadata(GraphicOrientation.Horizontal, OrientationProperty_OnValueChanged));

        public GraphicOrientation Orientation
        {
            get
            {
                return (GraphicOrientation)GetValue(OrientationProperty);
            }
            set
            {
                SetValue(OrientationProperty, value);
            }
        }

        // called when property changed
        public static void OrientationProperty_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicPartial s = d as GraphicPartial;
            s.updateAllVisuals();
        }

        /// <summary>
        /// Read only by the group delay view, where it controls the curve computed from the
        /// combined transfer of all displayed elements. It is on by default.
        /// </summary>
        public static readonly DependencyProperty ShowTotalGDProperty = DependencyProperty.Register(
            "ShowTotalGD",
            typeof(bool),
            typeof(GraphicPartial),
            new PropertyMetadata(true, ShowTotalGDProperty_OnValueChanged));

        public bool ShowTotalGD
        {
            get
            {
                return (bool)GetValue(ShowTotalGDProperty);
            }
            set
            {
                SetValue(ShowTotalGDProperty, value);
            }
        }

        // called when property changed
        public static void ShowTotalGDProperty_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicPartial s = d as GraphicPartial;
            s.updateAllVisuals();
        }

        /// <summary>
        /// Read only by the group delay view, where it controls one curve per displayed element,
        /// drawn in that element's output strip color.
        /// </summary>
        public static readonly DependencyProperty ShowIndividualGDProperty = DependencyProperty.Register(
            "ShowIndividualGD",
            typeof(bool),
            typeof(GraphicPartial),
            new PropertyMetadata(false, ShowIndividualGDProperty_OnValueChanged));

        public bool ShowIndividualGD
        {
            get
            {
                return (bool)GetValue(ShowIndividualGDProperty);
            }
            set
            {
                SetValue(ShowIndividualGDProperty, value);
            }
        }

        // called when property changed
        public static void ShowIndividualGDProperty_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicPartial s = d as GraphicPartial;
            s.updateAllVisuals();
        }

        /// <summary>
        /// Supplies the elements drawn by every view except the EQ view. Its callback keeps event
        /// subscriptions attached only to the current selection.
        /// </summary>
        public static readonly DependencyProperty outputSelectionProperty = DependencyProperty.Register(
            "outputSelection",
            typeof(OutputSelection),
            typeof(GraphicPartial),
            new PropertyMetadata(null, outputSelection_OnValueChanged));

        public OutputSelection outputSelection
        {
            get
            {
                return (OutputSelection)GetValue(outputSelectionProperty);
            }
            set
            {
                SetValue(outputSelectionProperty, value);
            }
        }

        // called when property changed
        public static void outputSelection_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Handlers are removed from the old selection before they are added to the new one.
            // This way a replaced selection no longer triggers redraws on this control. Both the
            // old and the new selection need a non-null matrixFilter.
            GraphicPartial s = d as GraphicPartial;
            OutputSelection old = e.OldValue as OutputSelection;
            OutputSelection _new = e.NewValue as OutputSelection;
            if (old != null)
            {
                old.PropertyChanged -= s.outputSelection_PropertyChanged;
                old.matrixFilter.OnIsDirty -= s.Filter_Changed;
            }
            if (_new != null)
            {
                _new.PropertyChanged += s.outputSelection_PropertyChanged;
                _new.matrixFilter.OnIsDirty += s.Filter_Changed;
            }
            s.updateAllVisuals();
        }

        /// <summary>
        /// Redraws after any property change on the selection, for example an element's display
        /// flag being toggled.
        /// </summary>
        private void outputSelection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            updateAllVisuals();
        }

        /// <summary>
        /// Redraws when the selection's matrixFilter raises OnIsDirty.
        /// </summary>
        private void Filter_Changed(object sender, EventArgs e)
        {
            updateAllVisuals();
        }

        /// <summary>
        /// Accepts an InputStrip, an OutputStrip or null. Only the strip's eq is kept, through the
        /// EqFilter setter, which moves the event subscriptions and redraws.
        /// </summary>
        public static readonly DependencyProperty StripFilterProperty = DependencyProperty.Register(
            "StripFilter",
            typeof(IFilter),
            typeof(GraphicPartial),
            new PropertyMetadata(null, StripFilter_OnValueChanged));

        public IFilter StripFilter
        {
            get
            {
                return (IFilter)GetValue(StripFilterProperty);
            }
            set
            {
                SetValue(StripFilterProperty, value);
            }
        }

        // called when property changed
        public static void StripFilter_OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicPartial s = d as GraphicPartial;
            // Any other IFilter type throws. In that case EqFilter keeps its previous value.
            if (e.NewValue is InputStrip)
                s.EqFilter = (e.NewValue as InputStrip).eq;
            else if (e.NewValue is OutputStrip)
                s.EqFilter = (e.NewValue as OutputStrip).eq;
            else if (e.NewValue == null)
                s.EqFilter = null;
            else
                throw new Exception("StripFilter of invalid type");
        }

        /// <summary>
        /// Builds the four axes with their initial and limit ranges, then applies the EQ view to
        /// match graphicType's default.
        /// </summary>
        public GraphicPartial() : base()
        {
            // The frequency axis starts at 20–20000 Hz and uses a log scale. Its limits run from
            // 10 Hz to 22050 Hz.
            Range freqRange = new Range { min = 20, max = 20000, limits = new RangeLimits { min = 10, max = 22050 } };
            frequencyXAxis = new FrequencyLogAxis(this, freqRange)
            {
                position = Axis.Position.Bottom,
                offset = 0,
                width = 25,
                textOffset = 5,
                displayGridLines = true,
                displayGridText = true,
                isMovable = true
            };

            // The magnitude range is given in decibels and converted with
            // AmplitudeMath.FromDecibels, so the axis holds linear values. It shows −25 to +25 dB,
            // and its limits are ±140 dB.
            Range ampliRange = new Range { min = 
                AmplitudeMath.FromDecibels(-25), max = 
                AmplitudeMath.FromDecibels(25), limits = new RangeLimits { 
                    min = 
                    AmplitudeMath.FromDecibels(-140), max = 
                    AmplitudeMath.FromDecibels(140) } };
            magnitudeYAxis = new AmplitudeLogAxis(this, ampliRange)
            {
                position = Axis.Position.Left,
                offset = 0,
                width = 40,
                textOffset = 5,
                displayGridLines = true,
                displayGridText = true,
                isMovable = true
            };

            // The phase axis is fixed at −180° to 180°. It is not movable and draws no grid lines,
            // so it only adds labels on the right-hand side.
            Range phaseRange = new Range { min = -180, max = 180, limits = new RangeLimits { min = -180, max = 180 } };
            phaseYAxis = new PhaseAxis(this, phaseRange)
            {
                position = Axis.Position.Right,
                offset = 0,
                width = 30,
                textOffset = 5,
                displayGridLines = false,
                displayGridText = true,
                isMovable = false
            };

            // The time axis starts at −1 to 10 ms. Its limits are ±50 ms.
            Range timeRange = new Range { min = -1, max = 10, limits = new RangeLimits { min = -50, max = 50 } };
            timeMsYAxis = new TimeMsAxis(this, timeRange)
            {
                position = Axis.Position.Left,
                offset = 0,
                width = 40,
                textOffset = 5,
                displayGridLines = true,
                displayGridText = true,
                isMovable = true
            };
            
            // Runs setEqConfig directly, because the graphicType callback does not fire for its
            // default value.
            setEqConfig();
        }

        /// <summary>
        /// ClearAxis runs first so that the axes of the previous view are dropped before the
        /// frequency and time axes are attached. This view has no phase axis, no smoothing and no
        /// tooltip.
        /// </summary>
        private void setGroupDelayConfig()
        {
            ClearAxis();

            AddAxis(frequencyXAxis);
            AddAxis(timeMsYAxis);

            handleXAxis = frequencyXAxis;
            handleYAxis = timeMsYAxis;

            zoomXAxis = frequencyXAxis;
            zoomYAxis = timeMsYAxis;

            displayOrientation = false;
            displaySmoothing = false;
            displayToolTip = false;
            toolTip = null;

            settings = innerSetGroupDelayConfig();
        }

        /// <summary>
        /// Draws the group delay of each displayed element and of their combination. Each delay is
        /// computed by GroupDelayTransfer from the phase of the underlying transfer.
        /// </summary>
        private void updateGroupDelayVisuals()
        {
            DrawAllAxis();

            var timePen = new System.Windows.Media.Pen(
                System.Windows.Media.Brushes.White,
                1.0);
            // A frozen pen can no longer be changed, which lets WPF use it without tracking
            // changes.
            timePen.Freeze();

            // Draws a white reference line at 0 ms on the time axis.
            DrawAxisLine(timeMsYAxis, 0, timePen);

            if (outputSelection != null)
            {
                // Stays null until a displayed element is found. Because of this, the total curve
                // is skipped when no element is displayed.
                ITransfer total = null;
                foreach (var element in outputSelection.items)
                {
                    if (element.display)
                    {
                        // Pairs the element's filter with its measured on-axis response. The same
                        // value feeds both the individual curve and the total.
                        ITransfer cur = new FilterElementTransfer(element.matrixElementFilter, element.onAxisFrequencyResponse);
                        if (ShowIndividualGD)
                        {
                            var gd = new GroupDelayTransfer(cur);
                            // Null is passed where the other views pass the phase axis, so only
                            // the delay curve is drawn.
                            DrawComplexFunction(frequencyXAxis, timeMsYAxis, null, gd, true, element.matrixElementFilter.outputStrip.color, 2, false, false, Colors.Black, 1);
                        }

                        // The total is built as a left-nested chain. For displayed elements a, b
                        // and c it becomes CombinedTransfer(CombinedTransfer(a, b), c).
                        if (total == null)
                            total = cur;
                        else
                            total = new CombinedTransfer(total, cur);
                    }
                }

                if (ShowTotalGD && total != null)
                {
                    var tmp = new GroupDelayTransfer(total);
                    DrawComplexFunction(frequencyXAxis, timeMsYAxis, null, tmp, true, Colors.White, 2, false, false, Colors.White, 1);
                }
            }
        }
 
        /// <summary>
        /// The group delay, frequency response, off-axis and transfer function views have no
        /// handles. Their HoverHandles methods do nothing and their CatchHandle methods return null.
        /// </summary>
        private void GDHoverHandles(double x, double y)
        {

        }

        // hover is on intersection with graphic
        private IHandle GDCatchHandle(double x, double y)
        {
            return null;
        }

        #region Contextmenu builder
        /// <summary>
        /// Each menu item binds IsChecked to a dependency property of this control.
        /// MenuItem.IsChecked binds two-way by default, so checking an item writes the property
        /// back, and its callback redraws.
        /// </summary>
        private ContextMenu innerSetGroupDelayConfig()
        {
            ContextMenu retval = new ContextMenu();

            MenuItem item1 = new MenuItem();
            item1.Header = "Show total";
            item1.IsCheckable = true;
            retval.Items.Add(item1);
            var b = new System.Windows.Data.Binding("ShowTotalGD");
            b.Source = this;
            item1.SetBinding(MenuItem.IsCheckedProperty, b);

            item1 = new MenuItem();
            item1.Header = "Show individuals";
            item1.IsCheckable = true;
            retval.Items.Add(item1);
            b = new System.Windows.Data.Binding("ShowIndividualGD");
            b.Source = this;
            item1.SetBinding(MenuItem.IsCheckedProperty, b);

            retval.Items.Add(new Separator());

            item1 = new MenuItem();
            item1.Header = "Synchronize frequency axis";
            item1.IsCheckable = true;
            retval.Items.Add(item1);
            b = new System.Windows.Data.Binding("UseSyncFrequencyRange");
            b.Source = this;
            item1.SetBinding(MenuItem.IsCheckedProperty, b);

            return retval;
        }
        #endregion

        /// <summary>
        /// Attaches the same axes as the EQ view, but without the tooltip or any handle behavior.
        /// </summary>
        private void setTransferFunctionConfig()
        {
            ClearAxis();

            AddAxis(frequencyXAxis);
            AddAxis(magnitudeYAxis);
            AddAxis(phaseYAxis);

            handleXAxis = frequencyXAxis;
            handleYAxis = magnitudeYAxis;

            zoomXAxis = frequencyXAxis;
            zoomYAxis = magnitudeYAxis;

            displayOrientation = false;
            displaySmoothing = false;
            displayToolTip = false;
            toolTip = null;

            settings = innerSetTransferFunctionConfig();
        }

        /// <summary>
        /// Unlike the frequency response view, each curve here is the element's matrixElementFilter
        /// alone, without its measured response. No total curve is drawn.
        /// </summary>
        private void updateTransferFunctionVisuals()
        {
            DrawAllAxis();

            if (outputSelection != null)
            {
                foreach (var element in outputSelection.items)
                {
                    if (element.display)
                    {
                        Color color = element.matrixElementFilter.outputStrip.color;
                        // Skips the call entirely when neither flag is set, rather than drawing
                        // with both flags false.
                        if (ShowIndividualMagnitudes || ShowIndividualPhases)
                        {
                            DrawComplexFunction(
                                frequencyXAxis,
                                magnitudeYAxis,
                                phaseYAxis,
                                element.matrixElementFilter,
                                ShowIndividualMagnitudes,
                                color,
                                2.0f,
                                false,
                                ShowIndividualPhases,
                                color,
                                1.0f);
                        }
                    }
                }
            }
        }

        private void TFHoverHandles(double x, double y)
        {
        }

        // hover is on intersection with graphic
        private IHandle TFCatchHandle(double x, double y)
        {
            return null;
        }

        #region Contextmenu builder
        /// <summary>
        /// Offers only the phase toggle and frequency synchronization. ShowIndividualMagnitudes,
        /// which this view also reads, keeps whatever value it was given elsewhere.
        /// </summary>
        private ContextMenu innerSetTransferFunctionConfig()
        {
            ContextMenu retval = new ContextMenu();

            MenuItem item1 = new MenuItem();
            item1.Header = "Show phases";
            item1.IsCheckable = true;
            retval.Items.Add(item1);
            var b = new System.Windows.Data.Binding("ShowIndividualPhases");
            b.Source = this;
            item1.SetBinding(MenuItem.IsCheckedProperty, b);

            retval.Items.Add(new Separator());

            item1 = new MenuItem();
            item1.Header = "Synchronize frequency axis";
            item1.IsCheckable = true;
            retval.Items.Add(item1);
            b = new System.Windows.Data.Binding("UseSyncFrequencyRange");
            b.Source = this;
            item1.SetBinding(MenuItem.IsCheckedProperty, b);

            return retval;
        }
        #endregion

        /// <summary>
        /// Subscribed by the EqFilter setter and removed when the filter is replaced.
        /// </summary>
        private void EqFilter_OnIsDirty(object sender, EventArgs e)
        {
            updateAllVisuals();
        }

        /// <summary>
        /// The only view with a tooltip. The tooltip text describes the keyboard modifiers used
        /// when dragging a handle.
        /// </summary>
        private void setEqConfig()
        {
            ClearAxis();

            AddAxis(frequencyXAxis);
            AddAxis(magnitudeYAxis);
            AddAxis(phaseYAxis);

            handleXAxis = frequencyXAxis;
            handleYAxis = magnitudeYAxis;

            zoomXAxis = frequencyXAxis;
            zoomYAxis = magnitudeYAxis;

            displayOrientation = false;
            displaySmoothing = false;
            displayToolTip = true;
            toolTip = new System.Windows.Controls.ToolTip();
            var text1 = new TextBlock()
            {
                Text = "When moving a handle, hold down the control key to adjust the filter's Q.",
                MaxWidth = 300,
                TextWrapping = TextWrapping.Wrap,
                Padding = new Thickness(5)

            };
            var text2 = new TextBlock()
            {
                Text = "Hold down the shift key to display the cursor position.",
                MaxWidth = 300,
                TextWrapping = TextWrapping.Wrap,
                Padding = new Thickness(5)

            };
            var sp = new StackPanel()
            {
                Margin = new Thickness(0),
            };
            sp.Orientation = System.Windows.Controls.Orientation.Vertical;
            sp.Children.Add(text1);
            sp.Children.Add(new Separator());
            sp.Children.Add(text2);
            // The tooltip's content is a vertical stack of two wrapped texts with a separator
            // between them.
            toolTip.Content = sp;

            settings = innerSetEqConfig();
        }

        /// <summary>
        /// Draws in layers, with later calls on top. First come the selected filter and the hovered
        /// filter, then the axes, then every enabled filter, then the orange total, and finally the
        /// handles.
        /// </summary>
        private void updateEqVisuals()
        {
            IIRFilter currentFilter = null;
            if (EqFilter != null && iirFiltersDefaultView != null)
            {
                // The default view's current item is cast directly to IIRFilter. This requires
                // every item of iirFilters to be an IIRFilter.
                currentFilter = (IIRFilter)iirFiltersDefaultView.CurrentItem;
            }
            if (currentFilter != null && currentFilter.isEnabled)
            {
                // The selected filter is drawn with a 2.0 width and the flag after the width set
                // to true. The individual filters later in this method pass that flag as false.
                DrawComplexFunction(
                    frequencyXAxis,
                    magnitudeYAxis,
                    phaseYAxis,
                    currentFilter,
                    true,
                    currentFilter.color,
                    2.0f,
                    true,
                    false,
                    Colors.White,
                    1.0f);
            }
            if(hoverHandle != null && hoverHandle.isEnabled)
            {
                // The hovered filter gets the same treatment as the selected one, but with a 1.0
                // width.
                DrawComplexFunction(
                    frequencyXAxis,
                    magnitudeYAxis,
                    phaseYAxis,
                    hoverHandle,
                    true,
                    hoverHandle.color,
                    1.0f,
                    true,
                    false,
                    Colors.White,
                    1.0f);
            }

            // Axes are drawn after the two highlighted curves above, so grid lines and labels lie
            // over them.
            DrawAllAxis();

            if(EqFilter != null)
            {
                foreach (var filter in EqFilter.iirFilters)
                {
                    if (filter.isEnabled)
                    {
                        var color = filter.color;
                        // Each enabled filter is drawn in its own color. Disabled filters are
                        // neither drawn nor hit-tested.
                        DrawComplexFunction(
                            frequencyXAxis,
                            magnitudeYAxis,
                            phaseYAxis,
                            filter,
                            true,
                            color,
                            1.0f,
                            false,
                            ShowEqIndividualPhases,
                            color,
                            1);
                    }
                }
                // The whole EQ is drawn as one orange curve, regardless of whether any of its
                // filters are enabled.
                DrawComplexFunction(
                    frequencyXAxis,
                    magnitudeYAxis,
                    phaseYAxis,
                    EqFilter,
                    true,
                    Colors.Orange,
                    2.0f,
                    false,
                    ShowEqTotalPhase,
                    Colors.Orange,
                    1);

                // Display other handles first...
                foreach (var filter in EqFilter.iirFilters)
                {
                    // Filters drawn in the later passes are skipped here, so that no handle is
                    // drawn twice.
                    if(filter != currentFilter && filter != hoverHandle)
                        DrawHandle(filter, frequencyXAxis, magnitudeYAxis, false);
                }
                // Then hoverHandle (draw handle shadow above the other filters shadows and below currentFilter
                foreach (var filter in EqFilter.iirFilters)
                {
                    if (filter == hoverHandle)
                        DrawHandle(filter, frequencyXAxis, magnitudeYAxis, false);
                }
                // finally display currentFilter
                foreach (var filter in EqFilter.iirFilters)
                {
                    // The last argument true marks the selected filter's handle; every other
                    // handle passes false.
                    if (filter == currentFilter)
                        DrawHandle(filter, frequencyXAxis, magnitudeYAxis, true);
                }
            }
        }

        /// <summary>
        /// Updates hoverHandle from the cursor position and redraws only when it changes, so mouse
        /// movement over the same spot causes no redraw.
        /// </summary>
        private void EqHoverHandles(double x, double y)
        {
            if (EqFilter != null)
            {
                var selected = GetHoveredItem(x, y) as IIRFilter;
                IIRFilter current = iirFiltersDefaultView.CurrentItem as IIRFilter;
                // Example: if the pointer is over the selected filter, hoverHandle becomes null,
                // because the selected filter already has its own highlight.
                if (selected != hoverHandle)
                {
                    if (selected != current)
                    {
                        hoverHandle = selected;
                    }
                    else
                    {
                        hoverHandle = null;
                    }
                    updateAllVisuals();
                }
            }
        }

        // hover is on intersection with graphic
        private IHandle EqCatchHandle(double x, double y)
        {
            // Clicking a handle makes it the current item of the shared default view, which raises
            // CurrentChanged and therefore a redraw. A miss passes null, which leaves the view
            // with no current item.
            IHandle retval = GetHoveredItem(x, y);
            if (iirFiltersDefaultView != null)
                iirFiltersDefaultView.MoveCurrentTo(retval);
            return retval;
        }

        /// <summary>
        /// Hit-tests handles in screen coordinates. Each filter's handle position is converted
        /// through the handle axes, and the pointer is passed to Contains as an offset from that
        /// point. Returns null when EqFilter is null or nothing is hit.
        /// </summary>
        private IHandle GetHoveredItem(double x, double y)
        {
            if (EqFilter != null)
            {
                if (iirFiltersDefaultView != null)
                {
                    IIRFilter current = iirFiltersDefaultView.CurrentItem as IIRFilter;
                    if (current != null)
                        if (current.isEnabled)
                        {
                            // The selected filter is tested first and with true as the second
                            // argument to Contains. It is therefore caught before any filter drawn
                            // beneath it.
                            double cx = handleXAxis.convertAxisToScreen(current.handleFrequency);
                            double cy = handleYAxis.convertAxisToScreen(current.handleAmplitude);
                            Point p = new Point(x - cx, y - cy);
                            if (current.Contains(p, true))
                            {
                                return current;
                            }
                        }
                }
                // inverted for loop because last filter should be prefered in 
                // case where   filter[i] handle shadow intersect filter[i+1] handle
                for (int i = EqFilter.iirFilters.Count - 1; i >= 0; i--)
                {
                    IIRFilter filter = EqFilter.iirFilters[i];
                    if (filter.isEnabled)
                    {
                        double cx = handleXAxis.convertAxisToScreen(filter.handleFrequency);
                        double cy = handleYAxis.convertAxisToScreen(filter.handleAmplitude);
                        Point p = new Point(x - cx, y - cy);
                        if (filter.Contains(p, false))
                        {
                            return filter;
                        }
                    }
                }
            }
            return null;
        }

        #region Contextmenu builder
        /// <summary>
        /// Offers the total and individual phase toggles, then frequency synchronization.
        /// </summary>
        private ContextMenu innerSetEqConfig()
        {
            ContextMenu retval = new ContextMenu();

            MenuItem item1 = new MenuItem();
            item1.Header = "Show total phase";
            item1.IsCheckable = true;
            retval.Items.Add(item1);
            var b = new System.Windows.Data.Binding("ShowEqTotalPhase");
            b.Source = this;
            item1.SetBinding(MenuItem.IsCheckedProperty, b);

            item1 = new MenuItem();
            item1.Header = "Show individual phases";
            item1.IsCheckable = true;
            retval.Items.Add(item1);
            b = new System.Windows.Data.Binding("ShowEqIndividualPhases");
            b.Source = this;
            item1.SetBinding(MenuItem.IsCheckedProperty, b);

            retval.Items.Add(new Separator());

            item1 = new MenuItem();
            item1.Header = "Synchronize frequency axis";
            item1.IsCheckable = true;
            retval.Items.Add(item1);
            b = new System.Windows.Data.Binding("UseSyncFrequencyRange");
            b.Source = this;
            item1.SetBinding(MenuItem.IsCheckedProperty, b);

            return retval;
        }
        #endregion

        /// <summary>
        /// Same axes as the EQ view, but the smoothing option is shown and there are no handles or
        /// tooltip.
        /// </summary>
        private void setAmplitudeFrequencyResponseConfig()
        {
            ClearAxis();

            AddAxis(frequencyXAxis);
            AddAxis(magnitudeYAxis);
            AddAxis(phaseYAxis);

            handleXAxis = frequencyXAxis;
            handleYAxis = magnitudeYAxis;

            zoomXAxis = frequencyXAxis;
            zoomYAxis = magnitudeYAxis;

            displayOrientation = false;
            displaySmoothing = true;
            displayToolTip = false;
            toolTip = null;

            settings = innerSetFrequencyResponseConfig();
        }

        /// <summary>
        /// Draws each displayed element's filter combined with its measured on-axis response,
        /// optionally smoothed. The summed response of all displayed elements is drawn in white.
        /// </summary>
        private void updateAmplitudeFrequencyResponseVisuals()
        {
            DrawAllAxis();

            ITransfer matrixFilter = null;
            if (outputSelection != null)
            {
                int smoothing = 0;
                // Maps the enum to the denominator of the octave fraction. For example, One12
                // gives 12. Any value not listed leaves 0, the same as None.
                switch (Smoothing)
                {
                    case GraphicSmoothing.None:
                        smoothing = 0;
                        break;
                    case GraphicSmoothing.One24:
                        smoothing = 24;
                        break;
                    case GraphicSmoothing.One12:
                        smoothing = 12;
                        break;
                    case GraphicSmoothing.One6:
                        smoothing = 6;
                        break;
                    case GraphicSmoothing.One3:
                        smoothing = 3;
                        break;
                    case GraphicSmoothing.One1:
                        smoothing = 1;
                        break;
                }
                foreach (var element in outputSelection.items)
                {
                    if (element.display)
                    {
                        ITransfer cur = new FilterElementTransfer(element.matrixElementFilter, element.onAxisFrequencyResponse);
                        if (ShowIndividualMagnitudes || ShowIndividualPhases)
                        {
                            // Smoothing wraps only the drawn copy. The unsmoothed cur is what goes
                            // into the sum.
                            var net = new SmoothedTransfer(cur) { smoothing = smoothing };
                            Color color = element.matrixElementFilter.outputStrip.color;
                            DrawComplexFunction(
                                frequencyXAxis,
                                magnitudeYAxis,
                                phaseYAxis,
                                net,
                                ShowIndividualMagnitudes,
                                color,
                                2.0f,
                                false,
                                ShowIndividualPhases,
                                color,
                                1.0f);
                        }

                        // Same left-nested chaining as the group delay view. The sum is made from
                        // raw transfers and smoothed once, at 1122.
                        if (matrixFilter == null)
                            matrixFilter = cur;
                        else
                            matrixFilter = new CombinedTransfer(matrixFilter, cur);
                    }
                }

                // A null matrixFilter means no element is displayed, and nothing more is drawn.
                if (matrixFilter != null)
                {
                    var net = new SmoothedTransfer(matrixFilter) { smoothing = smoothing };
                    if (ShowTotalMagnitude || ShowTotalPhase)
                    {
                        DrawComplexFunction(
                            frequencyXAxis,
                            magnitudeYAxis,
                            phaseYAxis,
                            net,
                            ShowTotalMagnitude,
                            Colors.White,
                            2.0f,
                            false,
                            ShowTotalPhase,
                            Colors.White,
                            1.0f);
                    }
                }
            }
        }

        private void FRHoverHandles(double x, double y)
        {
        }

        // hover is on intersection with graphic
        private IHandle FRCatchHandle(double x, double y)
        {
            return null;
        }

        #region Contextmenu builder
        /// <summary>
        /// Groups the total toggles, then the individual toggles, then frequency synchronization,
        /// with a separator between each group.
        /// </summary>
        private ContextMenu innerSetFrequencyResponseConfig()
        {
            ContextMenu retval = new ContextMenu();

            MenuItem item1 = new MenuItem();
            item1.Header = "Show total magnitude";
            item1.IsCheckable = true;
            retval.Items.Add(item1);
            var b = new System.Windows.Data.Binding("ShowTotalMagnitude");
            b.Source = this;
            item1.SetBinding(MenuItem.IsCheckedProperty, b);

            item1 = new MenuItem();
            item1.Header = "Show total phase";
            item1.IsCheckable = true;
            retval.Items.Add(item1);
            b = new System.Windows.Data.Binding("ShowTotalPhase");
            b.Source = this;
            item1.SetBinding(MenuItem.IsCheckedProperty, b);

            retval.Items.Add(new Separator());

            item1 = new MenuItem();
            item1.Header = "Show individual magnitudes";
            item1.IsCheckable = true;
            retval.Items.Add(item1);
            b = new System.Windows.Data.Binding("ShowIndividualMagnitudes");
            b.Source = this;
            item1.SetBinding(MenuItem.IsCheckedProperty, b);

            item1 = new MenuItem();
            item1.Header = "Show individual phases";
            item1.IsCheckable = true;
            retval.Items.Add(item1);
            b = new System.Windows.Data.Binding("ShowIndividualPhases");
            b.Source = this;
            item1.SetBinding(MenuItem.IsCheckedProperty, b);

            retval.Items.Add(new Separator());

            item1 = new MenuItem();
            item1.Header = "Synchronize frequency axis";
            item1.IsCheckable = true;
            retval.Items.Add(item1);
            b = new System.Windows.Data.Binding("UseSyncFrequencyRange");
            b.Source = this;
            item1.SetBinding(MenuItem.IsCheckedProperty, b);

            return retval;
        }
        #endregion

        /// <summary>
        /// The only view that shows the orientation option. It also shows smoothing.
        /// </summary>
        private void setOffAxisResponseConfig()
        {
            ClearAxis();

            AddAxis(frequencyXAxis);
            AddAxis(magnitudeYAxis);
            AddAxis(phaseYAxis);

            handleXAxis = frequencyXAxis;
            handleYAxis = magnitudeYAxis;

            zoomXAxis = frequencyXAxis;
            zoomYAxis = magnitudeYAxis;

            displayOrientation = true;
            displaySmoothing = true;
            displayToolTip = false;
            toolTip = null;

            settings = innerSetOffAxisConfig();
        }

        /// <summary>
        /// For each selected angle of the first displayed element, sums that angle's response
        /// across all displayed elements and draws one curve per angle. The curves are colored in
        /// turn from a ColorGenerator, so a curve's color depends on its position in the drawing
        /// order.
        /// </summary>
        private void updateOffAxisVisuals()
        {
            DrawAllAxis();

            ColorGenerator cg = new ColorGenerator(52.8);

            int smoothing = 0;
            switch(Smoothing)
            {
                case GraphicSmoothing.None:
                    smoothing = 0;
                    break;
                case GraphicSmoothing.One24:
                    smoothing = 24;
                    break;
                case GraphicSmoothing.One12:
                    smoothing = 12;
                    break;
                case GraphicSmoothing.One6:
                    smoothing = 6;
                    break;
                case GraphicSmoothing.One3:
                    smoothing = 3;
                    break;
                case GraphicSmoothing.One1:
                    smoothing = 1;
                    break;
            }

            if (outputSelection != null)
            {
                // Finds the first displayed element. Its angle list decides which angles can be
                // drawn, and elements before it are not displayed by construction.
                int i=0;
                for(;i<outputSelection.items.Count;i++)
                {
                    if (outputSelection.items[i].display)
                        break;
                }
                // When no element is displayed, i equals Count and nothing is drawn beyond the
                // axes.
                if(i < outputSelection.items.Count)
                {
                    // One CachedTransfer is made per item, displayed or not, so that transfer[k]
                    // lines up with outputSelection.items[k]. The cached filter of an element is
                    // then reused across every angle.
                    ITransfer[] transfer = new ITransfer[outputSelection.items.Count];
                    for (int k = 0; k < outputSelection.items.Count; k++)
                    {
                        transfer[k] = new CachedTransfer(outputSelection.items[k].matrixElementFilter);
                    }

                    var element = outputSelection.items[i];

                    TrulyObservableCollection<OutputSelectionElement.AngleFrequencyLine> lines;

                    if (Orientation == GraphicOrientation.Horizontal)
                    {
                        lines = element.horizOffAxisFrequencyResponses;
                    }
                    else
                    {
                        lines = element.verticalOffAxisFrequencyResponses;
                    }
                    foreach (var line in lines)
                    {
                        if(line.select)
                        {
                            decimal angle = line.angle;
                            // Combines the first element's cached filter with the measured
                            // response file for this angle.
                            ITransfer curTransfer = new FilterElementTransfer(transfer[i], line.frequencyResponseFile);

                            bool hasAll = true;
                            // Only elements after i are searched, since none before it is
                            // displayed.
                            for (int j = i + 1; j < outputSelection.items.Count; j++)
                            {
                                var otherElement = outputSelection.items[j];
                                if (otherElement.display)
                                {
                                    bool found = false;

                                    TrulyObservableCollection<OutputSelectionElement.AngleFrequencyLine> otherLines;
                                    if (Orientation == GraphicOrientation.Horizontal)
                                    {
                                        otherLines = otherElement.horizOffAxisFrequencyResponses;
                                    }
                                    else
                                    {
                                        otherLines = otherElement.verticalOffAxisFrequencyResponses;
                                    }
                                    foreach (var ottherLine in otherLines)
                                    {
                                        if (ottherLine.select)
                                        {
                                            decimal otherAngle = ottherLine.angle;
                                            // Angles are compared as decimals, so they must match
                                            // exactly. For example, 30 and 30.0 are equal as
                                            // decimals, but 30 and 30.5 are not.
                                            if (otherAngle == angle)
                                            {
                                                ITransfer otherTransfer = new FilterElementTransfer(transfer[j], ottherLine.frequencyResponseFile);
                                                curTransfer = new CombinedTransfer(curTransfer, otherTransfer);
                                                found = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (!found)
                                    {
                                        // No response at this angle to sum for this element,
                                        // so nothing is displayed for this angle
                                        hasAll = false;
                                        break;
                                    }
                                }

                            }
                            // Example: if element 0 selects 0° and 30°, and the displayed element
                            // 2 selects only 0°, then only the 0° sum is drawn.
                            if (hasAll)
                            {
                                // The color is taken only for a drawn angle, so skipped angles do
                                // not use up a hue.
                                Color color = cg.NextHue(157.2);
                                var net = new SmoothedTransfer(curTransfer) { smoothing = smoothing };
                                DrawComplexFunction(
                                    frequencyXAxis,
                                    magnitudeYAxis,
                                    phaseYAxis,
                                    net,
                                    true,
                                    color,
                                    1.0f,
                                    false,
                                    false,
                                    Colors.White,
                                    1.0f);
                            }
                        }
                    }
                
                }
            }
        }

        private void OffHoverHandles(double x, double y)
        {

        }

        // hover is on intersection with graphic
        private IHandle OffCatchHandle(double x, double y)
        {
            return null;
        }

        #region Contextmenu builder
        /// <summary>
        /// Offers only frequency synchronization. Orientation and smoothing are shown through
        /// displayOrientation and displaySmoothing rather than through this menu.
        /// </summary>
        private ContextMenu innerSetOffAxisConfig()
        {
            ContextMenu retval = new ContextMenu();

            MenuItem item1 = new MenuItem();
            item1.Header = "Synchronize frequency axis";
            item1.IsCheckable = true;
            retval.Items.Add(item1);
            var b = new System.Windows.Data.Binding("UseSyncFrequencyRange");
            b.Source = this;
            item1.SetBinding(MenuItem.IsCheckedProperty, b);

            return retval;
        }
        #endregion


        #region settings property
        /// <summary>
        /// The context menu of the current view, replaced by each set*Config. It raises
        /// PropertyChanged with the name "settings".
        /// </summary>
        public ContextMenu settings
        {
            get { return contextMenu; }
            set { SetField(ref contextMenu, value, "settings"); }
        }
        #endregion

        #region displayOrientation property
        /// <summary>
        /// Set to true only by the off-axis configuration.
        /// </summary>
        public bool displayOrientation
        {
            get { return _displayOrientation; }
            set { SetField(ref _displayOrientation, value, "displayOrientation"); }
        }
        #endregion

        #region displaySmoothing property
        /// <summary>
        /// Set to true by the frequency response and off-axis configurations.
        /// </summary>
        public bool displaySmoothing
        {
            get { return _displaySmoothing; }
            set { SetField(ref _displaySmoothing, value, "displaySmoothing"); }
        }
        #endregion

        #region displayToolTip property
        /// <summary>
        /// Set to true only by the EQ configuration, together with toolTip.
        /// </summary>
        public bool displayToolTip
        {
            get { return _displayToolTip; }
            set { SetField(ref _displayToolTip, value, "displayToolTip"); }
        }
        #endregion

        #region toolTip property
        /// <summary>
        /// Null in every view except the EQ view.
        /// </summary>
        public ToolTip toolTip
        {
            get { return _toolTip; }
            set { SetField(ref _toolTip, value, "toolTip"); }
        }
        #endregion

        #region iirFilters property
        /// <summary>
        /// The default view of the current EQ's iirFilters. Its current item is the selected filter
        /// used for drawing and hit-testing.
        /// </summary>
        CollectionView iirFiltersDefaultView;
        /// <summary>
        /// Moves the OnIsDirty and CurrentChanged subscriptions from the old EQ to the new one,
        /// then redraws. The old handlers are removed before the view reference is dropped, so that
        /// CurrentChanged can still be detached.
        /// </summary>
        private EqFilter EqFilter
        {
            get { return _eqFilter; }
            set
            {
                if (_eqFilter != null)
                {
                    _eqFilter.OnIsDirty -= EqFilter_OnIsDirty;
                    iirFiltersDefaultView.CurrentChanged -= iirFiltersDefaultView_CurrentChanged;
                    iirFiltersDefaultView = null;
                }
                _eqFilter = value;
                if (_eqFilter != null)
                {
                    _eqFilter.OnIsDirty += EqFilter_OnIsDirty;
                    // CollectionViewSource.GetDefaultView returns the same view for the same
                    // collection. The current item is therefore shared with any other control
                    // bound to iirFilters.
                    iirFiltersDefaultView = (CollectionView)CollectionViewSource.GetDefaultView(_eqFilter.iirFilters);
                    iirFiltersDefaultView.CurrentChanged += iirFiltersDefaultView_CurrentChanged;
                }
                updateAllVisuals();
            }
        }

        /// <summary>
        /// Redraws whenever the selected filter changes, whether the change comes from this
        /// control's clicks or from elsewhere.
        /// </summary>
        private void iirFiltersDefaultView_CurrentChanged(object sender, EventArgs e)
        {
            updateAllVisuals();
        }

        #endregion

        private PhaseAxis phaseYAxis;
        private FrequencyLogAxis frequencyXAxis;
        private AmplitudeLogAxis magnitudeYAxis;
        private Axis timeMsYAxis;
        private EqFilter _eqFilter = null;
        /// <summary>
        /// The filter under the pointer in the EQ view. It is kept null while the pointer is over
        /// the selected filter.
        /// </summary>
        private IIRFilter hoverHandle = null;
        #region _displayOrientation property
        private bool _displayOrientation=false;

        #endregion

        #region _displaySmoothing property
        private bool _displaySmoothing = false;

        #endregion

        #region _displayToolTip property
        private bool _displayToolTip=false;

        #endregion

        #region _toolTip field
        private ToolTip _toolTip;
        #endregion
        #region _contextMenu field
        private ContextMenu contextMenu;
        #endregion

        /// <summary>
        /// Draws the current view. A graphicType outside the five cases draws nothing here, unlike
        /// HoverHandles and CatchHandle, which throw.
        /// </summary>
        public override void Paint()
        {
            switch (graphicType)
            {
                case GraphicType.Eq:
                    updateEqVisuals();
                    break;
                case GraphicType.FrequencyResponse:
                    updateAmplitudeFrequencyResponseVisuals();
                    break;
                case GraphicType.GroupDelay:
                    updateGroupDelayVisuals();
                    break;
                case GraphicType.OffAxisResponse:
                    updateOffAxisVisuals();
                    break;
                case GraphicType.TransferFunction:
                    updateTransferFunctionVisuals();
                    break;

            }
        }

        /// <summary>
        /// Dispatches to the *HoverHandles methods; only the EQ view acts on them.
        /// </summary>
        public override void HoverHandles(double x, double y)
        {
            switch (graphicType)
            {
                case GraphicType.Eq:
                    EqHoverHandles(x, y);
                    break;
                case GraphicType.FrequencyResponse:
                    FRHoverHandles(x, y);
                    break;
                case GraphicType.GroupDelay:
                    GDHoverHandles(x, y);
                    break;
                case GraphicType.OffAxisResponse:
                    OffHoverHandles(x, y);
                    break;
                case GraphicType.TransferFunction:
                    TFHoverHandles(x, y);
                    break;
                default:
                    throw new Exception();
            }

        }

        /// <summary>
        /// Only the EQ view can return a handle. Its catch method also changes the selected filter.
        /// </summary>
        public override IHandle CatchHandle(double x, double y)
        {
            switch (graphicType)
            {
                case GraphicType.Eq:
                    return EqCatchHandle(x, y);
                case GraphicType.FrequencyResponse:
                    return FRCatchHandle(x, y);
                case GraphicType.GroupDelay:
                    return GDCatchHandle(x, y);
                case GraphicType.OffAxisResponse:
                    return OffCatchHandle(x, y);
                case GraphicType.TransferFunction:
                    return TFCatchHandle(x, y);
                default:
                    throw new Exception();
            }

        }

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Declared with new, so it hides a PropertyChanged member of the base class. Handlers
        /// attached through a GraphicPartial reference receive this event, which SetField raises.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigns the field and raises PropertyChanged only when the value differs under the
        /// default equality comparer. It returns whether a change happened.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }
        #endregion

        /// <summary>
        /// Turns the phase of an inner transfer into group delay in milliseconds. The delay is
        /// stored in the amplitude of each result, and the phase of each result is left unset.
        /// </summary>
        private sealed class GroupDelayTransfer : ITransfer
        {
            public GroupDelayTransfer(ITransfer innerTransfer)
            {
                this.innerTransfer = innerTransfer;
            }

            private ITransfer innerTransfer;
            public void getTransfertFunction(double[] frequencies, out PolarComplex[] transfer)
            {
                PolarComplex[] tmpTransfert;
                // The inner transfer is evaluated once, at the same frequencies. Phases are in
                // degrees and frequencies in hertz.
                innerTransfer.getTransfertFunction(frequencies, out tmpTransfert);
                int count = frequencies.Length;
                transfer = new PolarComplex[count];
                if (count >= 2)
                {
                    for (int i = 0; i < count - 1; i++)
                    {
                        // Example: a phase that falls by 36° between 1000 Hz and 1100 Hz gives -36
                        // / 100 × -1000 / 360 = 1 ms. Two equal consecutive frequencies divide by
                        // zero and give infinity or NaN. A step past ±180° is a wrap of the phase,
                        // so it is brought back within ±180°.
                        double tmp1 = tmpTransfert[i + 1].phase - tmpTransfert[i].phase;
                        // Example: a step of +350° becomes 350 − 360 = −10°. A step of −200°
                        // becomes −200 + 360 = 160°.
                        tmp1 -= 360.0 * Math.Round(tmp1 / 360.0);
                        double tmp2 = frequencies[i + 1] - frequencies[i];
                        // The factor −1000 / 360 turns degrees per hertz into milliseconds of
                        // delay. A falling phase therefore gives a positive delay.
                        transfer[i].amplitude = tmp1 / tmp2 * -1000.0 / 360.0;
                    }
                    // n frequencies give only n − 1 differences, so the last point repeats the one
                    // before it. An empty frequency array yields an empty result.
                    transfer[count - 1].amplitude = transfer[count - 2].amplitude;
                }
                else if (count == 1)
                {
                    // A single frequency has no neighbor to difference against, so its delay is
                    // set to 0.
                    transfer[0].amplitude = 0;
                }
            }
        }
    }
}
