/*
 * Hands out a sequence of colors by keeping one mutable HSL color and stepping its hue on each
 * call; each call returns the color as it was before the step, so the first color returned is the
 * starting one.
 */
using System;
using System.Windows.Media;
using Numerics;

namespace Fenvitro.Briverel.Misc
{
    /// <summary>
    /// Simple HSL based color generation.
    /// </summary>
    [Serializable]
    public class ColorGenerator
    {
        HslColor hslColor;
        
        public ColorGenerator()
        {
            double initialHue;
            Random random = new Random();
            initialHue = random.NextDouble() * 360;
            initialHue = initialHue % 360;
            hslColor   = new HslColor { Alpha = 1.0, Hue = initialHue, Saturation = 0.95, Lightness = 0.7 };
        }
        
        public ColorGenerator(double initialHue)
        {
            initialHue = initialHue % 360;
            // Unlike the parameterless constructor, saturation here is 1.0 rather than 0.95; C# %
            // keeps the dividend's sign, so an input of -30 stays -30.
            hslColor  = new HslColor { Alpha = 1.0, Hue = initialHue, Saturation = 1.0, Lightness = 0.7 };
        }
        
        public ColorGenerator(Color initialColor)
        {
            hslColor = HslColor.FromColor(initialColor);
        }

        public Color NextColor()
        {
            Color returnColor = hslColor.ToColor();
            // The returned color is taken before this step; e.g. a hue of 300 becomes 437.508,
            // then 77.508 after the modulo.
            hslColor.Hue = hslColor.Hue + 137.508;
            hslColor.Hue = hslColor.Hue % 360;
            return returnColor;
        }

        public Color NextHue(double deltaHue)
        {
            Color returnColor = hslColor.ToColor();
            hslColor.Hue = hslColor.Hue + deltaHue;
            hslColor.Hue = hslColor.Hue % 360;
            return returnColor;
        }

    }

}
