/*
 * Maps phase values linearly onto the plot rectangle and draws evenly spaced grid lines and
 * labels. The screen and axis conversions are inverses of each other, and both use the rectangle's
 * width or height depending on orientation.
 */
using System;
using System.Windows;

namespace Fenvitro.Briverel.Graphics
{
    public class PhaseAxis : Axis
    {
        public PhaseAxis(Graphic graphic, Range range)
            : base(graphic, range)
        {

        }

        public override double convertAxisToScreen(double a)
        {
            double b;

            // Computes (a - max) / (min - max), so max lands at 0 and min at the full length; min
            // -180, max 180 and a 90 give 0.25.
            b = 1.0 / (range.min - range.max);
            b *= a;
            b -= 1.0 * range.max / (range.min - range.max);

            if (isHorizontal())
                b *= graphic.curvesRectangle.Width;
            else
                b *= graphic.curvesRectangle.Height;

            return b;
        }

        public override double convertScreenToAxis(double s)
        {
            double a, b;

            if (isHorizontal())
                b = graphic.curvesRectangle.Width;
            else
                b = graphic.curvesRectangle.Height;

            // Inverts convertAxisToScreen: a = s * (min - max) / b + max.
            a = s + (b * range.max) / (range.min - range.max);
            a /= b / (range.min - range.max);

            return a;
        }

        public override void Draw()
        {
            String number;
            double range_len = range.max - range.min;
            int jump;
            int atMostLines = 10;
            // Takes the first step of 5, 10, 20 or 30 that gives fewer than 10 intervals, else 45;
            // a span of 360 gets 45.
            if (range_len / 5 < atMostLines)
                jump = 5;
            else if (range_len / 10 < atMostLines)
                jump = 10;
            else if (range_len / 20 < atMostLines)
                jump = 20;
            else if (range_len / 30 < atMostLines)
                jump = 30;
            else
                jump = 45;

            // Rounds min up to a multiple of jump: min -170 with jump 45 floors to -4, is bumped
            // to -3, and the first line falls at -135.
            int value = (int)Math.Floor(range.min / jump);
            if (range.min % jump != 0)
                value++;
 
            value *= jump;

            while (value <= range.max)
            {
                if (displayGridLines)
                    graphic.DrawAxisLine(this, value);

                if (displayGridText)
                {
                    number = value.ToString();
                    graphic.DrawAxisText(number, this, value);
                }

                value += jump;
            }
        }

        public override String getCursorString(double value)
        {
            return value.ToString("0");
        }
        
    }
}
