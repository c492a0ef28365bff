/*
 * Tests the buffer classes that move audio between raw per-channel sample memory and per-channel
 * arrays of doubles. Input tests pin managed arrays, pass their addresses to StreamInputBuffers
 * through SetRawBuffers, and compare the doubles it yields. Output tests queue gain-scaled buffers
 * on StreamOutputBuffers and read back, through WriteOut, what ConvertAudioBufferToRaw writes.
 * Integer formats map full scale to ±1.0, so int.MinValue reads as -1.0 and 0x40000000 as 0.5.
 */
using System;
using System.Runtime.InteropServices;
using Fenvitro.Briverel.StreamService;
using Xunit;

namespace BRIVEREL.Tests
{
    public class StreamBuffersTests
    {
        /// <summary>
        /// Builds the buffer the output side queues; its gain scales every sample when the queued
        /// buffers of a channel are summed.
        /// </summary>
        static AudioBuffer Buffer(double gain, params double[] data)
        {
            return new AudioBuffer { gain = gain, data = data };
        }

        /// <summary>
        /// Compares lengths first, so a short result fails plainly, then each sample to 12 decimal
        /// places.
        /// </summary>
        static void AssertClose(double[] expected, double[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++) { Assert.Equal(expected[i], actual[i], 12); }
        }

        /// <summary>
        /// Allocates one unmanaged block per channel, lets ConvertAudioBufferToRaw fill them, and
        /// copies them back one channel after another into a single array; samples counts values of
        /// T, so reading two 4-byte samples as bytes passes 8.
        /// </summary>
        static T[] WriteOut<T>(StreamOutputBuffers outputs, int channels, int samples) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr[] pointers = new IntPtr[channels];
            // AllocHGlobal does not zero the memory, so every value a test expects, silence
            // included, must have been written by the conversion.
            for (int c = 0; c < channels; c++) { pointers[c] = Marshal.AllocHGlobal(size * samples); }
            try
            {
                outputs.ConvertAudioBufferToRaw(pointers);
                T[] all = new T[channels * samples];
                for (int c = 0; c < channels; c++)
                {
                    for (int i = 0; i < samples; i++)
                    {
                        all[c * samples + i] = (T)Marshal.PtrToStructure(pointers[c] + i * size, typeof(T));
                    }
                }
                return all;
            }
            finally
            {
                // Frees every block even when the conversion throws.
                foreach (IntPtr p in pointers) { Marshal.FreeHGlobal(p); }
            }
        }

        [Fact]
        public void InputBuffersConvertInt32LsbAndFloat32LsbToDoubles()
        {
            // Pinning keeps each array's address fixed for as long as the input buffers read from
            // it.
            GCHandle ints = GCHandle.Alloc(new int[] { int.MinValue, 0x40000000, 0 }, GCHandleType.Pinned);
            GCHandle floats = GCHandle.Alloc(new float[] { 0.25f, -0.5f, 1.5f }, GCHandleType.Pinned);
            try
            {
                var asInt = new StreamInputBuffers(1, 3, AsioSampleType.Int32LSB);
                asInt.SetRawBuffers(new[] { ints.AddrOfPinnedObject() });
                AssertClose(new[] { -1.0, 0.5, 0.0 }, asInt[0].data);

                var asFloat = new StreamInputBuffers(1, 3, AsioSampleType.Float32LSB);
                asFloat.SetRawBuffers(new[] { floats.AddrOfPinnedObject() });
                AssertClose(new[] { 0.25, -0.5, 1.5 }, asFloat.getAudioBuffer(0).data);
                // Assert.Throws matches the exact type, so a derived exception type thrown for the
                // missing channel would fail this check.
                Assert.Throws<Exception>(() => asFloat.getAudioBuffer(1));
            }
            finally
            {
                ints.Free();
                floats.Free();
            }
        }

        [Fact]
        public void PaddedBigEndianInt32KeepsTheSampleInTheLowBits()
        {
            // Int32MSB16: -0.5 and 0.5 as 16-bit samples in big-endian 32-bit words.
            GCHandle raw = GCHandle.Alloc(new byte[] { 0xFF, 0xFF, 0xC0, 0x00, 0x00, 0x00, 0x40, 0x00 }, GCHandleType.Pinned);
            try
            {
                var inputs = new StreamInputBuffers(1, 2, AsioSampleType.Int32MSB16);
                inputs.SetRawBuffers(new[] { raw.AddrOfPinnedObject() });
                AssertClose(new[] { -0.5, 0.5 }, inputs[0].data);
            }
            finally
            {
                raw.Free();
            }

            // Writing the same values back must give the same bytes, so reading and writing share
            // one layout.
            var outputs = new StreamOutputBuffers(1, 2, AsioSampleType.Int32MSB16);
            outputs.AddBuffer(0, Buffer(1.0, -0.5, 0.5));
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xC0, 0x00, 0x00, 0x00, 0x40, 0x00 }, WriteOut<byte>(outputs, 1, 8));
        }

        [Fact]
        public void InputBuffersConvertAgainAfterNewRawPointers()
        {
            GCHandle first = GCHandle.Alloc(new short[] { 0x4000 }, GCHandleType.Pinned);
            GCHandle second = GCHandle.Alloc(new short[] { -0x2000 }, GCHandleType.Pinned);
            try
            {
                var inputs = new StreamInputBuffers(1, 1, AsioSampleType.Int16LSB);
                inputs.SetRawBuffers(new[] { first.AddrOfPinnedObject() });
                Assert.Equal(0.5, inputs[0].data[0], 12);
                // The second pointer must be read anew: on the 16-bit scale of 32768, 0x4000 gives
                // 0.5 and -0x2000 gives -0.25.
                inputs.SetRawBuffers(new[] { second.AddrOfPinnedObject() });
                Assert.Equal(-0.25, inputs[0].data[0], 12);
            }
            finally
            {
                first.Free();
                second.Free();
            }
        }

        [Fact]
        public void OutputBuffersSumQueuedBuffersPerChannelAndWriteSilenceElsewhere()
        {
            var outputs = new StreamOutputBuffers(3, 2, AsioSampleType.Float32LSB);
            outputs.AddBuffer(0, Buffer(1.0, 0.25, 0.5));
            outputs.AddBuffer(0, Buffer(0.5, 0.5, -1.0));
            outputs.AddBuffer(0, Buffer(2.0, 0.125, 0.0));
            outputs.AddBuffer(2, Buffer(0.5, 1.0, -1.0));

            // Channel 0 sums gain times sample: 1·0.25 + 0.5·0.5 + 2·0.125 = 0.75, and 1·0.5 +
            // 0.5·(-1) + 2·0 = 0. Channel 1 has nothing queued and gets zeros, and channel 2 gets
            // 0.5 and -0.5.
            float[] raw = WriteOut<float>(outputs, 3, 2);

            Assert.Equal(new float[] { 0.75f, 0.0f, 0f, 0f, 0.5f, -0.5f }, raw);

            // A muted first buffer adds nothing; the ones after it still count.
            var muted = new StreamOutputBuffers(1, 1, AsioSampleType.Float32LSB);
            muted.AddBuffer(0, Buffer(0.0, 0.5));
            muted.AddBuffer(0, Buffer(1.0, 0.25));
            muted.AddBuffer(0, Buffer(0.5, 0.5));
            // Here 0·0.5 + 1·0.25 + 0.5·0.5 gives 0.5.
            Assert.Equal(new[] { 0.5f }, WriteOut<float>(muted, 1, 1));
        }

        [Fact]
        public void OutputBuffersSaturateIntegerSamples()
        {
            var outputs = new StreamOutputBuffers(1, 3, AsioSampleType.Int32LSB);
            outputs.AddBuffer(0, Buffer(2.0, 1.0, -1.0, 0.25));

            // Gain 2 takes 1.0 to 2.0 and -1.0 to -2.0, both beyond full scale, so they clamp to
            // int.MaxValue and int.MinValue, while 0.25 becomes 0.5, or 0x40000000.
            int[] raw = WriteOut<int>(outputs, 1, 3);

            Assert.Equal(new[] { int.MaxValue, int.MinValue, 0x40000000 }, raw);
        }

        [Fact]
        public void OutputBuffersForgetQueuedBuffersOnReset()
        {
            var outputs = new StreamOutputBuffers(1, 1, AsioSampleType.Float32LSB);
            outputs.AddBuffer(0, Buffer(1.0, 0.5));
            // After the reset nothing is queued, so the channel is written as silence.
            outputs.ResetOutputBuffers();

            Assert.Equal(new[] { 0f }, WriteOut<float>(outputs, 1, 1));
        }

        [Fact]
        public void OutputBuffersRefuseChannelOutOfRange()
        {
            var outputs = new StreamOutputBuffers(2, 1, AsioSampleType.Int32LSB);

            // Valid channels run from 0 to the count minus one, so both 2 and -1 lie outside a
            // two-channel set.
            Assert.Throws<Exception>(() => outputs.AddBuffer(2, Buffer(1.0, 0.0)));
            Assert.Throws<Exception>(() => outputs.AddBuffer(-1, Buffer(1.0, 0.0)));
        }
    }
}
