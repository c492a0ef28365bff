/*
 * Flips the sign of audio samples as a stream filter. When the inversion setting changes, it ramps
 * the gain over the first samples of the next buffer instead of jumping. RT_ProcessBuffer computes
 * its output once per cycle and caches it until RT_ResetOutputBuffers clears the flag. bufferSize
 * must be set before processing, because it allocates the work array that inverted output is
 * written into. Changing Inverted raises the dirty notification, which also reaches every parent
 * filter.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Fenvitro.Briverel.Models;
using Fenvitro.Briverel.StreamService;
using System.Collections.ObjectModel;
using System;

namespace Numerics
{
internal sealed class PolarityFilter : IFilter, ITransfer
{
	public PolarityFilter()
		{
        workBuffer = new AudioBuffer();
        rtOutput = null;
        rtProcessed = false;
        inverted = false;
        fadePending = false;
        }
        private bool inverted;
        /// <summary>
        /// fadePending is toggled, not set, so two flips before the next processed buffer cancel
        /// the pending ramp. IsDirty is raised even when the value is unchanged.
        /// </summary>
        public bool Inverted { get { return inverted; } set { if (value != inverted) { if (lockObjectValue != null) System.Threading.Monitor.Enter(lockObjectValue); inverted = value; fadePending = !fadePending; if (lockObjectValue != null) System.Threading.Monitor.Exit(lockObjectValue); } IsDirty(); } }
        private List<IFilter> parentList = new List<IFilter>();
        [XmlIgnore]
        public List<IFilter> parents { get { return parentList; } private set { } }
        private LockObject lockObjectValue;
        [XmlIgnore]
        public LockObject lockObject { get { return lockObjectValue; } set { lockObjectValue = value; } }
        private int sampleRateValue = 0;
        [XmlIgnore]
        public int sampleRate { get { return sampleRateValue; } set { sampleRateValue = value; } }
        private int bufferSizeValue = 0;
        [XmlIgnore]
        public int bufferSize { get { return bufferSizeValue; } set { bufferSizeValue = value; workBuffer.data = new double[bufferSizeValue]; } }
        private StreamInputBuffers inputBuffers;
        [XmlIgnore]
        public StreamInputBuffers RT_inputBuffers { private get { return inputBuffers; } set { inputBuffers = value; } }
        private StreamOutputBuffers outputBuffers;
        [XmlIgnore]
        public StreamOutputBuffers RT_outputBuffers { private get { return outputBuffers; } set { outputBuffers = value; } }
        private FilterState.State filterState;
        [XmlIgnore]
        public FilterState.State state { private get { return filterState; } set { filterState = value; } }
        private ObservableCollection<AudioIODescriptor> inputs;
        [XmlIgnore]
        public ObservableCollection<AudioIODescriptor> audioInputs { get { return inputs; } set { inputs = value; } }
        private ObservableCollection<AudioIODescriptor> outputs;
        [XmlIgnore]
        public ObservableCollection<AudioIODescriptor> audioOutputs { get { return outputs; } set { outputs = value; } }
    #region RT
    AudioBuffer workBuffer;
    public void RT_ResetOutputBuffers()
    {
        rtProcessed = false;
    }
    AudioBuffer rtOutput;
    /// <summary>
    /// Set after the first call in a cycle, so later calls return the cached rtOutput and ignore
    /// their input.
    /// </summary>
    bool rtProcessed;
    bool fadePending;
    public void RT_ProcessBuffer(AudioBuffer inputBuffer, out AudioBuffer outputBuffer)
    {
        if (rtProcessed == false)
        {
            if (inputBuffer == null)
            {
                rtOutput = null;
                // A null input gives a null output and drops any pending ramp. The next non-null
                // buffer then uses the plain inverted or passthrough path.
                fadePending = false;
            }
            else if (fadePending)
            {
                fadePending = false;
                // The ramp covers at most 256 samples, or the whole buffer if it is shorter.
                int fadeLength = Math.Min(bufferSizeValue, 256);
                double startGain, endGain;
                if (inverted)
                {
                    startGain = 1.0;
                    endGain = -1.0;
                }
                else
                {
                    startGain = -1.0;
                    endGain = 1.0;
                }
                double[] source = inputBuffer.data;
                double[] target = workBuffer.data;
                for (int i = 0; i < fadeLength; i++)
                {
                    // Linear crossfade from startGain to endGain. With fadeLength 256 and a switch
                    // to inverted, the gain is 1 at i=0, (128*-1 + 128*1)/256 = 0 at i=128, and
                    // (-255 + 1)/256 ≈ -0.99 at i=255.
                    target[i] = source[i] * (i * endGain) / fadeLength + source[i] * ((fadeLength - i) * startGain) / fadeLength;
                }
                for (int i = fadeLength; i < bufferSizeValue; i++)
                {
                    target[i] = source[i] * endGain;
                }
                // The output refers to the shared work buffer, which the next processed cycle
                // overwrites.
                rtOutput = workBuffer;
            }
            else if (inverted)
            {
                double[] source = inputBuffer.data;
                double[] target = workBuffer.data;
                for (int i = 0; i < bufferSizeValue; i++)
                {
                    target[i] =  - 1.0 * source[i];
                }
                rtOutput = workBuffer;
            }
            else
            {
                // Non-inverted passthrough hands back the caller's own input buffer without
                // copying.
                rtOutput = inputBuffer;
            }
            rtProcessed = true;
        }
        outputBuffer = rtOutput;
    }
    #endregion
    #region ITransfer
    /// <summary>
    /// Only the length of frequencies is used, since inversion has the same effect at every
    /// frequency.
    /// </summary>
    public void getTransfertFunction(double[] frequencies, out PolarComplex[] out_transfer)
    {
        if (Inverted)
        {
            int count = frequencies.Length;
            PolarComplex[] transfer = new PolarComplex[count];
            for (int i = 0; i < count; i++)
            {
                transfer[i].amplitude = 1.0;
                transfer[i].phase = 180.0;
            }
            out_transfer = transfer;
        }
        else
        {
            // A null result is returned when not inverted, rather than an array of unit gains.
            out_transfer = null;
        }
    }
    #endregion
    #region IFilter
    public void IsDirty()
    {
        // The handler is copied to a local first, so a concurrent unsubscribe between the null
        // check and the call cannot leave it null.
        EventHandler handler = isDirtyHandler;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
        // Each parent's IsDirty runs in turn, which also notifies that parent's own parents.
        foreach (IFilter parent in parents)
        {
            parent.IsDirty();
        }
    }
    private EventHandler isDirtyHandler;
    public event EventHandler OnIsDirty
    {
        add
        {
            EventHandler previous;
            EventHandler current = isDirtyHandler;
            do
            {
                previous = current;
                // The loop retries until no other thread replaced the handler between the read and
                // the swap, so concurrent subscriptions are not lost.
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref isDirtyHandler, (EventHandler)System.Delegate.Combine(previous, value), current);
            } while ((object) current != (object) previous);
        }
        remove
        {
            EventHandler previous;
            EventHandler current = isDirtyHandler;
            do
            {
                previous = current;
                // Same retry loop as add, using Delegate.Remove to drop the subscriber.
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref isDirtyHandler, (EventHandler)System.Delegate.Remove(previous, value), current);
            } while ((object) current != (object) previous);
        }
    }
    #endregion
}
}
