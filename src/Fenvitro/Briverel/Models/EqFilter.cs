/*
 * Wraps a fixed chain of child filters behind one filter object that can process audio, report its
 * frequency response and be serialized. The children are gain ramp, delay, polarity and a nested
 * IIR chain, added in that order. Gain, delay and polarity settings are forwarded to the matching
 * child and announced through PropertyChanged. Stream settings, buffers, lock and running state
 * are handed to the outer chain, which stores them. Processing and transfer-function calls
 * delegate to that chain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Fenvitro.Briverel.StreamService;
using Fenvitro.Briverel.Misc;
using System.Collections.ObjectModel;


namespace Fenvitro.Briverel.Models
{
    [Serializable]
    public class EqFilter : IFilter, ITransfer,INotifyPropertyChanged
    {
        /// <summary>
        /// Outer chain holding all four children; processing, response and stream-setting calls on
        /// this object go through it.
        /// </summary>
        private ChainFilter<IFilter> chainFilter;

        private Numerics.GainRampFilter gainFilter;
        private Numerics.DelayFilter delay;
        private Numerics.PolarityFilter invertFilter;
        /// <summary>
        /// Nested chain for the editable IIR filters, added as the last child of the outer chain;
        /// iirFilters exposes its children list.
        /// </summary>
        private ChainFilter<IIRFilter> iirChainFilter;

        /// <summary>
        /// Runtime members below are marked XmlIgnore, so XML serialization keeps only the public
        /// settings: gain, delay, polarity and the IIR list.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ColorGenerator colorGeneratorForIIRFilters { get; private set; }

        public event EventHandler OnIsDirty;

        private List<IFilter> _parents = new List<IFilter>();

        #region Models Data
        public EqFilter()
        {
            chainFilter = new ChainFilter<IFilter>();
            // Puts this object in the chain's parents list, linking the chain back up to this
            // filter; the IsDirty methods here walk parents lists upward.
            chainFilter.parents.Add(this);

            // Every child starts neutral: 0 dB gain, no delay, not inverted, and an empty IIR
            // chain.
            this.gainFilter = new Numerics.GainRampFilter() { GainDb = 0 };
            chainFilter.Children.Add(gainFilter);

            delay = new Numerics.DelayFilter() { delayMs = 0 };
            chainFilter.Children.Add(delay);

            invertFilter = new Numerics.PolarityFilter() { Inverted = false };
            chainFilter.Children.Add(invertFilter);

            iirChainFilter = new ChainFilter<IIRFilter>();
            chainFilter.Children.Add(iirChainFilter);
            colorGeneratorForIIRFilters = new ColorGenerator();
        }


        public double gainDb 
        { 
            get { return gainFilter.GainDb; } 
            // These setters raise PropertyChanged on every assignment, even when the value is
            // unchanged.
            set { gainFilter.GainDb = value; NotifyPropertyChanged("gainDb"); } 
        }
        public double delayMs { 
            // Returns the delay filter's stored value, which that filter clamps to 0..150 ms and
            // rounds to two decimals, so setting 200 and reading back gives 150.
            get { return delay.delayMs; }
            set { delay.delayMs = value; NotifyPropertyChanged("delayMs"); } 
        }
        public bool   invert
        {
            get { return invertFilter.Inverted; }
            set { invertFilter.Inverted = value; NotifyPropertyChanged("invert"); }
        }

        // ChainLists
        public FiltersCollection<IIRFilter> iirFilters
        {
            get { return this.iirChainFilter.Children; }
            // Replaces the nested chain's whole children collection rather than editing the
            // current one.
            set { this.iirChainFilter.Children = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public List<IFilter> parents
        {
            get
            {
                // Filters listed here are told when this one becomes dirty; the private setter
                // ignores assignments, so the list is changed only through the returned reference.
                return _parents;
            }
            private set
            {
            }
        }

        #endregion

        #region utils data

        [System.Xml.Serialization.XmlIgnore]
        public int sampleRate { 
            get{ 
                // Sample rate, block size and lock are stored only in the outer chain; each getter
                // returns whatever the chain reports.
                return chainFilter.sampleRate;
            }
            set
            {
                chainFilter.sampleRate = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int bufferSize { 
            get
            {
                return chainFilter.bufferSize;
            }
            set
            {
                chainFilter.bufferSize = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public LockObject lockObject { 
            get {
                    return chainFilter.lockObject;
                }
            set {
                    chainFilter.lockObject = value;
                }
        }
        #endregion

        #region RealTime Input Output
        /// <summary>
        /// Write-only: the buffers are passed to the chain and cannot be read back here.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public StreamInputBuffers RT_inputBuffers               { set { chainFilter.RT_inputBuffers = value; } }

        [System.Xml.Serialization.XmlIgnore]
        public StreamOutputBuffers  RT_outputBuffers { set { chainFilter.RT_outputBuffers = value; } }


        [System.Xml.Serialization.XmlIgnore]
        public FilterState.State    state { set { chainFilter.state = value; } }
        #endregion

        [System.Xml.Serialization.XmlIgnore]
        public ObservableCollection<AudioIODescriptor> audioInputs { get { return chainFilter.audioInputs; } set { chainFilter.audioInputs = value; } }

        [System.Xml.Serialization.XmlIgnore]
        public ObservableCollection<AudioIODescriptor> audioOutputs { get { return chainFilter.audioOutputs; } set { chainFilter.audioOutputs = value; } }
        
        #region real time code
        public void RT_ResetOutputBuffers()
        {
            chainFilter.RT_ResetOutputBuffers();
        }

        public void RT_ProcessBuffer(AudioBuffer inputBuffer, out AudioBuffer outputBuffer)
        {
            chainFilter.RT_ProcessBuffer(inputBuffer, out outputBuffer);
        }
        #endregion

        #region analog frequency response
        public void getTransfertFunction(double[] frequencies, out PolarComplex[] transfert)
        {
            chainFilter.getTransfertFunction(frequencies, out transfert);
        }
        #endregion
        #region relationships
        /// <summary>
        /// Raises OnIsDirty for direct listeners first, then calls IsDirty on each parent, so the
        /// change climbs through every enclosing filter that registered itself.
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

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(String propertyName)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }
    }
}
