/*
 * Delays audio by up to 150 ms using a circular loop buffer sized for the largest delay plus one
 * processing block. Each realtime block is written at the write index and read back from a
 * position the delay's sample count behind it, and then the index advances by one block and wraps.
 * When the delay changes while running, the setter records the previous sample delay, and the next
 * block crossfades its first samples from the old read position to the new one.
 * RT_ResetOutputBuffers has to run before each block, because RT_ProcessBuffer computes once per
 * reset and otherwise returns the cached result. getTransfertFunction reports the delay as a pure
 * phase rotation with unit gain.
 */
using Fenvitro.Briverel.Misc;
using Fenvitro.Briverel.Models;
using Fenvitro.Briverel.StreamService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace Numerics
{
    internal sealed class DelayFilter : IFilter,ITransfer
    {
        /// <summary>
        /// Upper bound for delayMs; together with bufferSize it also sets the loop buffer length.
        /// </summary>
        const double delayMaxMs = 150;

        private double _delayMs;
        /// <summary>
        /// Delay in whole samples at the current sample rate; zero selects the pass-through path in
        /// RT_ProcessBuffer.
        /// </summary>
        private int _delayInSamples;

        /// <summary>
        /// Circular history of input samples, length MsToSamples(150) + bufferSize, e.g. 7200 + 256
        /// = 7456 at 48000 Hz with 256-sample blocks.
        /// </summary>
        private double[] _loopBuffer;
        /// <summary>
        /// Start of the next block to write; advanced by bufferSize after each processed block and
        /// wrapped by the loop buffer length.
        /// </summary>
        private int _loopWriteIndex;

        /// <summary>
        /// One output block reused for every cycle and handed to the caller, so its contents are
        /// overwritten by the next block.
        /// </summary>
        private AudioBuffer _outputAudioBuffer;
        private AudioBuffer _lastOutputBuffer;

        /// <summary>
        /// Set once a block has been computed and cleared by RT_ResetOutputBuffers, so repeated
        /// RT_ProcessBuffer calls in one cycle return the same result.
        /// </summary>
        private bool _outputBuffersAreProcessed;

        private int _sampleRate, _bufferSize;


        private FilterState.State m_state;
        /// <summary>
        /// Sample delay in effect before a pending change, or -1 when no crossfade is pending.
        /// </summary>
        private int _rt_oldDelayInSamples = -1;

        public event EventHandler OnIsDirty;
        private LockObject _lockObject;

        private List<IFilter> _parents = new List<IFilter>();
        


        #region Models Data

        /// <summary>
        /// Until sampleRate is set, MsToSamples returns 0 for any delay and the loop buffer has
        /// length zero.
        /// </summary>
        public DelayFilter()
        {
            _loopBuffer = new double[0];
            delayMs = 0;
            _outputAudioBuffer = new AudioBuffer();
            _lastOutputBuffer = null;
            _outputBuffersAreProcessed = false;
        }

        public double delayMs
        {
            get
            {
                return _delayMs;
            }
            set
            {
                _delayMs = value;

                // The value is clamped to 0..150 ms and then rounded to two decimals, so the
                // getter can differ from what was assigned, e.g. 12.3456 becomes 12.35.
                _delayMs = LimitDelayMs(_delayMs);

                //avoid rounding imprecida
                _delayMs = Math.Round(_delayMs, 2);

                // When a lock object is assigned, the buffer clearing and the update of both
                // sample-delay fields happen while it is held, so other code holding the same lock
                // sees them change together.
                if (_lockObject != null)
                    System.Threading.Monitor.Enter(_lockObject);

                // While the old delay was zero the pass-through path never wrote the loop buffer,
                // so its contents are stale; clearing them keeps the new delay from replaying old
                // audio.
                if (_delayInSamples == 0)
                    for (int i = 0; i < _loopBuffer.Length; i++)
                        _loopBuffer[i] = 0;

                //make sure realtime thread knows changes are on the way :-)
                if(m_state == FilterState.State.Running && _rt_oldDelayInSamples==-1)
                    _rt_oldDelayInSamples = _delayInSamples;

                // The check above keeps the first old delay when several changes arrive before the
                // realtime thread runs, so the crossfade starts from the delay last used for
                // output; when not running, no crossfade is scheduled.
                _delayInSamples = MsToSamples(_delayMs);

                if (_lockObject != null)
                    System.Threading.Monitor.Exit(_lockObject);


                // Raised on every assignment, including the one in the constructor, even when the
                // stored value did not change.
                IsDirty();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public List<IFilter> parents
        {
            get
            {
                return _parents;
            }
            private set
            {
            }
        }


        [System.Xml.Serialization.XmlIgnore]
        public LockObject lockObject
        {
            get { return _lockObject; }
            set { _lockObject = value; }
        }
        #endregion

        #region Utils data

        [System.Xml.Serialization.XmlIgnore]
        public int sampleRate
        {
            get { return _sampleRate; }
            set
            {
                if (value != this._sampleRate)
                {
                    this._sampleRate = value;

                    //update

                    int maxDelayInSamples = MsToSamples(delayMaxMs) + bufferSize;

                    // Both sampleRate and bufferSize rebuild the loop buffer from the current
                    // value of the other, so its length is right once both are set, in either
                    // order; rebuilding discards the stored history.
                    _loopBuffer = new double[maxDelayInSamples];
                    _loopWriteIndex = 0;

                    // The same millisecond delay spans a different number of samples at a new
                    // rate, e.g. 10 ms is 441 samples at 44100 Hz and 480 at 48000 Hz.
                    _delayInSamples = this.MsToSamples(this._delayMs);
                }
            }
        }


        [System.Xml.Serialization.XmlIgnore]
        public int bufferSize
        {
            get
            {
                return _bufferSize;
            }
            set
            {
                if (value != this._bufferSize)
                {
                    this._bufferSize = value;

                    // The output block is resized to match; the delay in samples does not depend
                    // on block size, so it is not recomputed here.
                    _outputAudioBuffer.data = new double[_bufferSize];

                    int maxDelayInSamples = MsToSamples(delayMaxMs) + bufferSize;
                    
                    _loopBuffer = new double[maxDelayInSamples];
                    _loopWriteIndex = 0;

                }
            }
        }
        #endregion

        #region Realtime Input Output Buffers
        StreamInputBuffers _RT_inputBuffers;
        [System.Xml.Serialization.XmlIgnore]
        public StreamInputBuffers RT_inputBuffers
        {
            private get { return _RT_inputBuffers; }
            set { _RT_inputBuffers = value; }
        }

        StreamOutputBuffers _RT_outputBuffers;
        [System.Xml.Serialization.XmlIgnore]
        public StreamOutputBuffers RT_outputBuffers
        {
            private get { return _RT_outputBuffers; }
            set { _RT_outputBuffers = value; }
        }


        [System.Xml.Serialization.XmlIgnore]
        public FilterState.State state
        {
            set
            {
                if (value != m_state)
                {
                    m_state = value;
                    // Entering Running starts from silence at index zero and drops any pending
                    // crossfade, since the history it would fade from has just been cleared.
                    if (m_state == FilterState.State.Running)
                    {
                        _loopWriteIndex = 0;
                        for (int i = 0; i < _loopBuffer.Length; i++)
                            _loopBuffer[i] = 0;
                        
                        _rt_oldDelayInSamples = -1; 
                    }
                }
            }
        }
        #endregion

        [System.Xml.Serialization.XmlIgnore]
        public ObservableCollection<AudioIODescriptor> audioInputs { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public ObservableCollection<AudioIODescriptor> audioOutputs { get; set; }

        /// <summary>
        /// Needs to be called at the start of each processing cycle; until then RT_ProcessBuffer
        /// returns the previous result without consuming input.
        /// </summary>
        public void  RT_ResetOutputBuffers()
        {
 	        _outputBuffersAreProcessed = false;
        }
         
         
        #region realtime functions
        public void RT_ProcessBuffer(AudioBuffer inputBuffer, out AudioBuffer outputBuffer)
        {

            // Three paths: a pending delay change crossfades; a zero delay hands back the input
            // buffer object itself without touching the loop buffer; otherwise the block is
            // delayed through the loop buffer. A null input writes silence and yields a null
            // output.
            if (!_outputBuffersAreProcessed)
            {
                // A delay change is pending, and _rt_oldDelayInSamples holds the old delay.
                if (_rt_oldDelayInSamples != -1)
                {

                    if (inputBuffer == null)
                    {
                        WriteSilenceInLoopBuffer();
                        _lastOutputBuffer = null;
                    }
                    else
                    {

                        //add to buffer
                        RT_AppendToLoopBuffer(inputBuffer.data);
                        // The input's gain field is carried onto the output unchanged; only the
                        // sample data is delayed.
                        _outputAudioBuffer.gain = inputBuffer.gain;

                        //copy to output
                        RT_CopyDelayedBufferData(_outputAudioBuffer.data);
                        // Crossfade length is 32 samples, or the whole block if shorter. The
                        // fade-in overwrites the first samples with the new-delay read and the
                        // fade-out adds the old-delay read, e.g. with blend 32, sample 0 is all
                        // old, sample 16 half of each, and from sample 32 on only the new-delay
                        // copy remains.
                        int blend = Math.Min(this.bufferSize, 32);
                        RT_FadeInFromLoopBuffer(_outputAudioBuffer.data, _delayInSamples,blend);
                        RT_FadeOutFromLoopBuffer(_outputAudioBuffer.data, _rt_oldDelayInSamples, blend);

                        _lastOutputBuffer = _outputAudioBuffer;
                    }
                    // The write index advances even for silent blocks, so delay timing keeps
                    // counting through gaps in the input.
                    _loopWriteIndex += bufferSize;

                    if (_loopWriteIndex >= _loopBuffer.Length)
                        _loopWriteIndex -= _loopBuffer.Length;

                    // Clearing the marker limits the crossfade to this one block.
                    _rt_oldDelayInSamples = -1;

                }
                else if (_delayInSamples == 0)
                {
                    //fast forward
                    _lastOutputBuffer = inputBuffer;

                }
				else
	                {
	                    if (inputBuffer == null)
	                    {
	                        WriteSilenceInLoopBuffer();
	                        _lastOutputBuffer = null;
	                    }
	                    else
	                    {

	                        //add to buffer
	                        RT_AppendToLoopBuffer(inputBuffer.data);
	                        _outputAudioBuffer.gain = inputBuffer.gain;

	                        //copy buffer
	                        RT_CopyDelayedBufferData(_outputAudioBuffer.data);

	                        _lastOutputBuffer = _outputAudioBuffer;
	                    }
	                    _loopWriteIndex += bufferSize;

	                    if (_loopWriteIndex >= _loopBuffer.Length)
	                        _loopWriteIndex -= _loopBuffer.Length;

	                }
                // Marks this cycle as done; later calls before the next reset go straight to
                // returning _lastOutputBuffer.
                _outputBuffersAreProcessed = true;
            }

            //assign output buffer
            outputBuffer = _lastOutputBuffer;
        }


        #endregion

        /// <summary>
        /// Produces unit-magnitude values whose phase, in degrees and not wrapped, falls linearly
        /// with frequency; a zero delay gives null instead of an array.
        /// </summary>
        public void getTransfertFunction(double[] frequencies, out PolarComplex[] transfer)
        {
            // Without a sample rate the exact millisecond delay is used: 10 ms at 1000 Hz gives
            // -360 * 0.01 * 1000 = -3600 degrees.
            if (_sampleRate <= 0)
            {
                if (_delayMs == 0)
                {
                    transfer = null;
                    return;
                }

                int n = frequencies.Length;
                PolarComplex[] h = new PolarComplex[n];

                double rotationPer1000ms = -360 * (_delayMs / 1000);

                for (int i = 0; i < n; i++)
                {
                    h[i].amplitude = 1.0;
                    h[i].phase = rotationPer1000ms * frequencies[i];
                }

                transfer = h;
                return;
            }

            // With a sample rate the delay is first rounded to whole samples, as processing uses
            // it, so a delay below half a sample reports null.
            int delayInSamples = MsToSamples(_delayMs);
            if (delayInSamples == 0)
            {
                transfer = null;
                return;
            }
            else
            {
                int k = frequencies.Length;
                PolarComplex[] h = new PolarComplex[k];

                // Degrees per hertz, e.g. 480 samples at 48000 Hz is 0.01 s, so w is -3.6.
                double w = -360 * ((double)delayInSamples / (double)this._sampleRate);

                for (int i = 0; i < k; i++)
                {
                    h[i].amplitude = 1.0;
                    h[i].phase = w * frequencies[i];
                }

                transfer = h;
            }
        }

        #region relationships
        /// <summary>
        /// Notifies direct listeners, then calls IsDirty on each parent, so the change climbs the
        /// parent chain.
        /// </summary>
        public void IsDirty()
        {
            if (OnIsDirty != null)
                OnIsDirty(this, EventArgs.Empty);

            foreach (var item in this.parents)
            {
                item.IsDirty();
            }
        }
        #endregion

        #region functions
        private int MsToSamples(double msLatency)
        {
            // Math.Round rounds an exact half to the even neighbour by default, e.g. 0.5 to 0 and
            // 1.5 to 2; with a sample rate of 0 the result is 0.
            return (int)Math.Round(_sampleRate * msLatency / 1000);
        }

        /// <summary>
        /// Enforces right limits to delay. 
        /// To help make all inputs of this type limited to valid inputs all the time.
        /// </summary>
        private double LimitDelayMs(double delay)
        {
            if (delay < 0)
                return 0;
            if (delay > delayMaxMs)
                return delayMaxMs;
            return delay;
        }

        #endregion

        #region realtime - private

        /// <summary>
        /// Writes one buffer of input samples at the current write position, wrapping around the loop buffer.
        /// </summary>
        private void RT_AppendToLoopBuffer(double[] data)
        {
            int firstPart, secondPart;
            // Writes bufferSize samples and expects data to hold at least that many; when fewer
            // slots remain before the end, the rest go to the start, e.g. length 7456, index 7400,
            // block 256: 56 at the end and 200 at the start.
            int start = _loopWriteIndex;
            int available = _loopBuffer.Length - start;
            if (available >= bufferSize)
            {
                firstPart = bufferSize;
                secondPart = 0;
            }
            else
            {
                firstPart = available;
                secondPart = bufferSize - available;
            }

            for (int i = 0; i < firstPart; i++)
                _loopBuffer[start + i] = data[i];

            for (int i = 0; i < secondPart; i++)
                _loopBuffer[i] = data[i + firstPart];
        }

        /// <summary>
        /// Writes one buffer of silence at the current write position, wrapping around the loop buffer.
        /// </summary>
        private void WriteSilenceInLoopBuffer()
        {
            // Used for null input so the history still gets one block of zeros, keeping later
            // delayed reads aligned with the advancing write index.
            int firstPart, secondPart;
            int start = _loopWriteIndex;
            int available = _loopBuffer.Length - start;
            if (available >= bufferSize)
            {
                firstPart = bufferSize;
                secondPart = 0;
            }
            else
            {
                firstPart = available;
                secondPart = bufferSize - available;
            }

            for (int i = 0; i < firstPart; i++)
                _loopBuffer[start + i] = 0;

            for (int i = 0; i < secondPart; i++)
                _loopBuffer[i] = 0;
        }

        /// <summary>
        /// Copies one buffer of delayed samples from the loop buffer into the output.
        /// </summary>
        private void RT_CopyDelayedBufferData(double[] output)
        {
            int firstPart, secondPart;
            // The write index still points at the block just appended, so reading starts exactly
            // delay samples before it; with delay 480 and index 100 in a 7456 buffer the start
            // wraps to 7076, and at the maximum delay it lands on the oldest retained sample.
            int start = _loopWriteIndex - _delayInSamples;
            if (start < 0)
                start += _loopBuffer.Length;

            int available = _loopBuffer.Length - start;
            if (available >= bufferSize)
            {
                firstPart = bufferSize;
                secondPart = 0;
            }
            else
            {
                firstPart = available;
                secondPart = bufferSize - available;
            }

            for (int i = 0; i < firstPart; i++)
                output[i] = _loopBuffer[start + i];

            for (int i = 0; i < secondPart; i++)
                output[i + firstPart] = _loopBuffer[i];
        }

        /// <summary>
        /// Overwrites the first samples of the output with a fade-in of the samples at the given delay.
        /// </summary>
        private void RT_FadeInFromLoopBuffer(double[] output, int delayInSamples, int blendLength)
        {
            int firstPart, secondPart;
            // Same start arithmetic as the block copy, but with the delay passed in, which
            // RT_ProcessBuffer sets to the new delay, and only blendLength samples are read.
            int start = _loopWriteIndex - delayInSamples;
            if (start < 0)
                start += _loopBuffer.Length;

            int available = _loopBuffer.Length - start;
            if (available >= blendLength)
            {
                firstPart = blendLength;
                secondPart = 0;
            }
            else
            {
                firstPart = available;
                secondPart = blendLength - available;
            }

            for (int i = 0; i < firstPart; i++)
                output[i] = _loopBuffer[start + i] * i / blendLength;

            for (int i = 0; i < secondPart; i++)
                output[i + firstPart] = _loopBuffer[i] * (i + firstPart) / blendLength;
        }

        /// <summary>
        /// Adds a fade-out of the samples at the given delay to the first samples of the output.
        /// </summary>
        private void RT_FadeOutFromLoopBuffer(double[] output, int delayInSamples, int blendLength)
        {
            int firstPart, secondPart;
            // Adds onto what RT_FadeInFromLoopBuffer wrote, so it must run second. The weights fall
            // from 1 to 1/blend.
            int start = _loopWriteIndex - delayInSamples;
            if (start < 0)
                start += _loopBuffer.Length;

            int available = _loopBuffer.Length - start;
            if (available >= blendLength)
            {
                firstPart = blendLength;
                secondPart = 0;
            }
            else
            {
                firstPart = available;
                secondPart = blendLength - available;
            }

            for (int i = 0; i < firstPart; i++)
                output[i] += _loopBuffer[start + i] * (blendLength - i) / blendLength;

            for (int i = 0; i < secondPart; i++)
                output[i + firstPart] += _loopBuffer[i] * (blendLength - (i + firstPart)) / blendLength;
        }
        #endregion
    }
}
