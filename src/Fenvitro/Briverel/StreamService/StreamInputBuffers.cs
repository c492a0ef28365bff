using System;
using System.Linq;
using Fenvitro.Briverel.StreamService;

namespace Fenvitro.Briverel.StreamService
{
    /// <summary>
    /// Class that holds the input buffers, converts the input buffers from the sample type
    /// they come in, it converts them to a [-1.0 to 1.0] double.
    /// NOTE: the data is only copied as needed, we dont copy all the buffers if not used.
    /// </summary>
    public class StreamInputBuffers
    {
        //number of samples in each buffer
        int _bufferSize;

        AsioSampleType _asioSampleType;

        //converted capture buffers, this needs to be initialized
        AudioBuffer[] _capturedBuffers;

        //pointers to Asio buffers for current time to be captured.
        IntPtr[] _rawBuffers;

        /// <summary>
        /// True once channel n has been converted for the current raw pointers. SetRawBuffers
        /// resets every entry to false.
        /// </summary>
        bool[] _filledBuffers;

        /// <summary>
        /// Allocate the converted buffers
        /// </summary>
        public StreamInputBuffers(int numberOrBuffers, int buffersSize, AsioSampleType asioSampleType)
        {
            // Count is fixed here, and all index checks in getAudioBuffer use it.
            Count = numberOrBuffers;

            _bufferSize = buffersSize;

            _asioSampleType = asioSampleType;

            _capturedBuffers = new AudioBuffer[numberOrBuffers];

            for (int i = 0; i < numberOrBuffers; i++)
            {
                AudioBuffer buffer = new AudioBuffer();
                buffer.data = new double[buffersSize];
                _capturedBuffers[i] = buffer;
            }

            _filledBuffers = new bool[numberOrBuffers];

            
        }

        int _count;
        /// <summary>
        ///  number of converted audio buffers to capture when calling SetRawBuffers
        /// </summary>
        public int Count
        {
            get { return _count; }
            private set { _count = value; }
        }


        /// <summary>
        /// sets the pointers from the pointers read from the Asio in buffers
        /// Make sure the asioSampleType match the samples here.
        /// this functions doesn't capture any buffer, this is done JIT when the user
        /// calls getAudioBuffer() or this[int] on this class.
        /// </summary>
        public void SetRawBuffers(IntPtr[] currentInputBuffers)
        {
            // The array is kept by reference, not copied. It must hold at least Count pointers,
            // and they must stay valid until every buffer wanted for this period has been read.
            _rawBuffers = currentInputBuffers;

            for (int i = 0; i < Count; i++)
            {
                _filledBuffers[i] = false;
            }
        }


        /// <summary>
        /// Method to access one of the captured and converted audio buffers using 
        /// an indexer
        /// </summary>
        public AudioBuffer this[int n]
        {
            get
            {
                return getAudioBuffer(n);
            }
        }

        /// <summary>
        /// method to access one of the captured and converted audio buffers
        /// </summary>
        public AudioBuffer getAudioBuffer(int n)
        {
            // SetRawBuffers must have been called before any read, or _rawBuffers is still null.
            if (n < 0 || n >= Count)
            {
                throw new Exception("Error: Input index not valid");
            }

            // Conversion happens at most once per SetRawBuffers. Later reads return the same
            // array, including any changes a caller made to it.
            if (!_filledBuffers[n])
            {
                //read the raw input buffer and convert to doubles
                convertFromNativeToAdObject(_rawBuffers[n], _capturedBuffers[n].data,_bufferSize);
                //Do denormal correction 
                antiDenormalCorrection(_capturedBuffers[n].data);
                _filledBuffers[n] = true;
            }

            return _capturedBuffers[n];
        }


        /// <summary>
        /// bufferSize counts samples, not bytes. The native buffer must hold bufferSize samples of
        /// the width that _asioSampleType implies.
        /// </summary>
        private unsafe void convertFromNativeToAdObject(IntPtr nativeBuffer, double[] adBuffer, int bufferSize)
        {

            if (_asioSampleType == AsioSampleType.Int32LSB)
            {
                // 0x80000000 is 2^31, so int.MinValue maps to exactly -1.0 and int.MaxValue to
                // just below 1.0.
                double ls = 1.0 / 0x80000000;

                int* pointer = (int*)nativeBuffer;

                for (int i = 0; i < bufferSize; i++)
                {
                    adBuffer[i] = (double)*pointer * ls;
                    ++pointer;
                }

                return;
            }

            if (_asioSampleType == AsioSampleType.Int16LSB)
            {
                double ls = 1.0 / 0x8000;

                short* pointer = (short*)nativeBuffer;

                for (int i = 0; i < bufferSize; i++)
                {
                    adBuffer[i] = (double)*pointer * ls;
                    ++pointer;
                }

                return;
            }

            if (_asioSampleType == AsioSampleType.Int24LSB)
            {
                byte* pointer = (byte*)nativeBuffer;
                double ls = 1.0 / 0x800000;

                for (int i = 0; i < bufferSize; i++)
                {
                    byte* converter = pointer + i * 3;
                    // Casting the top byte to sbyte sign-extends the value. For example, bytes 00
                    // 00 80 give -8388608, which maps to -1.0.
                    int value = converter[0] | (converter[1] << 8) | ((sbyte)converter[2] << 16);

                    adBuffer[i] = (double)value * ls;
                }

                return;
            }

            if (_asioSampleType == AsioSampleType.Float32LSB)
            {


                for (int i = 0; i < bufferSize; i++)
                {
                    // Float samples are widened unchanged, with no clamping to [-1, 1].
                    adBuffer[i] = *((float*)nativeBuffer+i);
                }
                return;
            }

            if (_asioSampleType == AsioSampleType.Float64LSB)
            {


                for (int i = 0; i < bufferSize; i++)
                {
                    adBuffer[i] = *((double*)nativeBuffer + i);
                }
                return;
            }

            if (_asioSampleType == AsioSampleType.Int16MSB)
            {
                byte* pointer = (byte*)nativeBuffer;

                double ls = 1.0 / 0x8000;

                for (int i = 0; i < bufferSize; i++)
                {
                    int h = i * 2;
                    // Big-endian, so the first byte is the high one. The cast to short keeps the
                    // sign: FF FF gives -1.
                    short val = (short)((pointer[h] << 8) | pointer[h + 1]);

                    adBuffer[i] = (double)val * ls;
                }

                return;
            }

            if (_asioSampleType == AsioSampleType.Int24MSB)
            {
                byte* pointer = (byte*)nativeBuffer;

                double ls = 1.0 / 0x800000;

                for (int i = 0; i < bufferSize; i++)
                {
                    int h = i * 3;
                    // Only the first byte is sign-extended. FF FF FF gives -1, and 80 00 00 gives
                    // -1.0 after scaling.
                    int val = ((sbyte)pointer[h] << 16) | (pointer[h + 1] << 8) | pointer[h + 2];

                    adBuffer[i] = (double)val * ls;
                }

                return;
            }


            if (_asioSampleType == AsioSampleType.Int32MSB ||
                _asioSampleType == AsioSampleType.Int32MSB16 ||
                _asioSampleType == AsioSampleType.Int32MSB18 ||
                _asioSampleType == AsioSampleType.Int32MSB20 ||
                _asioSampleType == AsioSampleType.Int32MSB24)
            {
                byte* pointer = (byte*)nativeBuffer;

                double ls = 1.0 / 0x80000000;
                // As in the LSB forms, a padded sample sits in the low bits: shifting it left by
                // 32 - pad moves its sign bit to bit 31. Int32MSB is not shifted.
                int shift = _asioSampleType == AsioSampleType.Int32MSB16 ? 16 :
                           _asioSampleType == AsioSampleType.Int32MSB18 ? 14 :
                           _asioSampleType == AsioSampleType.Int32MSB20 ? 12 :
                           _asioSampleType == AsioSampleType.Int32MSB24 ? 8 : 0;

				for (int i = 0; i < bufferSize; i++) {
					int h = i * 4;
					// The first byte lands in bits 24 to 31, so for Int32MSB the int's sign bit
					// comes from it directly; the padded forms get it from the shift.
					int val = ((pointer [h] << 24) | (pointer [h + 1] << 16) | (pointer [h + 2] << 8) | pointer [h + 3]) << shift;

					adBuffer [i] = (double)val * ls;
				}

                return;
            }



            if (_asioSampleType == AsioSampleType.Int32LSB16 ||
                _asioSampleType == AsioSampleType.Int32LSB18 ||
                _asioSampleType == AsioSampleType.Int32LSB20 ||
                _asioSampleType == AsioSampleType.Int32LSB24)
            {
                // The sample sits in the low pad bits. Shifting left by 32 - pad moves its sign
                // bit to bit 31, so the 2^31 scale covers the full range. For Int32LSB24, 0x800000
                // << 8 is int.MinValue, which gives -1.0.
                int pad = _asioSampleType == AsioSampleType.Int32LSB16 ? 16 :
                         _asioSampleType == AsioSampleType.Int32LSB18 ? 18 :
                         _asioSampleType == AsioSampleType.Int32LSB20 ? 20 : 24;

                int shift = 32 - pad;

                int* pointer = (int*)nativeBuffer;

                double ls = 1.0 / 0x80000000;

                for (int i = 0; i < bufferSize; i++)
                {
                    int val = *(pointer+i) << shift;
                    adBuffer[i] = (double)val * ls;
                }

                return;
            }


            if (_asioSampleType == AsioSampleType.Float32MSB)
            {
                byte* buffer = (byte*)nativeBuffer;

                for (int i = 0; i < bufferSize; i++)
                {
                    int h = i * 4;
                    // The shifts assemble the value independently of host byte order. The pointer
                    // cast then reinterprets those bits as a float without numeric conversion.
                    uint val = (uint)((buffer[h]<<24) | (buffer[h+1]<<16) | (buffer[h+2]<<8) | buffer[h+3]);
                    float v = *(float*)&val;

                    adBuffer[i] = v;
                }

                return;
            }


            if (_asioSampleType == AsioSampleType.Float64MSB)
            {
                byte* buffer = (byte*)nativeBuffer;

                for (int i = 0; i < bufferSize; i++)
                {
                    int h = i * 8;
                    ulong val = ((ulong)buffer[h] << 56) | ((ulong)buffer[h + 1] << 48) | ((ulong)buffer[h + 2] << 40) | ((ulong)buffer[h + 3] << 32) | 
                                ((ulong)buffer[h + 4] << 24) | ((ulong)buffer[h + 5] << 16) | ((ulong)buffer[h + 6] << 8) | buffer[h + 7];

                    adBuffer[i] = *(double*)&val;
                    
                }

                return;
            }


            // DSD formats, and any type not matched above, produce a silent buffer rather than an
            // error.
            if (_asioSampleType == AsioSampleType.DSDInt8LSB1 ||
                _asioSampleType == AsioSampleType.DSDInt8MSB1 ||
                _asioSampleType == AsioSampleType.DSDInt8NER8)
            {
                //ignore it, returns silence for now...
                for (int i = 0; i < bufferSize; i++)
                {
                    adBuffer[i] = 0.0;
                }

                return;
            }

            //by default zero out the buffer.
            for (int i = 0; i < bufferSize; i++)
            {
                adBuffer[i] = 0.0;
            }
        }

        /// <summary>
        /// This function corrects the sampples after converting.
        /// The tiny offsets keep the filters fed with silence out of denormal numbers.
        /// </summary>
        private void antiDenormalCorrection(double[] buff)
        {
            // Adds +1e-40 at indices 0, 40, 80… and -1e-40 at 20, 60, 100…. A 64-sample buffer
            // gets + at 0 and 40 and - at 20 and 60. Buffers of 20 samples or fewer get only the
            // positive offset, and an empty buffer is left unchanged.
            int Length = buff.Length;
            int i = 0;

            double OffsetCon = 1e-40;
            for (; i < Length; i += 40)
            {
                buff[i] += OffsetCon;
            }

            OffsetCon = -OffsetCon;
            i = 20;
            for (; i < Length; i += 40)
            {
                buff[i] += OffsetCon;
            }
        }
    }
}
