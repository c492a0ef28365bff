/*
 * Tests the transfer functions that give a response, amplitude and phase in degrees, at each
 * requested frequency. Points answers each frequency from a lambda, and the transfers under test
 * wrap it. Gain offsets multiply the amplitude, delays add phase, and phases are unwrapped across
 * ±180°. Fractional-octave smoothing averages amplitudes. Wrappers must neither alter an inner
 * result nor vary the grid they request from it.
 */
using System;
using Fenvitro.Briverel.Models;
using Numerics;
using Xunit;

namespace BRIVEREL.Tests
{
    public class TransferTests
    {
        // A transfer given point by point, standing for a filter.
        private sealed class Points : ITransfer
        {
            private readonly Func<double, PolarComplex> at;
            public Points(Func<double, PolarComplex> at) { this.at = at; }
            /// <summary>
            /// Builds a fresh array on every call, one point per frequency in the order given.
            /// </summary>
            public void getTransfertFunction(double[] frequencies, out PolarComplex[] transfert)
            {
                transfert = new PolarComplex[frequencies.Length];
                for (int i = 0; i < frequencies.Length; i++)
                    transfert[i] = at(frequencies[i]);
            }
        }

        private static PolarComplex P(double amplitude, double phase)
        {
            return new PolarComplex { amplitude = amplitude, phase = phase };
        }

        [Fact]
        public void FilterElementMultipliesGainsAndAddsTheDelayPhase()
        {
            var filter = new Points(f => P(2, -10));
            var response = new FrequencyResponseFile { gainOffsetDb = 6, delayMs = 1 };
            PolarComplex[] t;
            // 100 Hz then 1000 Hz: the delay's phase steps by -324°, which stays as it is.
            new FilterElementTransfer(filter, response).getTransfertFunction(new[] { 100.0, 1000.0 }, out t);
            // The 6 dB offset becomes a linear factor that multiplies the filter's amplitude of 2
            // at every frequency.
            double k = DecibelConverter.FromDecibels(6);
            Assert.Equal(2 * k, t[0].amplitude, 12);
            Assert.Equal(2 * k, t[1].amplitude, 12);
            // A 1 ms delay adds -360° per kHz, so -36° at 100 Hz and -360° at 1000 Hz, on top of
            // the filter's -10°.
            Assert.Equal(-10 - 36, t[0].phase, 9);
            Assert.Equal(-10 - 360, t[1].phase, 9);
        }

        [Fact]
        public void FilterElementUnwrapsTheFilterPhaseAcross180()
        {
            // The filter's phase, wrapped, falls through -180: -170, 170, 150.
            var phases = new[] { -170.0, 170.0, 150.0 };
            var frequencies = new[] { 100.0, 200.0, 300.0 };
            // Maps 100, 200 and 300 Hz to entries 0, 1 and 2 of the phase table.
            var filter = new Points(f => P(1, phases[(int)(f / 100) - 1]));
            PolarComplex[] t;
            new FilterElementTransfer(filter, new FrequencyResponseFile()).getTransfertFunction(frequencies, out t);
            // From -170° to 170° is a jump of +340°, more than 180°, so 360° is taken off: 170°
            // becomes -190°, and the following 150° becomes -210°.
            Assert.Equal(new[] { -170.0, -190.0, -210.0 }, Array.ConvertAll(t, p => p.phase));
        }

        [Fact]
        public void FilterElementLeavesACachedFilterResultUntouched()
        {
            var cached = new CachedTransfer(new Points(f => P(2, 0)));
            var response = new FrequencyResponseFile { gainOffsetDb = 6 };
            var frequencies = new[] { 100.0, 1000.0 };
            PolarComplex[] t;
            new FilterElementTransfer(cached, response).getTransfertFunction(frequencies, out t);
            // A second pass over the same cached object must still give 2·k and not 2·k·k, which
            // fails if the gain is written into the result the cache keeps.
            new FilterElementTransfer(cached, response).getTransfertFunction(frequencies, out t);
            Assert.Equal(2 * DecibelConverter.FromDecibels(6), t[0].amplitude, 12);
        }

        [Fact]
        public void SmoothingKeepsAFlatResponseFlat()
        {
            var frequencies = new[] { 20.0, 100.0, 1000.0, 20000.0 };
            PolarComplex[] t;
            // Averaging a constant gives that constant at every point, from 20 Hz to 20 kHz, for
            // amplitude and phase alike.
            new SmoothedTransfer(new Points(f => P(3, 45))) { smoothing = 3 }.getTransfertFunction(frequencies, out t);
            foreach (var p in t)
            {
                Assert.Equal(3, p.amplitude, 9);
                Assert.Equal(45, p.phase, 9);
            }
        }

        [Fact]
        public void SmoothingAveragesOverTheOneOverNOctaveBand()
        {
            // Amplitude f/1000 averages, over the band f·2^(±1/(2n)), to (2^(-1/(2n)) +
            // 2^(1/(2n))) / 2 at 1000 Hz: 1.0607 for n = 1, 1.0040 for n = 3.
            var inner = new Points(f => P(f / 1000, 0));
            foreach (int n in new[] { 1, 3 })
            {
                PolarComplex[] t;
                new SmoothedTransfer(inner) { smoothing = n }.getTransfertFunction(new[] { 1000.0 }, out t);
                // The expected value is the mean of the amplitudes at the two band edges,
                // 1000·2^(±0.5/n) Hz, each divided by 1000.
                Assert.Equal((Math.Pow(2, -0.5 / n) + Math.Pow(2, 0.5 / n)) / 2, t[0].amplitude, 9);
            }
        }

        [Fact]
        public void NoSmoothingPassesTheInnerResponseOn()
        {
            // The amplitude steps at 1000 Hz, so any band around 999 or 1001 Hz would take in both
            // sides and give a value between 0 and 2.
            var inner = new Points(f => P(f < 1000 ? 2 : 0, 0));
            PolarComplex[] t;
            new SmoothedTransfer(inner) { smoothing = 0 }.getTransfertFunction(new[] { 999.0, 1001.0 }, out t);
            Assert.Equal(new[] { 2.0, 0.0 }, Array.ConvertAll(t, p => p.amplitude));
        }

        [Fact]
        public void SmoothingAsksTheSameGridForTheSameFrequencies()
        {
            // A cached inner transfer answers its first grid whatever it is asked later, so two
            // transfers smoothed alike over the same frequencies must ask the same grid.
            var grids = new System.Collections.Generic.List<double[]>();
            var inner = new Recorder(grids);
            var frequencies = new[] { 50.0, 500.0, 5000.0 };
            PolarComplex[] t;
            // Two separate instances are used, so nothing kept inside one SmoothedTransfer can
            // make the two grids agree.
            new SmoothedTransfer(inner) { smoothing = 6 }.getTransfertFunction(frequencies, out t);
            new SmoothedTransfer(inner) { smoothing = 6 }.getTransfertFunction(frequencies, out t);
            // Assert.Equal compares the arrays element by element, so the grids must hold the same
            // frequencies; they need not be the same object.
            Assert.Equal(grids[0], grids[1]);
        }

        private sealed class Recorder : ITransfer
        {
            private readonly System.Collections.Generic.List<double[]> grids;
            public Recorder(System.Collections.Generic.List<double[]> grids) { this.grids = grids; }
            /// <summary>
            /// Keeps the very array it is given and answers with default points of the same length.
            /// </summary>
            public void getTransfertFunction(double[] frequencies, out PolarComplex[] transfert)
            {
                grids.Add(frequencies);
                transfert = new PolarComplex[frequencies.Length];
            }
        }

        [Fact]
        public void SmoothingOfNoFrequencyGivesNoPoint()
        {
            PolarComplex[] t;
            new SmoothedTransfer(new Points(f => P(1, 0))) { smoothing = 3 }.getTransfertFunction(new double[0], out t);
            // An empty frequency list must give an empty result, not an error.
            Assert.Empty(t);
        }

        [Fact]
        public void CombiningTwoEqualTransfersDoublesTheAmplitudeAndUnwraps()
        {
            var phases = new[] { 170.0, -170.0 };
            var a = new Points(f => P(1, phases[(int)(f / 100) - 1]));
            PolarComplex[] t;
            // Both inputs are the same transfer, so each pair of points is in phase and the
            // amplitudes add: 1 + 1 = 2.
            new CombinedTransfer(a, a).getTransfertFunction(new[] { 100.0, 200.0 }, out t);
            Assert.Equal(2, t[0].amplitude, 12);
            Assert.Equal(170, t[0].phase, 9);
            // From 170° to -170° is a jump of -340°, so 360° is added and the second phase reads
            // 190°.
            Assert.Equal(190, t[1].phase, 9);
        }
    }
}
