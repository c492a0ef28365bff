using System;

namespace Numerics {
    /// <summary>
    /// Functions of complex numbers.
    /// </summary>
    internal static class ComplexMath {
        /// <summary>
        /// Principal square root: the real part is never negative and the imaginary part takes the
        /// sign of the argument's, so -4 gives 2i and 3 + 4i gives 2 + i.
        /// </summary>
        public static ComplexDouble Sqrt(ComplexDouble z) {
            double r = Math.Sqrt(z.X * z.X + z.Y * z.Y);
            double im = Math.Sqrt((r - z.X) / 2d);
            return ComplexDouble.Create(Math.Sqrt((r + z.X) / 2d), z.Y < 0d ? -im : im);
        }

        public static ComplexSingle Sqrt(ComplexSingle z) {
            ComplexDouble root = Sqrt(ComplexDouble.Create(z.X, z.Y));
            return ComplexSingle.Create((float)root.X, (float)root.Y);
        }
    }
}
