/*
 * Adds two transfer functions point by point as complex numbers and returns the sum as amplitude
 * and degrees, with the phase unwrapped across frequency. Both inner transfers are evaluated on
 * the same frequency array and must return at least that many points.
 */
using System;
using System.Numerics;
using Fenvitro.Briverel.Models;


namespace Numerics
{
    /// <summary>
    /// ITransfer made by the complex sum of two transfer functions
    /// </summary>
    sealed class CombinedTransfer : ITransfer
    {
        private ITransfer A;
        private ITransfer B;


        /// <summary>
        /// Combines two transfer functions by adding them as complex values
        /// and unwrapping the resulting phase.
        /// </summary>
        /// <param name="a">Filter 1</param>
        /// <param name="b">Filter 2</param>
        public CombinedTransfer(ITransfer a, ITransfer b)
        {
            A = a;
            B = b;
        }

        public void getTransfertFunction(double[] frequencies, out PolarComplex[] transfer)
        {

            PolarComplex[] A_transfer;
            A.getTransfertFunction(frequencies, out A_transfer);
            PolarComplex[] B_transfer;
            B.getTransfertFunction(frequencies, out B_transfer);

            transfer = new PolarComplex[frequencies.Length];

            // summ
            for (int i = 0; i < frequencies.Length; i++)
            {
                double A_amplitude = A_transfer[i].amplitude;
                double A_phase = A_transfer[i].phase;
                double B_amplitude = B_transfer[i].amplitude;
                double B_phase = B_transfer[i].phase;

                // Converts each polar value from degrees into x and y parts, so the two can be
                // added as vectors.
                double A_x = A_amplitude * Math.Cos(A_phase * Math.PI / 180.0);
                double B_x = B_amplitude * Math.Cos(B_phase * Math.PI / 180.0);
                double A_y = A_amplitude * Math.Sin(A_phase * Math.PI / 180.0);
                double B_y = B_amplitude * Math.Sin(B_phase * Math.PI / 180.0);

                double ab_x = A_x + B_x;
                double ab_y = A_y + B_y;

                transfer[i].amplitude = Math.Sqrt(ab_x * ab_x + ab_y * ab_y);
                // Atan2 gives an angle in radians between -π and π; the next line converts it to
                // degrees.
                transfer[i].phase = Math.Atan2(ab_y, ab_x);

                transfer[i].phase *= 180.0 / Math.PI;
            }

            // Unwraps the phase. When the step from the previous, already corrected point exceeds
            // 180 degrees, diff shifts this point and all later ones by 360. Example: previous 170
            // and current -175 differ by -345, so diff becomes +360 and the point reads 185.
            double diff = 0;
            for (int i = 1; i < transfer.Length; i++)
            {
                if ((transfer[i].phase + diff) - transfer[i - 1].phase > 180)
                {
                    diff -= 360;
                }
                else if ((transfer[i].phase + diff) - transfer[i - 1].phase < -180)
                {
                    diff += 360;
                }

                transfer[i].phase = transfer[i].phase + diff;
            }
        }
    }
}
