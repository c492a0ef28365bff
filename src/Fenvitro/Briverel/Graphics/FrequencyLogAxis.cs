using System;
using System.Linq;
using System.Windows;

namespace Fenvitro.Briverel.Graphics
{
    public class FrequencyLogAxis : Axis
    {
        public FrequencyLogAxis(Graphic graphic, Range range)
            : base(graphic, range)
        {

        }

        /// <summary>
        /// Maps a onto 0..1 as ln(a/min)/ln(max/min), then scales to the plot rectangle. With
        /// min 20, max 20000, a 632 gives about 0.5.
        /// </summary>
        public override double convertAxisToScreen(double a)
        {
            double result;

            result = Math.Log(a / range.max);
            result -= Math.Log(range.min / range.max);
            result /= (-1.0 * Math.Log(range.min / range.max));

            if (isHorizontal())
                result *= graphic.curvesRectangle.Width;
            else
                result *= graphic.curvesRectangle.Height;

            return result;
        }

        public override double convertScreenToAxis(double s)
        {
            double result, width;

            if (isHorizontal())
                width = graphic.curvesRectangle.Width;
            else
                width = graphic.curvesRectangle.Height;

            //makes it ranges from 0 to 1
            result = s / width;

            // Inverse of convertAxisToScreen: max*(min/max)^(1-fraction). With min 20, max 20000,
            // half the width gives about 632.
            double r2 = Math.Log(range.min / range.max);
            result *= -r2;
            result += r2;
            result = Math.Exp(result) * range.max;

            return result;
        }

        public override void Draw()
        {
            String number;

            // i ends as the decade of min and value as min rounded up to a multiple of it: min 20
            // gives i 1 and a first line at 20.
            // A min below 1 stops at i 0 and keeps decade 1, so the first line is at 1.
            uint i = 0;
            for (; i < 10; i++)
                if (range.min < raisePowOfTenToX(10, i))
                    break;
            if (i > 0)
                i -= 1;
            int value = (int)(range.min / raisePowOfTenToX(10, i));

            if (range.min % raisePowOfTenToX(10, i) > 0)
                value += 1;

            value *= raisePowOfTenToX(10, i);

            while (value <= range.max)
            {
                // The step grows by ten at each decade, so lines run 20, 30 ... 90, 100, 200.
                if (value >= raisePowOfTenToX(10, i + 1))
                    i += 1;

                if (displayGridLines)
                    graphic.DrawAxisLine(this, value);

                if (displayGridText)
                {
                    int gridvalue = value / raisePowOfTenToX(10, i);
                    // Only 1, 2 and 5 times the decade get a label; 2000 reads as 2k.
                    if (gridvalue == 1 || gridvalue == 2 || gridvalue == 5)
                    {
                        if (value >= 1000)
                            number = (value / 1000) + "k";
                        else
                            number = "" + value;
                        graphic.DrawAxisText(number, this, value);
                    }
                }

                value += raisePowOfTenToX(10, i);
            }
        }

        private int raisePowOfTenToX(int tenPower, uint x)
        {
            int result = 1;
            for (int i = 0; i < x; i++)
                result *= tenPower;
            return result;
        }

        public override String getCursorString(double value)
        {
            return value.ToString("0");
        }
    }
}
