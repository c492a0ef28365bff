/*
 * Holds the persisted display settings of one graph view and turns every settings change into a
 * single OnIsDirty event. Range keeps a min/max pair ordered and clamped to an optional
 * RangeLimits, and RangeLimits keeps its own pair ordered. Each nested object reports changes
 * upward through PropertyChanged: limits to their Range, and ranges to the element, whose handlers
 * raise OnIsDirty. TimeMsAxis maps values between a time range and screen pixels, and draws
 * integer ticks for that range. Members marked XmlIgnore are runtime links and are left out of XML
 * serialization.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Fenvitro.Briverel.Models;
using Numerics;

namespace Fenvitro.Briverel.Graphics
{
    [Serializable]
    public class GraphicVMElement : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults are applied through the property setters, so each Range is built by its own min
        /// and max setters, and those setters already apply the ordering rules.
        /// </summary>
        public GraphicVMElement()
        {
            type = GraphicType.FrequencyResponse;
            // Initializer order matters: Range.max starts at 0, so setting min = 20 first pushes
            // max up to 20 through checkMaxProperty, and max = 20000 then overwrites it.
            frequencyRange = new Range() {min = 20, max = 20000,limits = null};
            // The limits are assigned after min and max, and assigning limits does not re-clamp,
            // so the starting amplitudes are not checked against them here; only a later change to
            // a limit value clamps them.
            amplitudeRange = new Range() {min = AmplitudeMath.FromDecibels(-25.0), max = AmplitudeMath.FromDecibels(25.0),limits=new RangeLimits() { min = AmplitudeMath.FromDecibels(-140.0), max = AmplitudeMath.FromDecibels(140.0)}};
            timeMsRange = new Range() {min = -2, max = 10, limits = new RangeLimits() { min = -50, max = 50 } };
            useSyncFrequencyRange = true;

            showEqTotalPhase = false;
            showEqIndividualPhases = false;
            showTotalMagnitude = true;
            showTotalPhase = false;
            showIndividualMagnitudes = true;
            showIndividualPhases = false;

            graphicOrientation = GraphicOrientation.Horizontal;
            graphicSmoothing = GraphicSmoothing.None;

            showTotalGD = true;
            showIndividualGD = false;
        }

        private GraphicType _type;
        /// <summary>
        /// OnIsDirty is raised on every assignment, even when SetField finds the value unchanged
        /// and sends no PropertyChanged.
        /// </summary>
        public GraphicType type
        {
            get { return _type; }
            set
            {
                SetField(ref _type, value, "type");
                DoChangedEvent();
            }
        }

        private Range _frequencyRange;
        /// <summary>
        /// The comparison is by reference. The old range is unsubscribed so that later edits to it
        /// stop marking this element dirty. The new range is subscribed only after the change
        /// notifications have been raised.
        /// </summary>
        public Range frequencyRange
        {
            get { return _frequencyRange; }
            set
            {
                if (value == _frequencyRange)
                    return;
                if (_frequencyRange != null)
                    frequencyRange.PropertyChanged -= this.OnFrequencyRangePropertyChanged;
                _frequencyRange = value;
                NotifyPropertyChanged("frequencyRange");
                DoChangedEvent();
                if (_frequencyRange != null)
                    frequencyRange.PropertyChanged += this.OnFrequencyRangePropertyChanged;
            }
        }

        /// <summary>
        /// Any PropertyChanged from the current frequency range, whether for min, max or limits,
        /// marks the element dirty.
        /// </summary>
        private void OnFrequencyRangePropertyChanged(object s, PropertyChangedEventArgs e)
        {
            DoChangedEvent();
        }

        private Range _amplitudeRange;
        public Range amplitudeRange
        {
            get { return _amplitudeRange; }
            set
            {
                if (value == _amplitudeRange)
                    return;
                if (_amplitudeRange != null)
                    amplitudeRange.PropertyChanged -= this.OnAmplitudeRangePropertyChanged;
                _amplitudeRange = value;
                NotifyPropertyChanged("amplitudeRange");
                DoChangedEvent();
                if (_amplitudeRange != null)
                    amplitudeRange.PropertyChanged += this.OnAmplitudeRangePropertyChanged;
            }
        }

        private void OnAmplitudeRangePropertyChanged(object s, PropertyChangedEventArgs e)
        {
            DoChangedEvent();
        }

        private Range _timeMsRange;
        public Range timeMsRange
        {
            get { return _timeMsRange; }
            set
            {
                if (value == _timeMsRange)
                    return;
                if (_timeMsRange != null)
                    timeMsRange.PropertyChanged -= this.OnTimeRangePropertyChanged;
                _timeMsRange = value;
                NotifyPropertyChanged("timeMsRange");
                DoChangedEvent();
                if (_timeMsRange != null)
                    timeMsRange.PropertyChanged += this.OnTimeRangePropertyChanged;
            }
        }

        private void OnTimeRangePropertyChanged(object s, PropertyChangedEventArgs e)
        {
            DoChangedEvent();
        }

        /// <summary>
        /// Each of the flags below follows the same pattern: SetField notifies only on a real
        /// change, but OnIsDirty fires on every set.
        /// </summary>
        private bool _showTotalMagnitude;
        public bool showTotalMagnitude
        {
            get { return _showTotalMagnitude; }
            set { SetField(ref _showTotalMagnitude, value, "showTotalMagnitude"); DoChangedEvent(); }
        }

        private bool _showTotalPhase;
        public bool showTotalPhase
        {
            get { return _showTotalPhase; }
            set { SetField(ref _showTotalPhase, value, "showTotalPhase"); DoChangedEvent(); }
        }
        private bool _showEqTotalPhase;
        public bool showEqTotalPhase
        {
            get { return _showEqTotalPhase; }
            set { SetField(ref _showEqTotalPhase, value, "showEqTotalPhase"); DoChangedEvent(); }
        }

        private bool _showIndividualMagnitudes;
        public bool showIndividualMagnitudes
        {
            get { return _showIndividualMagnitudes; }
            set { SetField(ref _showIndividualMagnitudes, value, "showIndividualMagnitudes"); DoChangedEvent(); }
        }

        private bool _showIndividualPhases;
        public bool showIndividualPhases
        {
            get { return _showIndividualPhases; }
            set { SetField(ref _showIndividualPhases, value, "showIndividualPhases"); DoChangedEvent(); }
        }


        private bool _showEqIndividualPhases;
        public bool showEqIndividualPhases
        {
            get { return _showEqIndividualPhases; }
            set { SetField(ref _showEqIndividualPhases, value, "showEqIndividualPhases"); DoChangedEvent(); }
        }

        private bool _useSyncFrequencyRange;

        public bool useSyncFrequencyRange
        {
            get { return _useSyncFrequencyRange; }
            set { SetField(ref _useSyncFrequencyRange, value, "useSyncFrequencyRange"); DoChangedEvent(); }
        }

        private GraphicOrientation _graphicOrientation;
        public GraphicOrientation graphicOrientation
        {
            get { return _graphicOrientation; }
            set
            {
                SetField(ref _graphicOrientation, value, "graphicOrientation");
                DoChangedEvent();
            }
        }

        private GraphicSmoothing _graphicSmoothing;
        public GraphicSmoothing graphicSmoothing
        {
            get { return _graphicSmoothing; }
            set { SetField(ref _graphicSmoothing, value, "graphicSmoothing"); DoChangedEvent(); }
        }

        private bool _showTotalGD;
        public bool showTotalGD
        {
            get { return _showTotalGD; }
            set { SetField(ref _showTotalGD, value, "showTotalGD"); DoChangedEvent(); }
        }
        private bool _showIndividualGD;
        public bool showIndividualGD
        {
            get { return _showIndividualGD; }
            set { SetField(ref _showIndividualGD, value, "showIndividualGD"); DoChangedEvent(); }
        }

        /// <summary>
        /// This setter raises no notification. It copies the base's frequency limits into the
        /// current frequencyRange, so frequencyRange must be non-null whenever a non-null base is
        /// assigned. The new limits do not clamp the existing min and max, but the range's "limits"
        /// notification still reaches OnFrequencyRangePropertyChanged and marks the element dirty.
        /// </summary>
        private GraphicVMBase _graphicVMBase;
        [XmlIgnore]
        public GraphicVMBase graphicVMBase
        {
            get { return _graphicVMBase; }
            set
            {
                _graphicVMBase = value;
                if (_graphicVMBase != null)
                {
                    frequencyRange.limits = graphicVMBase.frequencyRangeLimits;
                }
            }
        }

        /// <summary>
        /// This and the two runtime links below only raise PropertyChanged. They never raise
        /// OnIsDirty, because they are not persisted settings.
        /// </summary>
        private Range _syncFrequencyRange;
        [XmlIgnore]
        public Range syncFrequencyRange
        {
            get { return _syncFrequencyRange; }
            set { SetField(ref _syncFrequencyRange, value, "syncFrequencyRange"); }
        }

        private IFilter _selectedStrip;
        [XmlIgnore]
        public IFilter selectedStrip
        {
            get { return _selectedStrip; }
            set { SetField(ref _selectedStrip, value, "selectedStrip"); }
        }

        private OutputSelection _outputSelection;
        [XmlIgnore]
        public OutputSelection outputSelection
        {
            get { return _outputSelection; }
            set { SetField(ref _outputSelection, value, "outputSelection"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// The value is compared with EqualityComparer&lt;T&gt;.Default, which compares references
        /// for classes that don't override Equals. On a match the method returns false and sends no
        /// notification.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            this.NotifyPropertyChanged(propertyName);
            return true;
        }

        public event EventHandler OnIsDirty;

        private void DoChangedEvent()
        {
            if (OnIsDirty != null)
                OnIsDirty(this, EventArgs.Empty);
        }

      
    }

    /// <summary>
    /// Keeps min &lt;= max and, while limits is set, keeps both inside limits.min..limits.max. The
    /// min and max setters call each other's check methods until the pair settles.
    /// </summary>
    [Serializable]
    public class Range : INotifyPropertyChanged
    {
        public Range() { }

        /// <summary>
        /// Swapping the limits object moves the subscription to the new one. It does not clamp min
        /// or max; clamping happens only when a subscribed limit value changes.
        /// </summary>
        private RangeLimits _limits;
        public RangeLimits limits
        {
            get { return _limits; }
            set
            {
                if (value == _limits)
                    return;
                if (_limits != null)
                    _limits.PropertyChanged -= this.OnLimitsPropertyChanged;
                _limits = value;
                if (_limits != null)
                    _limits.PropertyChanged += this.OnLimitsPropertyChanged;
                NotifyPropertyChanged("limits");
            }
        }

        /// <summary>
        /// A limit value has changed, so both ends are pulled back inside the limits, and "limits"
        /// is then re-raised for the owner.
        /// </summary>
        private void OnLimitsPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            checkMinProperty();
            checkMaxProperty();
            NotifyPropertyChanged("limits");
        }

        private double _min;
        /// <summary>
        /// Example with limits 0..100 and max 10: setting min = 150 clamps _min to 100.
        /// checkMaxProperty then raises max to 100, so listeners get "max" before "min".
        /// </summary>
        public double min
        {
            get { return _min; }
            set
            {
                _min = value;
                if (limits != null && _min < limits.min)
                    _min = limits.min;
                if (limits != null && _min > limits.max)
                    _min = limits.max;
                checkMaxProperty();
                NotifyPropertyChanged("min");
            }
        }

        /// <summary>
        /// This method assigns through the min setter, so every step clamps again and triggers
        /// checkMaxProperty. The recursion stops once the values no longer change.
        /// </summary>
        private void checkMinProperty()
        {
            if (min > max) min = max;
            if (limits != null)
            {
                if (min < limits.min) min = limits.min;
                if (min > limits.max) min = limits.max;
            }
        }

        private double _max;
        public double max
        {
            get { return _max; }
            set
            {
                _max = value;
                if (limits != null && _max < limits.min)
                    _max = limits.min;
                if (limits != null && _max > limits.max)
                    _max = limits.max;
                checkMinProperty();
                NotifyPropertyChanged("max");
            }
        }

        private void checkMaxProperty()
        {
            if (max < min) max = min;
            if (limits != null)
            {
                if (max < limits.min) max = limits.min;
                if (max > limits.max) max = limits.max;
            }
        }

        /// <summary>
        /// Applies both ends at once, writing the fields directly so that neither setter pushes the
        /// other end. The call does nothing if max &lt; min or if either value lies outside the
        /// limits.
        /// </summary>
        public void SetProperties(double min, double max)
        {
            if (max < min) return;
            if (_limits != null)
            {
                if (min < limits.min || min > limits.max ||
                    max < limits.min || max > limits.max)
                    return;
                this._min = min;
                this._max = max;
            }
            else
            {
                this._min = min;
                this._max = max;
            }
            // One notification covers both fields; no separate min or max notification is raised.
            NotifyPropertyChanged("");
        }

        /// <summary>
        /// Min is set before limits in the initializer, so the copied values are not clamped. The
        /// clone holds the same RangeLimits instance and subscribes to it.
        /// </summary>
        public Range Clone()
        {
            return new Range() { min = this.min, max = this.max, limits = this.limits };
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }
    }

    /// <summary>
    /// Linear axis for a time range in milliseconds, mapped across the width or height of the
    /// curves rectangle depending on orientation.
    /// </summary>
    public class TimeMsAxis : Axis
    {
        public TimeMsAxis(Graphic graphic, Range range)
            : base(graphic, range)
        {
        }

        /// <summary>
        /// Computes (a - max) / (min - max) * size, so range.max maps to 0 and range.min maps to
        /// the full size. For example, with -2..10 and a width of 600, a = 4 gives 300. Range.min
        /// must differ from range.max.
        /// </summary>
        public override double convertAxisToScreen(double a)
        {
            double s = 1 / (range.min - range.max);
            s *= a;
            s -= (1 * range.max) / (range.min - range.max);
            if (isHorizontal())
                s *= graphic.curvesRectangle.Width;
            else
                s *= graphic.curvesRectangle.Height;
            return s;
        }

        /// <summary>
        /// Inverse of convertAxisToScreen: a = s * (min - max) / size + max. With -2..10 and a
        /// width of 600, s = 300 gives back 4.
        /// </summary>
        public override double convertScreenToAxis(double s)
        {
            double a, size;
            if (isHorizontal())
                size = graphic.curvesRectangle.Width;
            else
                size = graphic.curvesRectangle.Height;
            a = s + (size * range.max) / (range.min - range.max);
            a = a / (size / (range.min - range.max));


            return a;
        }

        /// <summary>
        /// The tick step is the first of 1, 2, 5 or 10 that gives fewer than 17 intervals, and 20
        /// otherwise. For example, a span of 12 uses 1 and a span of 30 uses 2. Spans above 340
        /// still use 20, so they get more ticks.
        /// </summary>
        public override void Draw()
        {
            string s;
            int v;

            var d = range.max - range.min;

            int td;
            var gap = 17;
            if (d / 1 < gap)
                td = 1;
            else if (d / 2 < gap)
                td = 2;
            else if (d / 5 < gap)
                td = 5;
            else if (d / 10 < gap)
                td = 10;
            else
                td = 20;

            // Finds the first multiple of td at or above range.min. For example, min = 3.5 with td
            // = 2 gives floor 1, plus 1 for the remainder, so the first tick is 4. Ticks are whole
            // numbers only.
            v = (int)Math.Floor(range.min / td);
            if (range.min % td != 0)
                v += 1;
            v = v * td;
            while (v <= range.max)
            {
                if (displayGridLines)
                    graphic.DrawAxisLine(this, v);
                if (displayGridText)
                {
                    s = v.ToString();
                    graphic.DrawAxisText(s, this, v);
                }

                v += td;
            }
        }

        public override string getCursorString(double value)
        {
            return value.ToString("0.0");
        }
    }

    /// <summary>
    /// A bounds pair for Range that keeps min &lt;= max. Every change notifies any Range subscribed
    /// to it, and that Range then re-clamps itself.
    /// </summary>
    [Serializable]
    public class RangeLimits : INotifyPropertyChanged
    {
        public RangeLimits() { }

        private double _min;
        public double min
        {
            get { return _min; }
            set
            {
                _min = value;
                checkMaxProperty();
                NotifyPropertyChanged("min");
            }
        }

        private void checkMinProperty()
        {
            if (min > max) min = max;
        }

        private double _max;
        public double max
        {
            get { return _max; }
            // Example with 0..100: setting max = -10 lowers min to -10 through the min setter, so
            // "min" is raised before "max".
            set
            {
                _max = value;
                checkMinProperty();
                NotifyPropertyChanged("max");
            }
        }

        private void checkMaxProperty()
        {
            if (max < min) max = min;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }
    }
}
