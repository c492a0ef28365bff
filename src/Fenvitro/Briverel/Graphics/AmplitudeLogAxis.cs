/*
 * Maps linear amplitude values onto a decibel scale along one edge of the graphic's plot
 * rectangle, and back again, and draws gridlines and decibel labels on that scale. Both
 * conversions turn the range ends and the value into decibels and interpolate linearly between
 * them, so range.max sits at screen position 0 and range.min at the full width or height. Draw
 * picks a decibel step so that fewer than 17 ticks fit in the range, then walks whole multiples of
 * that step. The cursor readout reuses the same decibel conversion.
 */
using System;
using System.Windows;

using Numerics;

namespace Fenvitro.Briverel.Graphics
{
    public class AmplitudeLogAxis : Axis
    {
        public AmplitudeLogAxis(Graphic graphic, Range range)
            : base(graphic, range)
        {
            
        }

        public override double convertAxisToScreen(double ampLin)
        {
            double value, minLog, maxLog;
            // The value is placed proportionally between maxLog (result 0) and minLog (result 1).
            // For example, with minLog -60, maxLog 0 and a value of -30, this gives -30 / -60 - 0
            // = 0.5, which is half the axis length.
            value = AmplitudeMath.ToDecibels(ampLin);
            minLog = AmplitudeMath.ToDecibels(range.min);
            maxLog = AmplitudeMath.ToDecibels(range.max);
            value = value / (minLog - maxLog);
            value -= maxLog / (minLog - maxLog);
            // Top and Bottom axes scale by the plot width, and Left and Right axes by its height.
            if (isHorizontal())
                value *= graphic.curvesRectangle.Width;
            else
                value *= graphic.curvesRectangle.Height;
            return value;
        }
        
        public override double convertScreenToAxis(double s)
        {
            double value;
            double topValueLog, bottomValueLog, lengthAxis;
            topValueLog = AmplitudeMath.ToDecibels(range.min);
            bottomValueLog = AmplitudeMath.ToDecibels(range.max);
            if (isHorizontal())
                lengthAxis = graphic.curvesRectangle.Width;
            else
                lengthAxis = graphic.curvesRectangle.Height;
            // These two steps invert convertAxisToScreen, giving s * (topValueLog -
            // bottomValueLog) / lengthAxis + bottomValueLog. So s = 0 returns the decibel value of
            // range.max and s = lengthAxis returns that of range.min, before converting back to
            // linear.
            value = s + lengthAxis * bottomValueLog / (topValueLog - bottomValueLog);
            value = value / (lengthAxis / (topValueLog - bottomValueLog));
            value = AmplitudeMath.FromDecibels(value);
            return value;
           
        }

        public override void Draw()
        {
            double minI, maxI;
            minI = AmplitudeMath.ToDecibels(range.min);
            maxI = AmplitudeMath.ToDecibels(range.max);
            double axisDimension = maxI - minI;
            int stepI;
            // This is a tick-count limit compared with decibels per step, not a pixel measurement.
            // For a span of 60, the tests give 60/1 = 60 and 60/2 = 30, neither below 17, then
            // 60/5 = 12, so the step is 5. Spans of 340 or more fall through to a step of 20.
            int minPixels = 17;
            if ((axisDimension / 1) < minPixels)
                stepI = 1;
            else if ((axisDimension / 2) < minPixels)
                stepI = 2;
            else if ((axisDimension / 5) < minPixels)
                stepI = 5;
            else if ((axisDimension / 10) < minPixels)
                stepI = 10;
            else
                stepI = 20;

            int i;
            // This rounds minI up to the first multiple of stepI. For minI -62 and step 5,
            // Floor(-12.4) is -13, the nonzero remainder bumps it to -12, and the first tick is
            // -60. For minI -60 the remainder is 0 and -60 is kept.
            i = (int)Math.Floor(minI / stepI);
            if ((minI % stepI) != 0)
                i++;
            i *= stepI;
            // Ticks run while i <= maxI, so a tick exactly at the top of the range is drawn.
            while (!(i > maxI))
            {
                double x;
                // Gridlines are positioned in linear axis units, because DrawAxisLine receives the
                // converted value, while the label shows the integer decibel value.
                x = AmplitudeMath.FromDecibels(i);
                if (displayGridLines == true)
                    graphic.DrawAxisLine(this, x);
                if (displayGridText == true)
                {
                    string sValue;
                    sValue = i.ToString();
                    graphic.DrawAxisText(sValue, this, x);
                }
                i += stepI;
            }
        }

        public override string getCursorString(double value)
        {
            // The cursor shows the decibel equivalent with one decimal place, matching the units
            // of the tick labels.
            return AmplitudeMath.ToDecibels(value).ToString("0.0");
        }
    }
}
