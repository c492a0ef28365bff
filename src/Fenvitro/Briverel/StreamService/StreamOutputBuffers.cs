/*
 * Mixes any number of gain-scaled audio buffers per output and writes each mix into native output
 * memory, in the sample encoding chosen at construction. Callers clear the per-output lists with
 * ResetOutputBuffers, register buffers with AddBuffer, then call ConvertAudioBufferToRaw. That
 * method walks each list, sums its entries through the two AddAudioBuffers overloads into one
 * shared scratch buffer, and passes the result to the encoding overload of ConvertBufferToRaw. An
 * output with no buffers gets silence from the other overload. The conversion does not clear the
 * lists, so skipping the reset makes earlier buffers mix again on the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenvitro.Briverel.StreamService
{
    public class StreamOutputBuffers
    {
        /// <summary>
        /// Samples written per output on each conversion, and the length of TempBuffer, which the
        /// mixing checks buffers against.
        /// </summary>
        private int BuffersSize;
        /// <summary>
        /// Selects the branch in both ConvertBufferToRaw overloads, and so the byte layout written
        /// for every sample.
        /// </summary>
        private AsioSampleType AsioSampleType;
        /// <summary>
        /// One list per output, indexed like the native pointer array; entries stay until
        /// ResetOutputBuffers and may be null, which the mix skips.
        /// </summary>
        private List<AudioBuffer>[] Buffers;
        /// <summary>
        /// Scratch mix target shared by all outputs; each output with two or more buffers
        /// overwrites it, so its contents hold only until the next output is processed.
        /// </summary>
        private AudioBuffer TempBuffer;

        private int count;
        /// <summary>
        /// Number of outputs, equal to Buffers.Length; it bounds AddBuffer's index and the outputs
        /// that get converted.
        /// </summary>
        public int Count { get {return count;} private set { count = value;} }

        public StreamOutputBuffers(int numberOrBuffers, int buffersSize, AsioSampleType asioSampleType)
        {
            this.Count = numberOrBuffers;
            this.BuffersSize = buffersSize;
            this.AsioSampleType = asioSampleType;
            TempBuffer = new AudioBuffer();
            // TempBuffer holds exactly BuffersSize samples, the length that mixed buffers must
            // match.
            TempBuffer.data = new double[BuffersSize];
            Buffers = new List<AudioBuffer>[numberOrBuffers];
            for (int n = 0; n < numberOrBuffers; n++)
            {
                List<AudioBuffer> l = new List<AudioBuffer>();
                // Pre-sizes each list so that adding up to 64 buffers per output does not grow it.
                l.Capacity = 64;
                Buffers[n] = l;
            }
        }

        public void ResetOutputBuffers()
        {
            for (int n = 0; n < Buffers.Length; n++)
            {
                // Clear empties each list but keeps its capacity, so refilling does not
                // reallocate.
                Buffers[n].Clear();
            }
        }
        
        /// <summary>
        /// Precondition: currentOutputBuffers has at least Count entries, each pointing at room for
        /// BuffersSize samples in the selected encoding, and every added buffer holds at least
        /// BuffersSize samples. Only TempBuffer and the native memory are written.
        /// </summary>
        public void ConvertAudioBufferToRaw(IntPtr[] currentOutputBuffers)
        {
            for (int n = 0; n < this.Count; n++)
            {
                // first stays true until a non-null buffer is seen; useTemp is true while the
                // accumulation is still the caller's first buffer rather than TempBuffer.
                bool first = true, useTemp = true;
                AudioBuffer accumulationBuffer = null;
                for (int k = 0; k < Buffers[n].Count; k++)
                {
                    if (Buffers[n][k] != null)
                    {
                        if (first) // first
                        {
                            // The first buffer is used as is, without copying, so a single-buffer
                            // output is converted straight from the caller's data with its own
                            // gain.
                            first = false; useTemp = true; accumulationBuffer = Buffers[n][k];
                            continue;
                        }

                        // Once TempBuffer holds a sum, each later buffer is added into it in
                        // place. Example: gains 0.5, 0.25 and 2 give TempBuffer gain 1 with
                        // factors 0.5, 0.25 and 2.
                        if (useTemp) // last was first
                        {
                            useTemp = false;
                            // Second buffer: the weighted sum of both goes into TempBuffer, which
                            // leaves the caller's buffers unchanged.
                            AddAudioBuffers(accumulationBuffer, Buffers[n][k], TempBuffer);
                            accumulationBuffer = TempBuffer;
                            continue;
                        }
                        // else last was temp
                        AddAudioBuffers(Buffers[n][k], TempBuffer);                                               
                    }
                }
                // No non-null buffer for this output, so its native buffer is filled with silence
                // rather than left holding old data.
                if (first) //no buffers added
                {
                    ConvertBufferToRaw(currentOutputBuffers[n], BuffersSize);
                }
                else
                {
                    ConvertBufferToRaw(currentOutputBuffers[n], accumulationBuffer, BuffersSize);
                }
            }      
        }

        public void AddBuffer(int n, AudioBuffer buffer)
        {
            // Valid indices are 0 to Count-1; any other index throws before a list is touched.
            if (n < 0 || n >= this.Count) {throw new Exception("Error: Output index not valid");}
            // The buffer is stored by reference, so its data and gain are read at conversion time,
            // not when it is added.
            Buffers[n].Add(buffer);
        }

        /// <summary>
        /// Writes inputBuffer1 plus inputBuffer2 into outputBuffer at unit gain, each scaled by its own
        /// gain, so a first buffer at gain zero (a muted input) adds nothing and the next ones still
        /// count.
        /// Example: gains 0.5 and 0.25 give outputBuffer.gain 1 and factors 0.5 and 0.25.
        /// </summary>
        private void AddAudioBuffers(AudioBuffer inputBuffer1, AudioBuffer inputBuffer2, AudioBuffer outputBuffer)
        {
            // Throws when the first input's length differs from outputBuffer, which here is
            // TempBuffer with BuffersSize samples; the loop then runs over that length.
            if (inputBuffer1.data.Length != outputBuffer.data.Length)
            {throw new Exception("Error : AddBuffer: input and output buffer length don't match");}
            // The gains are folded into the samples, so the sum carries unit gain and later
            // additions into it can use their own gain directly.
            outputBuffer.gain = 1.0;
            int samples = inputBuffer1.data.Length;
            double[] d1 = inputBuffer1.data;
            double[] d2 = inputBuffer2.data;
            double[] r = outputBuffer.data;
            double gain1 = inputBuffer1.gain;
            double gain = inputBuffer2.gain;
            for (int n = 0; n < samples; n++)
            {
                r[n] = gain1 * d1[n] + gain * d2[n];
            }
        }

        /// <summary>
        /// Adds input into inout in place, scaled by input.gain/inout.gain. Because inout's samples
        /// are multiplied by inout.gain on output, the ratio makes the final value inout.gain*old +
        /// input.gain*input. Example: input.gain 0.5 and inout.gain 1 add 0.5 times each sample. In
        /// this class inout is TempBuffer, whose gain is 1.
        /// </summary>
        private void AddAudioBuffers(AudioBuffer input, AudioBuffer inout)
        {
            // Mismatched lengths throw and leave inout unchanged.
            if (input.data.Length != inout.data.Length) 
                {throw new Exception("Error : AddBuffer: input and output buffer length don't match");}
            int samples = input.data.Length;
            double[] d1 = input.data;
            double[] d2 = inout.data;
            double gain = input.gain/inout.gain;
            for (int n = 0; n < samples; n++)
            {
                d2[n] += gain * d1[n];
            }
        }
       
        /// <summary>
        /// Encodes samples values of audioBuffer.data times its gain into native memory at buffer;
        /// full scale is ±1.0, and the integer forms clamp values beyond it.
        /// </summary>
        unsafe private void ConvertBufferToRaw(IntPtr buffer, AudioBuffer audioBuffer, int samples)
        {
            double[] d1 = audioBuffer.data;
            double gain = audioBuffer.gain;

            if (AsioSampleType == AsioSampleType.Int32LSB)
            { // 1 channel of 32 bit integers, LSB first
                // Example: 0.5 becomes 1073741824; 1.0 clamps to 2147483647.
                for (int n = 0; n < samples; n++)
                {int val = SaturateToInt(gain * d1[n]); ((int*)buffer)[n] = val;}
            }
            else if (AsioSampleType == AsioSampleType.Int16LSB)
            { // 1 channel of 16bit integers, LSB first
                // Example: 0.5 becomes 16384 and -1.0 becomes -32768.
                for (int n = 0; n < samples; n++)
                {short val = SaturateToShort(gain * d1[n]); ((short*)buffer)[n] = val;}
            }
            else if (AsioSampleType == AsioSampleType.Int24LSB)
            { // 1 channel of 24 bit integers in 3 bytes, LSB first
                // Samples are packed three bytes each with no padding, so the pointer advances 3
                // bytes per sample. Example: -1.0 gives -8388608, written as bytes 00 00 80.
                byte* ptrb = (byte*)(buffer);
                for (int n = 0; n < samples; n++)
                {
                    int val = SaturateToInt24(gain * d1[n]);
                    *ptrb++ = (byte)val;
                    *ptrb++ = (byte)(val >> 8);
                    *ptrb++ = (byte)(val >> 16);
                }
            }
            else if (AsioSampleType == AsioSampleType.Float32LSB)
            { // 1 channel of floats (range -1 to 1), LSB first
                for (int n = 0; n < samples; n++)
                {((float*)buffer)[n] = (float)(gain * d1[n]);}
            }
            else if (AsioSampleType == AsioSampleType.Float64LSB)
            { // 1 channel of doubles (range -1 to 1), LSB first
                for (int n = 0; n < samples; n++)
                {((double*)buffer)[n] = gain * d1[n];}
            }
            else if (AsioSampleType == AsioSampleType.Int16MSB)
            { // 1 channel of 16 bit integers, MSB first
                // Byte-wise writes put the high byte first whatever the machine order; sample i
                // takes bytes 2i and 2i+1.
                byte* ptrb = (byte*)buffer;
                for (int i = 0; i < samples; i++)
                {
                    short x = SaturateToShort(gain * d1[i]);
                    int i2 = i * 2;
                    ptrb[i2] = (byte)(x >> 8);
                    ptrb[i2 + 1] = (byte)x;
                }
            }
            else if (AsioSampleType == AsioSampleType.Int24MSB)
            { // 1 channel of 24 bit integers in 3 bytes, MSB first
                byte* ptrb = (byte*)buffer;
                for (int i = 0; i < samples; i++)
                {
                    int x = SaturateToInt24(gain * d1[i]);
                    // Sample i starts at byte 3i, high byte first.
                    int i2 = i*3;
                    ptrb[i2] = (byte)(x >> 16);
                    ptrb[i2 + 1] = (byte)(x >> 8);
                    ptrb[i2 + 2] = (byte)x;
                }
            }
            else if ((AsioSampleType == AsioSampleType.Int32MSB) || (AsioSampleType == AsioSampleType.Int32MSB16) || (AsioSampleType == AsioSampleType.Int32MSB18) || (AsioSampleType == AsioSampleType.Int32MSB20) || (AsioSampleType == AsioSampleType.Int32MSB24))
            { // 32 bits audio, the sample in the low bits as in the LSB forms, actual bit depth 16, 18, 20 or 24 bits, but stored in 32 bits MSB bytes-wise
                byte* ptrb = (byte*)buffer;
                if (AsioSampleType == AsioSampleType.Int32MSB)
                {
                    for (int i = 0; i < samples; i++)
                    {
                        int x = SaturateToInt(gain * d1[i]);
                        int i2 = i * 4;
                        // Four bytes per sample, high byte first. Example: 0.5 gives 0x40000000,
                        // written as bytes 40 00 00 00.
                        ptrb[i2] = (byte)(x >> 24);
                        ptrb[i2 + 1] = (byte)(x >> 16);
                        ptrb[i2 + 2] = (byte)(x >> 8);
                        ptrb[i2 + 3] = (byte)x;
                    }
                }
                else
                { // could use only shifts 
                    // The depth comes from the type; Int32MSB24 is the remaining case and gets 24.
                    int bitdepth = AsioSampleType == AsioSampleType.Int32MSB16 ? 16 : (AsioSampleType == AsioSampleType.Int32MSB18 ? 18 : (AsioSampleType == AsioSampleType.Int32MSB20 ? 20 : 24));
                    // Full scale for the depth. Example: 18 bits gives gain2 131072, range
                    // -131072..131071.
                    int gain2 = 1 << (bitdepth - 1);
                    int maxval = gain2 - 1;
                    int minval = -gain2;
                    for (int i = 0; i < samples; i++)
                    {
                        // Rounds after scaling to the depth, then clamps, so 1.0 at 16 bits gives
                        // 32768 and clamps to 32767.
                        int x = (int)Math.Round(gain * d1[i] * gain2);
                        if (x > maxval) { x = maxval; } else if (x < minval) { x = minval; }
                        int i2 = i * 4;
                        // The int is written high byte first, so the sample sits in the low bits
                        // and the top bytes carry its sign. Example: 18 bits and -1.0 give
                        // -131072, written as bytes FF FE 00 00.
                        ptrb[i2] = (byte)(x >> 24);
                        ptrb[i2 + 1] = (byte)(x >> 16);
                        ptrb[i2 + 2] = (byte)(x >> 8);
                        ptrb[i2 + 3] = (byte)x;
                    }
                }
            }
            else if (AsioSampleType == AsioSampleType.Int32LSB16 || AsioSampleType == AsioSampleType.Int32LSB18 || AsioSampleType == AsioSampleType.Int32LSB20 || AsioSampleType == AsioSampleType.Int32LSB24)
            { // 32 bits audio, right padded, actual bit depth 16, 18, 20 or 24 bits
                int bitdepth = AsioSampleType == AsioSampleType.Int32LSB16 ? 16 : (AsioSampleType == AsioSampleType.Int32LSB18 ? 18 : (AsioSampleType == AsioSampleType.Int32LSB20 ? 20 : 24));
                // Same range rule as the MSB forms. Example: 20 bits gives gain2 524288 and a
                // range of -524288..524287.
                int gain2 = 1 << (bitdepth - 1);
                int maxval = gain2 - 1;
                int minval = -gain2;
                int* ptrb = (int*)buffer;
                for (int i = 0; i < samples; i++)
                {
                    int x = (int)Math.Round(gain * d1[i] * gain2);
                    if (x > maxval) { x = maxval; } else if (x < minval) { x = minval; }
                    // The clamped value is written as a whole int in machine byte order.
                    ptrb[i] = x;
                }
            }
            else if (AsioSampleType == AsioSampleType.Float32MSB)
            { // IEEE 754 32 bit float, as found on Intel x86 architecture, stored MSB first
                byte* ptrb = (byte*)(buffer);
                for (int i = 0; i < samples; i++)
                {
                    float x = (float)(gain * d1[i]);
                    // Reinterprets the float's bits as an integer so that its four bytes can be
                    // written high byte first.
                    uint v = *(uint*)&x;
                    int i2 = i * 4;
                    ptrb[i2] = (byte)(v >> 24);
                    ptrb[i2 + 1] = (byte)(v >> 16);
                    ptrb[i2 + 2] = (byte)(v >> 8);
                    ptrb[i2 + 3] = (byte)v;
                }
            }
            else if (AsioSampleType == AsioSampleType.Float64MSB)
            { // IEEE 754 64 bit double float, as found on Intel x86 architecture, stored MSB Fist 
                byte* ptrb = (byte*)(buffer);
                for (int i = 0; i < samples; i++)
                {
                    double x = gain * d1[i];
                    // Same approach for the double's eight bytes, highest byte at offset 8i.
                    ulong v = *(ulong*)&x;
                    int i2 = i * 8;
                    ptrb[i2] = (byte)(v >> 56);
                    ptrb[i2 + 1] = (byte)(v >> 48);
                    ptrb[i2 + 2] = (byte)(v >> 40);
                    ptrb[i2 + 3] = (byte)(v >> 32);
                    ptrb[i2 + 4] = (byte)(v >> 24);
                    ptrb[i2 + 5] = (byte)(v >> 16);
                    ptrb[i2 + 6] = (byte)(v >> 8);
                    ptrb[i2 + 7] = (byte)(v);
                }
            }
            else if (AsioSampleType == AsioSampleType.DSDInt8LSB1 || AsioSampleType == AsioSampleType.DSDInt8MSB1 || AsioSampleType == AsioSampleType.DSDInt8NER8)
            { // not implemented
                // DSD samples get silence from the other overload, as does any type not matched
                // above.
                ConvertBufferToRaw(buffer, samples);
            }
            else
            {
                ConvertBufferToRaw(buffer, samples);
            }
        }

        private int SaturateToInt24(double x)
        {
            // Scales to 24-bit full scale and clamps before rounding, so the cast cannot overflow.
            // Example: 0.25 gives 2097152.
            x = x * (1 << 23);
            if (x > 0x7fffff) { return 0x7fffff; }
            else if (x < -0x800000) { return -0x800000; }
            return (int)Math.Round(x);
        }

        private int SaturateToInt(double x)
        {
            // 2^31 is written as a double because 1 << 31 in int evaluates to int.MinValue;
            // clamping happens before the cast.
            x = x * 2147483648.0;
            if (x > int.MaxValue) { return int.MaxValue; }
            else if (x < int.MinValue) { return int.MinValue; }
            return (int)Math.Round(x);
        }

        private short SaturateToShort(double x)
        {
            // Example: 0.25 gives 8192; values at or beyond 1.0 clamp to 32767.
            x = x * (1 << 15);
            if (x > short.MaxValue) { return short.MaxValue; }
            else if (x < short.MinValue) { return short.MinValue; }
            return (short)Math.Round(x);
        }

        /// <summary>
        /// Fills samples values of silence at buffer in the selected encoding. Zero has the same
        /// bytes in either byte order, so the MSB forms can use plain native writes.
        /// </summary>
        unsafe private void ConvertBufferToRaw(IntPtr buffer, int samples)
        {
            if (AsioSampleType == AsioSampleType.Int32LSB)
            { // 32 bit word, LSB first
                for (int n = 0; n < samples; n++)
                {((int*)buffer)[n] = 0;}
            }
            else if (AsioSampleType == AsioSampleType.Int16LSB)
            { // 16 bits audio, LSB first
                for (int n = 0; n < samples; n++)
                {((short*)buffer)[n] = 0;}
            }
            else if (AsioSampleType == AsioSampleType.Int24LSB)
            { // 24 bits audio, LSB first
                byte* ptrb = (byte*)(buffer);
                // Three zero bytes per sample, matching the packed 24-bit layout.
                for (int n = 0; n < samples; n++)
                {
                    *ptrb++ = 0;
                    *ptrb++ = 0;
                    *ptrb++ = 0;
                }
            }
            else if (AsioSampleType == AsioSampleType.Float32LSB)
            { // IEEE 754 32 bit float, as found on Intel x86 architecture, LSB first
                for (int n = 0; n < samples; n++)
                {((float*)buffer)[n] = 0f;}
            }
            else if (AsioSampleType == AsioSampleType.Float64LSB)
            { // IEEE 754 64 bit double float, LSB first
                for (int n = 0; n < samples; n++)
                {((double*)buffer)[n] = 0d;}
            }
            else if (AsioSampleType == AsioSampleType.Int16MSB)
            { // 16 bits audio, MSB first
                for (int i = 0; i < samples; i++)
                {((short*)buffer)[i] = 0;}
            }
            else if (AsioSampleType == AsioSampleType.Int24MSB)
            { // 24 bits audio, MSB first
                byte* ptrb = (byte*)(buffer);
                for (int n = 0; n < samples; n++)
                {
                    *ptrb++ = 0;
                    *ptrb++ = 0;
                    *ptrb++ = 0;
                }
            }
            else if ((AsioSampleType == AsioSampleType.Int32MSB) || (AsioSampleType == AsioSampleType.Int32MSB16) || (AsioSampleType == AsioSampleType.Int32MSB18) || (AsioSampleType == AsioSampleType.Int32MSB20) || (AsioSampleType == AsioSampleType.Int32MSB24))
            { // 32 bits audio, the sample in the low bits as in the LSB forms, actual bit depth 16, 18, 20 or 24 bits, but stored in 32 bits MSB bytes-wise
                for (int i = 0; i < samples; i++)
                {((int*)buffer)[i] = 0;}
            }
            else if (AsioSampleType == AsioSampleType.Int32LSB16 || AsioSampleType == AsioSampleType.Int32LSB18 || AsioSampleType == AsioSampleType.Int32LSB20 || AsioSampleType == AsioSampleType.Int32LSB24)
            {  // 32 bits audio, right padded, actual bit depth 16, 18, 20 or 24 bits
                for (int i = 0; i < samples; i++)
                {((int*)buffer)[i] = 0;}
            }
            else if (AsioSampleType == AsioSampleType.Float32MSB)
            { // IEEE 754 32 bit float, as found on Intel x86 architecture, stored MSB Fist
                for (int i = 0; i < samples; i++)
                {((float*)buffer)[i] = 0f;}
            }
            else if (AsioSampleType == AsioSampleType.Float64MSB)
            { // IEEE 754 64 bit double float, as found on Intel x86 architecture, stored MSB Fist
                for (int i = 0; i < samples; i++)
                {((double*)buffer)[i] = 0.0;}
            }
            else if (AsioSampleType == AsioSampleType.DSDInt8LSB1 || AsioSampleType == AsioSampleType.DSDInt8MSB1)
            { // DSD audio, 8 little or big-endian bits in 1 byte
                // One bit per sample, rounded up to whole bytes. Example: 10 samples clear 2
                // bytes.
                int byteSize = (samples + 7) / 8;
                byte* ptrb = (byte*)buffer;
                for (int i = 0; i < byteSize; i++)
                {ptrb[i] = 0;}
            }
            else if (AsioSampleType == AsioSampleType.DSDInt8NER8)
            {  // DSD audio, nibble enveloped, one byte per sample
                // One byte per sample, so the byte count equals the sample count.
                int byteSize = samples;
                byte* ptrb = (byte*)(buffer);
                for (int i = 0; i < byteSize; i++)
                {ptrb[i] = 0;}
            }
            else
            {
                // Unmatched types are cleared as 32-bit words.
                for (int i = 0; i < samples; i++)
                {((int*)buffer)[i] = 0;}
            }

        }
    }
}
