/*
 * Holds the display settings for one output: a display flag, an on-axis frequency response, and
 * horizontal and vertical lists of angle lines, each list with its own gain offset, delay and
 * smoothing. Each of those setters rounds and clamps its value, raises PropertyChanged, then
 * copies the result into the frequencyResponseFile of every line currently in the matching list.
 * Changes inside the on-axis file, the two lists and each line's file are re-raised as
 * PropertyChanged on the owning property name, so a single listener on this element hears all of
 * them. matrixElementFilter and both smoothing values are excluded from XML.
 */
using Fenvitro.Briverel.Misc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Fenvitro.Briverel.Models
{
    public class OutputSelectionElement : INotifyPropertyChanged
    {
        #region attributes

        MatrixElementFilter _matrixElementFilter;
        bool _display;
        FrequencyResponseFile _onAxisFrequencyResponse;

        TrulyObservableCollection<AngleFrequencyLine> _horizOffAxisFrequencyResponses;
        double _horizOffAxisGainDbOffset;
        double _horizOffAxisDelayMs;
        int _horizOffAxisSmoothing;

        TrulyObservableCollection<AngleFrequencyLine> _verticalOffAxisFrequencyResponses;
        double _verticalOffAxisGainDbOffset;
        double _verticalOffAxisDelayMs;
        int _verticalOffAxisSmoothing;

        #endregion


        public OutputSelectionElement()
        {
            // Setting through the properties rather than the fields wires up the change handlers;
            // both off-axis lists start empty and gains, delays and smoothing start at 0.
            onAxisFrequencyResponse = new FrequencyResponseFile();

            horizOffAxisFrequencyResponses = new TrulyObservableCollection<AngleFrequencyLine>();
            verticalOffAxisFrequencyResponses = new TrulyObservableCollection<AngleFrequencyLine>();
        }

        [XmlIgnore]
        public MatrixElementFilter matrixElementFilter
        {
            get
            {
                return _matrixElementFilter;
            }
            set
            {
                if (value != _matrixElementFilter)
                {
                    // Changing the filter link raises no PropertyChanged, unlike the other
                    // setters.
                    _matrixElementFilter = value;
                }
            }
        }

        public bool display
        {
            get
            {
                return _display;
            }
            set
            {
                if (value != _display)
                {
                    _display = value;
                    NotifyPropertyChanged("display");
                }
            }
        }

        public FrequencyResponseFile onAxisFrequencyResponse
        {
            get
            {
                return _onAxisFrequencyResponse;
            }
            set
            {
                if (value != _onAxisFrequencyResponse)
                {
                    if (_onAxisFrequencyResponse != null)
                    {
                        // The old file is unhooked so its later changes no longer reach this
                        // element's listeners.
                        _onAxisFrequencyResponse.PropertyChanged -= new PropertyChangedEventHandler(onAxisFrequencyResponse_PropertyChanged);
                    }

                    _onAxisFrequencyResponse = value;

                    if (_onAxisFrequencyResponse != null)
                    {
                        _onAxisFrequencyResponse.PropertyChanged += new PropertyChangedEventHandler(onAxisFrequencyResponse_PropertyChanged);
                    }

                    NotifyPropertyChanged("onAxisFrequencyResponse");
                }
            }
        }

        void onAxisFrequencyResponse_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change inside the on-axis file is reported under the onAxisFrequencyResponse
            // name, not the inner property name.
            NotifyPropertyChanged("onAxisFrequencyResponse");
        }

        public TrulyObservableCollection<AngleFrequencyLine> horizOffAxisFrequencyResponses
        {
            get
            {
                return _horizOffAxisFrequencyResponses;
            }
            set
            {
                if (value != _horizOffAxisFrequencyResponses)
                {
                    if (_horizOffAxisFrequencyResponses != null)
                    {
                        // Detaching from the old list keeps its changes from being reported after
                        // replacement.
                        _horizOffAxisFrequencyResponses.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(horizOffAxisFrequencyResponses_CollectionChanged);
                    }

                    _horizOffAxisFrequencyResponses = value;

                    if (_horizOffAxisFrequencyResponses != null)
                    {
                        _horizOffAxisFrequencyResponses.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(horizOffAxisFrequencyResponses_CollectionChanged);
                    }

                    NotifyPropertyChanged("horizOffAxisFrequencyResponses");
                }
            }
        }

        void horizOffAxisFrequencyResponses_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged("horizOffAxisFrequencyResponses");
        }

        public double horizOffAxisGainDbOffset
        {
            get
            {
                return _horizOffAxisGainDbOffset;
            }
            set
            {
                if (value != _horizOffAxisGainDbOffset)
                {
                    // Rounded to one decimal, then clamped to ±150; e.g. 151.26 becomes 151.3 and
                    // then 150.0.
                    _horizOffAxisGainDbOffset = checkAndRoundDouble(value, -150.0, 150.0, 1);
                    NotifyPropertyChanged("horizOffAxisGainDbOffset");

                    // Only lines already in the list receive the offset; a line added later keeps
                    // its own value until the offset is set again to a different value. Each
                    // line's frequencyResponseFile must be non-null here.
                    foreach (AngleFrequencyLine line in horizOffAxisFrequencyResponses)
                    {
                        line.frequencyResponseFile.gainOffsetDb = horizOffAxisGainDbOffset;
                    }
                }
            }
        }

        public double horizOffAxisDelayMs
        {
            get
            {
                return _horizOffAxisDelayMs;
            }
            set
            {
                if (value != _horizOffAxisDelayMs)
                {
                    // Rounded to two decimals, then clamped to ±3 ms; e.g. 1.234 becomes 1.23 and
                    // 4.5 becomes 3.0.
                    _horizOffAxisDelayMs = checkAndRoundDouble(value, -3.0, 3.00, 2);
                    NotifyPropertyChanged("horizOffAxisDelayMs");

                    foreach (AngleFrequencyLine line in horizOffAxisFrequencyResponses)
                    {
                        // Copied into every current horizontal line, with the same non-null
                        // frequencyResponseFile requirement as the gain offset.
                        line.frequencyResponseFile.delayMs = horizOffAxisDelayMs;
                    }
                }
            }
        }

        /// <summary>
        /// Not written to XML, so after loading this is 0 until set again, and lines keep whatever
        /// smoothing their own files hold.
        /// </summary>
        [XmlIgnore]
        public int horizOffAxisSmoothing
        {
            get
            {
                return _horizOffAxisSmoothing;
            }
            set
            {
                if (value != _horizOffAxisSmoothing)
                {
                    _horizOffAxisSmoothing = value;

                    // Values are clamped to 0 through 5; e.g. -2 is stored as 0 and 9 as 5.
                    if (_horizOffAxisSmoothing < 0)
                    {
                        _horizOffAxisSmoothing = 0;
                    }
                    if (_horizOffAxisSmoothing > 5)
                    {
                        _horizOffAxisSmoothing = 5;
                    }
                    NotifyPropertyChanged("horizOffAxisSmoothing");

                    foreach (AngleFrequencyLine line in horizOffAxisFrequencyResponses)
                    {
                        // Pushes the clamped level into each current horizontal line's file.
                        line.frequencyResponseFile.smoothing = horizOffAxisSmoothing;
                    }
                }
            }
        }

        public TrulyObservableCollection<AngleFrequencyLine> verticalOffAxisFrequencyResponses
        {
            get
            {
                return _verticalOffAxisFrequencyResponses;
            }
            set
            {
                if (value != _verticalOffAxisFrequencyResponses)
                {
                    if (_verticalOffAxisFrequencyResponses != null)
                    {
                        // Same detach-then-attach pattern as the horizontal list, so only the
                        // current vertical list raises notifications.
                        _verticalOffAxisFrequencyResponses.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(verticalOffAxisFrequencyResponses_CollectionChanged);
                    }

                    _verticalOffAxisFrequencyResponses = value;

                    if (_verticalOffAxisFrequencyResponses != null)
                    {
                        _verticalOffAxisFrequencyResponses.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(verticalOffAxisFrequencyResponses_CollectionChanged);
                    }

                    NotifyPropertyChanged("verticalOffAxisFrequencyResponses");
                }
            }
        }

        void verticalOffAxisFrequencyResponses_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged("verticalOffAxisFrequencyResponses");
        }

        public double verticalOffAxisGainDbOffset
        {
            get
            {
                return _verticalOffAxisGainDbOffset;
            }
            set
            {
                if (value != _verticalOffAxisGainDbOffset)
                {
                    // Same rounding and ±150 clamp as the horizontal offset, applied to the
                    // vertical list only.
                    _verticalOffAxisGainDbOffset = checkAndRoundDouble(value, -150.0, 150.0, 1);
                    NotifyPropertyChanged("verticalOffAxisGainDbOffset");

                    foreach (AngleFrequencyLine line in verticalOffAxisFrequencyResponses)
                    {
                        line.frequencyResponseFile.gainOffsetDb = verticalOffAxisGainDbOffset;
                    }
                }
            }
        }

        public double verticalOffAxisDelayMs
        {
            get
            {
                return _verticalOffAxisDelayMs;
            }
            set
            {
                if (value != _verticalOffAxisDelayMs)
                {
                    // Same two-decimal rounding and ±3 ms clamp as the horizontal delay.
                    _verticalOffAxisDelayMs = checkAndRoundDouble(value, -3.0, 3.00, 2);
                    NotifyPropertyChanged("verticalOffAxisDelayMs");

                    foreach (AngleFrequencyLine line in verticalOffAxisFrequencyResponses)
                    {
                        line.frequencyResponseFile.delayMs = verticalOffAxisDelayMs;
                    }
                }
            }
        }

        /// <summary>
        /// Excluded from XML like the horizontal smoothing, so it also comes back as 0 after
        /// loading.
        /// </summary>
        [XmlIgnore]
        public int verticalOffAxisSmoothing
        {
            get
            {
                return _verticalOffAxisSmoothing;
            }
            set
            {
                if (value != _verticalOffAxisSmoothing)
                {
                    _verticalOffAxisSmoothing = value;
                    // Same 0 to 5 clamp as horizOffAxisSmoothing.
                    if (_verticalOffAxisSmoothing < 0)
                    {
                        _verticalOffAxisSmoothing = 0;
                    }
                    if (_verticalOffAxisSmoothing > 5)
                    {
                        _verticalOffAxisSmoothing = 5;
                    }
                    NotifyPropertyChanged("verticalOffAxisSmoothing");

                    foreach (AngleFrequencyLine line in verticalOffAxisFrequencyResponses)
                    {
                        line.frequencyResponseFile.smoothing = verticalOffAxisSmoothing;
                    }
                }
            }
        }

        /// <summary>
        /// Rounds first, then clamps, so a value can round past a limit and still be caught;
        /// Math.Round without a mode argument sends midpoints to the even digit.
        /// </summary>
        double checkAndRoundDouble(double value, double min, double max, int decimals)
        {
            value = Math.Round(value, decimals);
            if (value > max)
            {
                value = max;
            }
            else if (value < min)
            {
                value = min;
            }
            return value;
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Returns false and notifies nothing when the value equals the field; otherwise stores it,
        /// notifies and returns true.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }
        #endregion



        /// <summary>
        /// One off-axis entry: a selection flag, an angle and its frequency response file, whose
        /// changes it relays under the frequencyResponseFile name so the owning list can report
        /// them.
        /// </summary>
        public class AngleFrequencyLine : INotifyPropertyChanged
        {
            #region Attributs

            bool _select;
            decimal _angle;
            FrequencyResponseFile _frequencyResponseFile;
            #endregion

            public bool select
            {
                get
                {
                    return _select;
                }
                set
                {
                    // SetField raises "select" only when the flag actually changes.
                    SetField(ref _select, value, "select");
                }
            }

            public decimal angle
            {
                get
                {
                    return _angle;
                }
                set
                {
                    // angle is a decimal, compared exactly, so any change in digits raises
                    // "angle".
                    SetField(ref _angle, value, "angle");
                }
            }

            public FrequencyResponseFile frequencyResponseFile
            {
                get
                {
                    return _frequencyResponseFile;
                }
                set
                {
                    if (value != _frequencyResponseFile)
                    {
                        if (_frequencyResponseFile != null)
                        {
                            // Unhooking the previous file stops it from raising change
                            // notifications through this line.
                            _frequencyResponseFile.PropertyChanged -= new PropertyChangedEventHandler(frequencyResponseFile_PropertyChanged);
                        }

                        _frequencyResponseFile = value;

                        if (_frequencyResponseFile != null)
                        {
                            _frequencyResponseFile.PropertyChanged += new PropertyChangedEventHandler(frequencyResponseFile_PropertyChanged);
                        }

                        NotifyPropertyChanged("frequencyResponseFile");
                    }
                }
            }

            void frequencyResponseFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Forwards any inner change of the file under this line's property name.
                NotifyPropertyChanged("frequencyResponseFile");
            }

            #region Events

            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            protected bool SetField<T>(ref T field, T value, string propertyName)
            {
                if (EqualityComparer<T>.Default.Equals(field, value)) return false;
                field = value;
                NotifyPropertyChanged(propertyName);
                return true;
            }
            #endregion
        }
    }
}
