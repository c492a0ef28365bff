/*
 * Runs the gain-ramp, delay and polarity filters on short hand-built buffers and checks sample
 * values. Each run follows the reset-then-process order the Process helper keeps. A filter that is
 * not yet Running takes a new setting at once, while a Running one ramps to it, so each test sets
 * state before changing a parameter.
 */
using Fenvitro.Briverel.Models;
using Fenvitro.Briverel.StreamService;
using Numerics;
using Xunit;

namespace BRIVEREL.Tests
{
    public class DspFilterTests
    {
        static AudioBuffer Constant(int length, double value)
        {
            // gain is left unset on these buffers.
            var buffer = new AudioBuffer { data = new double[length] };
            for (int i = 0; i < length; i++) { buffer.data[i] = value; }
            return buffer;
        }

        static AudioBuffer Process(IFilter filter, AudioBuffer input)
        {
            AudioBuffer output;
            filter.RT_ResetOutputBuffers();
            filter.RT_ProcessBuffer(input, out output);
            return output;
        }

        [Fact]
        public void GainRampAppliesTheGainAndRampsToANewTarget()
        {
            var gain = new GainRampFilter { bufferSize = 64 };
            gain.GainDb = -20;
            // −20 dB is 0.1 in amplitude, and since the filter is not Running the gain applies
            // from the first sample.
            Assert.Equal(0.1, Process(gain, Constant(64, 1.0)).data[10], 12);

            // Now Running, the change to 0 dB ramps: it rises strictly over the first 32 of 64
            // samples and holds 1.0 from sample 32.
            gain.state = FilterState.State.Running;
            gain.GainDb = 0;
            double[] ramp = Process(gain, Constant(64, 1.0)).data;
            for (int i = 1; i < 32; i++) { Assert.True(ramp[i] > ramp[i - 1]); }
            Assert.True(ramp[0] > 0.1 && ramp[31] < 1.0);
            Assert.Equal(1.0, ramp[32], 12);
            Assert.Equal(1.0, ramp[63], 12);
        }

        [Fact]
        public void GainRampAfterANullBlockStartsAtTheTargetGain()
        {
            var gain = new GainRampFilter { bufferSize = 4 };
            gain.state = FilterState.State.Running;
            // A null input block gives a null output.
            Assert.Null(Process(gain, null));

            AudioBuffer input = Constant(4, 0.5);
            // After the null block the gain stays at its 0 dB target, so the samples pass
            // unchanged with no ramp.
            Assert.Equal(new[] { 0.5, 0.5, 0.5, 0.5 }, Process(gain, input).data);
        }

        [Fact]
        public void DelayShiftsTheInputByTheDelayInSamples()
        {
            var delay = new DelayFilter { sampleRate = 1000, bufferSize = 4 };
            // 3 ms at 1000 Hz is 3 samples, so the impulse at index 0 appears at index 3; the next
            // block shows the delay line carries nothing else.
            delay.delayMs = 3;
            delay.state = FilterState.State.Running;

            var impulse = new AudioBuffer { data = new double[] { 1, 0, 0, 0 } };
            Assert.Equal(new double[] { 0, 0, 0, 1 }, Process(delay, impulse).data);
            Assert.Equal(new double[] { 0, 0, 0, 0 }, Process(delay, Constant(4, 0)).data);
        }

        [Fact]
        public void PolarityFadesToTheInvertedSignalThenInvertsIt()
        {
            var polarity = new PolarityFilter { bufferSize = 4 };
            polarity.Inverted = true;

            double[] fade = Process(polarity, Constant(4, 1.0)).data;
            // The fade runs linearly from +1 toward −1 as 1 − 2·i/4, ending at −0.5; the second
            // buffer is fully inverted.
            Assert.Equal(new[] { 1.0, 0.5, 0.0, -0.5 }, fade);
            Assert.Equal(new[] { -1.0, -2.0, -3.0, -4.0 }, Process(polarity, new AudioBuffer { data = new double[] { 1, 2, 3, 4 } }).data);
        }
    }
}
