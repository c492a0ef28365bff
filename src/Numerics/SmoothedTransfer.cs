using System;
using Fenvitro.Briverel.Models;


namespace Numerics
{
    /// <summary>
    /// Fractional-octave smoothing of another ITransfer
    /// </summary>
    sealed class SmoothedTransfer : ITransfer
    {
        private ITransfer A;

        /// <summary>
        /// Grid density: 8 points in the narrowest band, 1/24 octave.
        /// </summary>
        private const int pointsPerOctave = 192;

        /// <summary>
        /// 0 for no smoothing, or n for 1/n-octave bands (24, 12, 6, 3 or 1).
        /// </summary>
        public int smoothing { get; set; }


        /// <summary>
        /// Smooths a transfer function the way FrequencyResponseFile smooths a measured file.
        /// </summary>
        /// <param name="a">Transfer function to smooth</param>
        public SmoothedTransfer(ITransfer a)
        {
            A = a;
        }

        public void getTransfertFunction(double[] frequencies, out PolarComplex[] transfer)
        {
            // Without smoothing, or with no frequency asked (a graph not laid out yet), the inner
            // result is passed on.
            if (smoothing == 0 || frequencies.Length == 0)
            {
                A.getTransfertFunction(frequencies, out transfer);
                return;
            }

            // The inner response is computed on a log grid running from the lowest band edge,
            // f·2^(-1/(2n)), to the highest, so every band lies on it. The grid depends only on
            // the frequencies asked and n, so an inner CachedTransfer, which keeps its first
            // result, stays right for every transfer smoothed alike over the same frequencies.
            double fmin = frequencies[0] * Math.Pow(2, -1.0 / (2.0 * smoothing));
            double fmax = frequencies[frequencies.Length - 1] * Math.Pow(2, 1.0 / (2.0 * smoothing));
            int count = (int)Math.Ceiling(Math.Log(fmax / fmin, 2) * pointsPerOctave) + 1;
            double[] grid = new double[count];
            for (int i = 0; i < count; i++)
            {
                grid[i] = fmin * Math.Pow(fmax / fmin, i / (count - 1.0));
            }

            PolarComplex[] A_transfer;
            A.getTransfertFunction(grid, out A_transfer);

            // FrequencyResponseFile numbers its smoothing 1 to 5 for 1/24 to 1/1 octave.
            FrequencyResponseFile response = new FrequencyResponseFile();
            response.loadPoints(grid, A_transfer);
            switch (smoothing)
            {
                case 24: response.smoothing = 1; break;
                case 12: response.smoothing = 2; break;
                case 6: response.smoothing = 3; break;
                case 3: response.smoothing = 4; break;
                case 1: response.smoothing = 5; break;
                default:
                    throw new ArgumentException("Error : invalid smoothing value");
            }
            response.getTransfertFunction(frequencies, out transfer);
        }
    }
}
