/*
 * Checks the biquad designs by their responses. Each test sets coefficients through a Set or
 * Design method, then reads amplitude and phase at chosen frequencies through
 * getTransfertFunction, using the dB and phase helpers below. One test instead runs a sine through
 * the real-time buffer path. All filters run at 48 kHz, so Nyquist is 24 kHz and 23900 Hz lies
 * just below it. An int third argument to Assert.Equal is a count of decimal places; a double one,
 * as in the cascade test, is an absolute tolerance.
 */
using System;
using Fenvitro.Briverel.Models;
using Fenvitro.Briverel.StreamService;
using Numerics;
using Xunit;

namespace BRIVEREL.Tests
{
    // IIRFilter is not tested here: it holds a WPF Color and implements IHandle (DrawingContext,
    // Point), so it does not load under Mono.
    public class BiquadFilterTests
    {
        const int Fs = 48000;

        /// <summary>
        /// Only sampleRate is set here; every design call also takes Fs, so the two agree.
        /// </summary>
        static BiquadFilter Filter()
        {
            return new BiquadFilter { sampleRate = Fs };
        }

        // Response of a cascade at one frequency, in dB and degrees.
        static double Db(double frequency, params BiquadFilter[] cascade)
        {
            // Amplitudes of cascaded stages multiply, so their dB values add; starting at 1 makes
            // an empty cascade read 0 dB.
            double amplitude = 1;
            foreach (BiquadFilter f in cascade)
            {
                PolarComplex[] t;
                // A single frequency is asked for, so t holds exactly one polar value.
                f.getTransfertFunction(new[] { frequency }, out t);
                amplitude *= t[0].amplitude;
            }
            // Example: two stages of amplitude 0.5 give 0.25, about −12.04 dB.
            return 20 * Math.Log10(amplitude);
        }

        static double Phase(BiquadFilter f, double frequency)
        {
            PolarComplex[] t;
            f.getTransfertFunction(new[] { frequency }, out t);
            // Phase comes back in degrees, as the all-pass test's 180 and −90 show.
            return t[0].phase;
        }

        [Fact]
        public void PeakingEqHasItsGainAtTheCentreAndNoneFarAway()
        {
            BiquadFilter f = Filter();
            // At 1000 Hz the full 6 dB must show to six decimals, while 20 Hz and 20 kHz, far from
            // it, stay within one decimal of 0 dB.
            f.SetPeakingEq(1000, 6, 2, Fs);

            Assert.Equal(6, Db(1000, f), 6);
            Assert.Equal(0, Db(20, f), 1);
            Assert.Equal(0, Db(20000, f), 1);
        }

        [Fact]
        public void ProcessingASineAppliesThePeakingGain()
        {
            const int size = 480;
            BiquadFilter f = Filter();
            // bufferSize must match the 480-sample input buffers built below.
            f.bufferSize = size;
            f.SetPeakingEq(1000, -12, 1, Fs);

            // 20 buffers (0.2 s) let the filter settle; the last one is measured.
            double peak = 0;
            for (int b = 0; b < 20; b++)
            {
                var input = new AudioBuffer { gain = 1, data = new double[size] };
                // The phase continues through b * size + i, so the tone is unbroken across
                // buffers; 1000 Hz at 48 kHz is 48 samples per period, so each buffer holds
                // exactly ten periods.
                for (int i = 0; i < size; i++) { input.data[i] = Math.Sin(2 * Math.PI * 1000 * (b * size + i) / Fs); }
                // Output buffers are reset before every process call, the same order the other
                // test files' Process helpers keep.
                f.RT_ResetOutputBuffers();
                AudioBuffer output;
                f.RT_ProcessBuffer(input, out output);
                // peak restarts on each pass, so only the last, settled buffer counts.
                peak = 0;
                foreach (double x in output.data) { peak = Math.Max(peak, Math.Abs(x)); }
            }

            // −12 dB is 10^(−12/20) ≈ 0.2512 in amplitude, checked to three decimals.
            Assert.Equal(Math.Pow(10, -12.0 / 20), peak, 3);
        }

        [Fact]
        public void LowPassesPassDcAndCutNearNyquist()
        {
            BiquadFilter butterworth = Filter(), onePole = Filter(), withQ = Filter();
            butterworth.SetButterworthLowPass(1000, Fs);
            onePole.SetOnePoleLowPass(1000, Fs);
            withQ.SetLowPass(1000, 4, Fs);

            foreach (BiquadFilter f in new[] { butterworth, onePole, withQ })
            {
                // At 0 Hz (DC) every low-pass must give exactly unity gain.
                Assert.Equal(0, Db(0, f), 6);
                Assert.True(Db(23900, f) < -40);
            }
            // Butterworth and one-pole both sit at −3.01 dB, half power, at the corner; the Q 4
            // design peaks there at 20·log10(4) ≈ 12.04 dB.
            Assert.Equal(-3.01, Db(1000, butterworth), 2);
            Assert.Equal(-3.01, Db(1000, onePole), 2);
            Assert.Equal(20 * Math.Log10(4), Db(1000, withQ), 6);
        }

        [Fact]
        public void ScaledMatchedLowPassIsTheDesignAtQOverScale()
        {
            BiquadFilter design = Filter(), scaled = Filter();
            // Magnitude and phase must agree to nine decimals below, at and above the 2000 Hz
            // corner, so these two calls must yield the same response.
            design.DesignMatchedLowPass(2000, 0.5, Fs);
            scaled.SetMatchedLowPassScaled(2000, 2, 1, Fs);

            foreach (double f in new[] { 100.0, 2000, 10000 })
            {
                Assert.Equal(Db(f, design), Db(f, scaled), 9);
                Assert.Equal(Phase(design, f), Phase(scaled, f), 9);
            }
        }

        [Fact]
        public void HighPassesCutDcAndPassNearNyquist()
        {
            BiquadFilter butterworth = Filter(), onePole = Filter(), withQ = Filter();
            butterworth.SetButterworthHighPass(1000, Fs);
            onePole.SetOnePoleHighPass(1000, Fs);
            withQ.SetHighPass(1000, 4, Fs);

            foreach (BiquadFilter f in new[] { butterworth, onePole, withQ })
            {
                // 10 Hz is about 6.6 octaves under the 1000 Hz corner, so even a one-pole's 6 dB
                // per octave cuts close to 40 dB, past the −30 dB bound.
                Assert.True(Db(10, f) < -30);
                Assert.Equal(0, Db(23900, f), 2);
            }
            Assert.Equal(-3.01, Db(1000, butterworth), 2);
            Assert.Equal(-3.01, Db(1000, onePole), 2);
            Assert.Equal(20 * Math.Log10(4), Db(1000, withQ), 6);
        }

        [Fact]
        public void ShelvesLiftTheirSideAndLeaveTheOther()
        {
            BiquadFilter low = Filter(), high = Filter();
            // A shelf reaches half its gain in dB at its corner: 6 dB gives 3 dB at 500 Hz, and −9
            // dB gives −4.5 dB at 5000 Hz.
            low.SetLowShelf(500, 6, 0.707, Fs);
            high.SetHighShelf(5000, -9, 0.707, Fs);

            Assert.Equal(6, Db(0, low), 6);
            Assert.Equal(3, Db(500, low), 6);
            Assert.Equal(0, Db(23900, low), 2);

            Assert.Equal(0, Db(0, high), 6);
            Assert.Equal(-4.5, Db(5000, high), 6);
            Assert.Equal(-9, Db(23900, high), 2);
        }

        [Fact]
        public void AllPassesKeepTheAmplitudeAndTurnThePhase()
        {
            BiquadFilter second = Filter(), first = Filter();
            second.SetAllPass(1000, 0.707, Fs);
            first.SetFirstOrderAllPass(1000, Fs);

            foreach (double f in new[] { 20.0, 1000, 15000 })
            {
                // Both all-passes stay at 0 dB everywhere. The second-order one turns ±180° at its
                // centre, so only the magnitude of the phase is checked; the first-order one turns
                // −90°.
                Assert.Equal(0, Db(f, second), 9);
                Assert.Equal(0, Db(f, first), 9);
            }
            Assert.Equal(180, Math.Abs(Phase(second, 1000)), 6);
            Assert.Equal(-90, Phase(first, 1000), 6);
        }

        [Theory]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(8)]
        public void ButterworthStagesCascadeToTheOrdersSlope(int order)
        {
            // order/2 pole-pair stages, plus a one-pole section for an odd order.
            BiquadFilter[] lowPass = new BiquadFilter[(order + 1) / 2];
            // (order + 1) / 2 stages: order 3 gives two stages, one pole pair plus a one-pole;
            // order 8 gives four pairs.
            BiquadFilter[] highPass = new BiquadFilter[(order + 1) / 2];
            for (int stage = 0; stage < lowPass.Length; stage++)
            {
                lowPass[stage] = Filter();
                highPass[stage] = Filter();
                // Stages below order / 2 take the pole-pair design for their index; only an odd
                // order reaches the else branch, for its last stage.
                if (stage < order / 2)
                {
                    lowPass[stage].SetButterworthLowPassStage(500, order, stage, Fs);
                    highPass[stage].SetButterworthHighPassStage(2000, order, stage, Fs);
                }
                else
                {
                    lowPass[stage].SetOnePoleLowPass(500, Fs);
                    highPass[stage].SetOnePoleHighPass(2000, Fs);
                }
            }

            // Flat in the pass band, −3 dB at the corner, 6 dB per order and octave beyond (the
            // bilinear transform steepens the low-pass a little towards Nyquist).
            Assert.Equal(0, Db(50, lowPass), 2);
            Assert.Equal(-3.01, Db(500, lowPass), 2);
            // The tolerance grows by 0.2 dB per order; for order 8, the octave from 2000 to 4000
            // Hz must drop 48 ± 1.6 dB.
            Assert.Equal(-6 * order, Db(4000, lowPass) - Db(2000, lowPass), 0.2 * order);
            Assert.Equal(0, Db(20000, highPass), 2);
            Assert.Equal(-3.01, Db(2000, highPass), 2);
            // The high-pass slope is taken over the octave from 250 down to 125 Hz, three to four
            // octaves under its 2000 Hz corner.
            Assert.Equal(-6 * order, Db(125, highPass) - Db(250, highPass), 0.2 * order);
        }
    }
}
