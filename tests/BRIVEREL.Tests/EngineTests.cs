/*
 * Exercises the engine's routing filters. These are solo/mute members sharing one group, channel
 * output and input filters over ASIO sample buffers in unmanaged memory, and the VU meter's peak
 * reading. Every call follows reset-then-process, and a null output stands for silence.
 */
using System;
using System.Runtime.InteropServices;
using Fenvitro.Briverel.Models;
using Fenvitro.Briverel.StreamService;
using Xunit;

namespace BRIVEREL.Tests
{
    public class EngineTests
    {
        static AudioBuffer Process(IFilter filter, AudioBuffer input)
        {
            AudioBuffer output;
            filter.RT_ResetOutputBuffers();
            filter.RT_ProcessBuffer(input, out output);
            return output;
        }

        static AudioBuffer Ones(int length)
        {
            var buffer = new AudioBuffer { data = new double[length] };
            for (int i = 0; i < length; i++) { buffer.data[i] = 1.0; }
            return buffer;
        }

        [Fact]
        public void SoloInAGroupSilencesTheOthersAndUnsoloRestoresThem()
        {
            var group = new SoloMuteGroupManager();
            var soloed = new SoloMuteFilter { bufferSize = 64 };
            var other = new SoloMuteFilter { bufferSize = 64 };
            // Registering both in one group is what lets solo on one member switch the other into
            // soloMode.
            group.Register(soloed);
            group.Register(other);
            soloed.state = FilterState.State.Running;
            other.state = FilterState.State.Running;

            soloed.solo = true;
            Assert.True(other.soloMode);
            AudioBuffer input = Ones(64);
            // The soloed member passes the very same buffer object, not a copy.
            Assert.Same(input, Process(soloed, input));
            // The other member fades out over one buffer, 1.0 at sample 0 and 0.5 at sample 32 of
            // 64, then gives null for following blocks.
            double[] fadeOut = Process(other, input).data;
            Assert.Equal(1.0, fadeOut[0]);
            Assert.Equal(0.5, fadeOut[32]);
            Assert.Null(Process(other, input));

            soloed.solo = false;
            Assert.False(other.soloMode);
            // Unsolo fades back in from 0, reaching 0.5 at the middle, and the next block passes
            // the input buffer itself.
            double[] fadeIn = Process(other, input).data;
            Assert.Equal(0.0, fadeIn[0]);
            Assert.Equal(0.5, fadeIn[32]);
            Assert.Same(input, Process(other, input));
        }

        [Fact]
        public void UnregisteredMemberLeavesSoloMode()
        {
            var group = new SoloMuteGroupManager();
            var soloed = new SoloMuteFilter();
            var other = new SoloMuteFilter();
            group.Register(soloed);
            group.Register(other);
            soloed.solo = true;

            // Unregistering takes a member out of soloMode even while another member is still
            // soloed.
            group.Unregister(other);
            Assert.False(other.soloMode);
            group.Unregister(soloed);
            Assert.False(soloed.soloMode);
        }

        [Fact]
        public void ChannelOutputQueuesIntoItsChannelAndIgnoresAChannelTheCardLacks()
        {
            // Each raw block below is 8 bytes, two little-endian 32-bit floats, matching these
            // buffers.
            var outputs = new StreamOutputBuffers(2, 2, AsioSampleType.Float32LSB);
            var channel = new ChannelOutputFilter { number = 1, RT_outputBuffers = outputs };
            var buffer = new AudioBuffer { data = new double[] { 0.5, -0.5 } };

            Assert.Same(buffer, Process(channel, buffer));
            // The card has channels 0 and 1 only, so channel 2 writes nothing, yet the filter
            // still returns its input.
            channel.number = 2;
            Assert.Same(buffer, Process(channel, buffer));

            IntPtr[] raw = { Marshal.AllocHGlobal(8), Marshal.AllocHGlobal(8) };
            try
            {
                outputs.ConvertAudioBufferToRaw(raw);
                float[] first = new float[2], second = new float[2];
                Marshal.Copy(raw[0], first, 0, 2);
                Marshal.Copy(raw[1], second, 0, 2);
                // Channel 0 received nothing and converts to zeros; channel 1 holds the queued
                // samples.
                Assert.Equal(new[] { 0f, 0f }, first);
                Assert.Equal(new[] { 0.5f, -0.5f }, second);
            }
            finally
            {
                Marshal.FreeHGlobal(raw[0]);
                Marshal.FreeHGlobal(raw[1]);
            }
        }

        [Fact]
        public void ChannelInputReadsItsChannelAndNothingForNoneOrAMissingChannel()
        {
            // Pinning keeps the array at a fixed address so it can serve as raw input; Free in
            // finally releases it.
            GCHandle samples = GCHandle.Alloc(new float[] { 0.25f, 0.75f }, GCHandleType.Pinned);
            try
            {
                var inputs = new StreamInputBuffers(2, 1, AsioSampleType.Float32LSB);
                IntPtr p = samples.AddrOfPinnedObject();
                // Both channel pointers point into the same array, the second at byte offset 4, so
                // channel 1's first sample is 0.75.
                inputs.SetRawBuffers(new[] { p, p + 4 });
                var channel = new ChannelInputFilter { number = 1, RT_inputBuffers = inputs };

                // The input filter reads from its channel, not from the block handed in, so null
                // is passed.
                Assert.Equal(0.75, Process(channel, null).data[0], 6);
                channel.number = -1;
                // −1 (no channel) and 2 (past the card's channels) both give null.
                Assert.Null(Process(channel, null));
                channel.number = 2;
                Assert.Null(Process(channel, null));
            }
            finally
            {
                samples.Free();
            }
        }

        [Fact]
        public void VumeterPassesAudioAndReportsThePeak()
        {
            var meter = new VumeterFilter();
            var buffer = new AudioBuffer { gain = 0.5, data = new double[] { 0.25, -1.0, 0.5 } };

            Assert.Same(buffer, Process(meter, buffer));
            // The buffer's gain counts: the largest magnitude is 1.0, times 0.5 gives
            // 20·log10(0.5) ≈ −6.0206 dB.
            Assert.Equal(-6.0206, meter.peakDb, 3);
            Assert.Null(Process(meter, null));
            // A null block sets the reading to SilenceDb.
            Assert.Equal(VumeterFilter.SilenceDb, meter.peakDb);
        }
    }
}
