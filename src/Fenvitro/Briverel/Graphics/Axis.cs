/*
 * Base for a plot axis bound to a Graphic. It keeps the axis's range, side, offset, thickness and
 * grid options as observable properties, and raises PropertyChanged whenever any of them changes.
 * Changes inside the Range object are re-raised as a "range" change, so listeners only need to
 * watch the axis. Subclasses supply the value-to-screen mapping, drawing and cursor text. Contains
 * uses position, offset and width to hit-test the axis band outside the plot rectangle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Fenvitro.Briverel.Graphics
{
    public abstract class Axis : INotifyPropertyChanged
    {
        public enum Position
        {
            Top,
            Bottom,
            Left,
            Right
        }

        /// <summary>
        /// Holds the range currently subscribed to. The range setter keeps exactly this instance
        /// hooked to _range_PropertyChanged.
        /// </summary>
        private Range _range;

        private Axis.Position _position;

        private int _offset;

        private int _width;

        private int _textOffset;

        private bool _displayGridLines;

        private bool _displayGridText;

        private bool _isMovable;

        public Range range
        {
            get
            {
                return _range;
            }
            set
            {
                // The old range is unhooked before replacing it, so an axis never keeps reacting
                // to a range it no longer uses. A null range is accepted and simply left
                // unsubscribed.
                if (value != _range)
                {
                    if (_range != null)
                        _range.PropertyChanged -= _range_PropertyChanged;
                    _range = value;
                    if (_range != null)
                        _range.PropertyChanged += _range_PropertyChanged;
                    NotifyPropertyChanged("range");
                }
            }
        }

        /// <summary>
        /// Any property change inside the range is reported as a change of the whole "range"
        /// property on this axis.
        /// </summary>
        void _range_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("range");
        }

        public Axis.Position position
        {
            get
            {
                return _position;
            }

            set
            {
                SetField<Axis.Position>(ref _position, value, "position");
            }
        }

        public int offset
        {
            get
            {
                return _offset;
            }

            set
            {
                SetField<int>(ref _offset, value, "offset");
            }
        }

        public int width
        {
            get
            {
                return _width;
            }

            set
            {
                SetField<int>(ref _width, value, "width");
            }
        }

        public int textOffset
        {
            get
            {
                return _textOffset;
            }

            set
            {
                SetField<int>(ref _textOffset, value, "textOffset");
            }
        }

        public bool displayGridLines
        {
            get
            {
                return _displayGridLines;
            }

            set
            {
                SetField<bool>(ref _displayGridLines, value, "displayGridLines");
            }
        }

        public bool displayGridText
        {
            get
            {
                return _displayGridText;
            }

            set
            {
                SetField<bool>(ref _displayGridText, value, "displayGridText");
            }
        }

        public bool isMovable
        {
            get
            {
                return _isMovable;
            }
            set
            {
                SetField<bool>(ref _isMovable, value, "isMovable");
            }
        }

        protected Graphic graphic;

        /// <summary>
        /// Defaults are a Left axis, 30 units thick, flush with the plot, with a text offset of 5
        /// and both gridlines and text shown. isMovable keeps its default of false. Assigning range
        /// through its setter here subscribes to the range's changes.
        /// </summary>
        public Axis(Graphic graphic, Range range)
        {
            this.graphic = graphic;
            this.range = range;
            position = Position.Left;
            offset = 0;
            width = 30;
            textOffset = 5;
            displayGridLines = true;
            displayGridText = true;
        }

        public Axis Clone()
        {
            Axis ret;
            // MemberwiseClone copies the graphic reference and the PropertyChanged subscriber
            // list, so the clone draws on the same graphic and notifies the same listeners. Only
            // the range is replaced with a copy, so editing the clone's range leaves the
            // original's untouched.
            ret = (Axis)MemberwiseClone();
            ret.range = range.Clone();
            return ret;
        }

        /// <summary>
        /// Builds the band the axis occupies outside the plot rectangle on its side, offset units
        /// away from the plot edge and width units thick, then tests the point against it. For
        /// example, a Left axis with curvesRectangle.X = 50, offset 0 and width 30 covers X from 20
        /// to 50.
        /// </summary>
        public bool Contains(Point point)
        {
            Rect rect;
            rect = new Rect();
            switch (position)
            {
                case Axis.Position.Top:
                    rect.X = graphic.curvesRectangle.X;
                    rect.Width = graphic.curvesRectangle.Width;
                    rect.Y = graphic.curvesRectangle.Y - offset - width;
                    rect.Height = width;
                    break;
                case Axis.Position.Bottom:
                    rect.X = graphic.curvesRectangle.X;
                    rect.Width = graphic.curvesRectangle.Width;
                    rect.Y = graphic.curvesRectangle.Y + graphic.curvesRectangle.Height + offset;
                    rect.Height = width;
                    break;
                case Axis.Position.Left:
                    rect.X = graphic.curvesRectangle.X - offset - width;
                    rect.Width = width;
                    rect.Y = graphic.curvesRectangle.Y;
                    rect.Height = graphic.curvesRectangle.Height;
                    break;
                case Axis.Position.Right:
                    rect.X = graphic.curvesRectangle.X + graphic.curvesRectangle.Width + offset;
                    rect.Width = width;
                    rect.Y = graphic.curvesRectangle.Y;
                    rect.Height = graphic.curvesRectangle.Height;
                    break;
                default:
                    return false;
            }
            return rect.Contains(point);
        }

        public abstract double convertAxisToScreen(double a);
        public abstract double convertScreenToAxis(double s);

        /// <summary>
        /// Only Top and Bottom count as horizontal. isVertical is simply the negation, so every
        /// other position is treated as vertical.
        /// </summary>
        public bool isHorizontal()
        {
            if (position == Axis.Position.Top || position == Position.Bottom)
                return true;
            return false;
        }

        public bool isVertical()
        {
            if (isHorizontal())
                return false;
            return true;
        }

        public abstract void Draw();

        public abstract string getCursorString(double value);

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns false and raises nothing when the value equals the current one under the default
        /// comparer. This keeps repeated assignments from firing redundant PropertyChanged events.
        /// </summary>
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
