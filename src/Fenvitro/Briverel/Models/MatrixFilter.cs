/*
 * Models a routing matrix of input strips and output strips, keeping one MatrixElementFilter for
 * each output strip at the same index. The constructor subscribes to both strip collections. On
 * each change, strips are renumbered from 1 and their solomute objects are registered with, or
 * unregistered from, a group manager. The element list also grows, shrinks and moves in step with
 * the output strips. Settings such as lock object, sample rate, buffer size, channel buffers,
 * state and I/O lists are pushed down to the element and input-strip collections. ReadXml and
 * WriteXml store the strips plus a routing table with one row per output and one switch value per
 * input.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using Numerics;

namespace Fenvitro.Briverel.Models{

	[System.Serializable()]
	public class MatrixFilter : IFilter, ITransfer, IXmlSerializable,INotifyPropertyChanged
    {
		private FiltersCollection<InputStrip> _inputStrips;
		private ObservableCollection<OutputStrip> _outputStrips;
		[XmlIgnore()]
		public Config parentConfig;
		/// <summary>
		/// Set by RT_ProcessBuffer after a full pass and cleared by RT_ResetOutputBuffers, so
		/// repeated RT_ProcessBuffer calls between two resets do the work once.
		/// </summary>
		private bool outputBufferRefIsProcessed;
        /// <summary>
        /// Input strips and output strips use separate managers, so a strip's solomute is only
        /// grouped with strips of its own kind.
        /// </summary>
        private SoloMuteGroupManager soloMuteGroupManagerForInputStrips;
        private SoloMuteGroupManager soloMuteGroupManagerForOutputStrips;

		public MatrixFilter()
		{
			// Starts empty and only gains entries through the output-strip CollectionChanged
			// handler below.
			matrixElementFilters = new FiltersCollection<MatrixElementFilter>() { parentOfChildren = this} ;
			inputStrips = new FiltersCollection<InputStrip>() {parentOfChildren = this} ;
			outputStrips = new ObservableCollection<OutputStrip>();
            soloMuteGroupManagerForInputStrips = new SoloMuteGroupManager();
            soloMuteGroupManagerForOutputStrips = new SoloMuteGroupManager();

            inputStrips.CollectionChanged += new NotifyCollectionChangedEventHandler(delegate(Object sender, NotifyCollectionChangedEventArgs e)
                {
                // Renumbering runs on every change, so after removing the second of three strips
                // the remaining two become 1 and 2.
                for (int i = 0; i < inputStrips.Count; i++)
                    {
                    inputStrips[i].number = i + 1;
                    }

                if (e.Action == NotifyCollectionChangedAction.Add)
                    {
                    // Only the added range is registered; adding one strip at index 3 registers
                    // just inputStrips[3].solomute.
                    for (int i = e.NewStartingIndex; i < e.NewStartingIndex + e.NewItems.Count; i++)
                        {
                        soloMuteGroupManagerForInputStrips.Register(inputStrips[i].solomute);
                        }
                    // parentConfig is null until assigned, so strips added before then skip the
                    // I/O update.
                    if (parentConfig != null)
                        {
                        parentConfig.UpdateAudioInputsAndOutputs();
                        }
                    }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                    {
                    }
                else if (e.Action == NotifyCollectionChangedAction.Move)
                    {
                    }
                else
                    {
                    // Replace and Reset are the remaining actions and both throw here.
                    throw new Exception("Action not handled");
                    }
                });
            // Unregistration runs in OnItemRemoving, while inputStrips[e.Index] is still the strip
            // being removed.
            inputStrips.OnItemRemoving += delegate(Object sender, FiltersCollection<InputStrip>.ItemArgs e)
                {
                soloMuteGroupManagerForInputStrips.Unregister(inputStrips[e.Index].solomute);
                };
            outputStrips.CollectionChanged += new NotifyCollectionChangedEventHandler(delegate(Object sender, NotifyCollectionChangedEventArgs e)
                {
                    // Update output strip number
                    for (int i = 0; i < outputStrips.Count; i++)
                        {
                        outputStrips[i].number = i + 1;
                        }

                    if (e.Action == NotifyCollectionChangedAction.Add)
                        {
                        for (int i = e.NewStartingIndex; i < e.NewStartingIndex + e.NewItems.Count; i++)
                            {
                            // Inserting at the same index keeps matrixElementFilters[i] paired
                            // with outputStrips[i]; each element is given the whole inputStrips
                            // collection.
                            matrixElementFilters.Insert(i, new MatrixElementFilter(inputStrips, outputStrips[i]));
                            soloMuteGroupManagerForOutputStrips.Register(outputStrips[i].solomute);
                            }
                        if (parentConfig != null)
                            {
                            parentConfig.UpdateAudioInputsAndOutputs();
                            }
                        }
                    else if (e.Action == NotifyCollectionChangedAction.Remove)
                    {
                        // e.OldStartingIndex is reread on each pass because every Remove shifts
                        // the next element into that slot; removing 2 strips at index 1 removes
                        // the element at index 1 twice.
                        for (int i = 0; i < e.OldItems.Count; i++)
                            {
                            MatrixElementFilter f = matrixElementFilters[e.OldStartingIndex];
                            soloMuteGroupManagerForOutputStrips.Unregister(f.outputStrip.solomute);
                            matrixElementFilters.Remove(f);
                            // The element is disposed only after it has been unregistered and
                            // taken out of the list.
                            f.Dispose();
                            }
                    }
                    else if (e.Action == NotifyCollectionChangedAction.Move)
                        {
                        // Only single-item moves are mirrored onto the elements, which keeps the
                        // index pairing intact.
                        if(e.OldItems.Count != 1)
                            {
                            throw new Exception("Action not handled");
                            }
                        matrixElementFilters.Move(e.OldStartingIndex, e.NewStartingIndex);
                    }
                    else
                        {
                        // ObservableCollection.Clear raises Reset and an indexer assignment raises
                        // Replace, so both of these throw on outputStrips.
                        throw new Exception("Action not handled");
                        }
                });

		}

        public FiltersCollection<InputStrip> inputStrips
		{
			get{
				return _inputStrips;}
			// SetField raises PropertyChanged only when a different instance is assigned; the
			// constructor's handlers stay on the collection instance that existed when they were
			// attached.
			set { this.SetField<FiltersCollection<InputStrip>>(ref _inputStrips, value, "inputStrips"); }
		}

        public ObservableCollection<OutputStrip> outputStrips
		{
			get{
				return _outputStrips;}
			set { this.SetField<ObservableCollection<OutputStrip>>(ref _outputStrips, value, "outputStrips"); }
		}

		[XmlIgnore()]
		public  FiltersCollection<MatrixElementFilter> matrixElementFilters { get; set; }

		private List<IFilter> _parents = new List<IFilter>();
		[XmlIgnore()]
		public List<IFilter> parents
		{
			get { return _parents; }
			// The empty setter means the list reference never changes; callers edit its contents.
			private set { }
		}

		private LockObject _lockObject;
		[XmlIgnore()]
		public LockObject lockObject
		{
			get { return _lockObject; }
			set
			{
				if (value != _lockObject)
				{
					_lockObject = value;
					// Forwarded only when the value changes, to both the element and input-strip
					// collections.
					matrixElementFilters.lockObject = _lockObject;
					inputStrips.lockObject = _lockObject;
				}
			}
		}

		private int _sampleRate;
		[XmlIgnore()]
		public int sampleRate
		{
			get { return _sampleRate; }
			set
			{
				if (value != _sampleRate)
				{
					_sampleRate = value;
					matrixElementFilters.sampleRate = _sampleRate;
					inputStrips.sampleRate = _sampleRate;
				}
			}
		}

		private int _bufferSize;
		[XmlIgnore()]
		public int bufferSize
		{
			get { return _bufferSize; }
			set
			{
				if (value != _bufferSize)
				{
					_bufferSize = value;
					matrixElementFilters.bufferSize = _bufferSize;
					inputStrips.bufferSize = _bufferSize;
				}
			}
		}

		private StreamService.StreamInputBuffers _RT_inputBuffers;
		[XmlIgnore()]
		public StreamService.StreamInputBuffers RT_inputBuffers
		{
			// Write-only; the same buffer object is handed to both collections as their
			// inputChannels.
			set
			{
				if (value != _RT_inputBuffers)
				{
					_RT_inputBuffers = value;
					matrixElementFilters.inputChannels = _RT_inputBuffers;
					inputStrips.inputChannels = _RT_inputBuffers;
				}
			}
		}

		private StreamService.StreamOutputBuffers _RT_outputBuffers;
		[XmlIgnore()]
		public StreamService.StreamOutputBuffers RT_outputBuffers
		{
			set
			{
				if (value != _RT_outputBuffers)
				{
					_RT_outputBuffers = value;
					matrixElementFilters.outputChannels = _RT_outputBuffers;
					inputStrips.outputChannels = _RT_outputBuffers;
				}
			}
		}

        [XmlIgnore()]
        public FilterState.State state
        {
            // Write-only and not stored; every assignment is forwarded, even if the value is
            // unchanged.
            set
                {
                matrixElementFilters.state = value;
                inputStrips.state = value;
                }
        }

        private ObservableCollection<AudioIODescriptor> _audioInputs;
        [XmlIgnore()]
        public ObservableCollection<AudioIODescriptor> audioInputs
        {
            get { return _audioInputs; }
            // Unlike the settings above, there is no equality check, so reassigning the same list
            // forwards it again.
            set
            {
                _audioInputs = value;
                matrixElementFilters.audioInputs = _audioInputs;
                inputStrips.audioInputs = _audioInputs;
            }
        }

        private ObservableCollection<AudioIODescriptor> _audioOutputs;
        [XmlIgnore()]
        public ObservableCollection<AudioIODescriptor> audioOutputs
        {
            get { return _audioOutputs; }
            set
            {
                _audioOutputs = value;
                matrixElementFilters.audioOutputs = _audioOutputs;
                inputStrips.audioOutputs = _audioOutputs;
            }
        }

		public void RT_ResetOutputBuffers()
		{
			// Clearing the flag lets the next RT_ProcessBuffer run a full pass.
			outputBufferRefIsProcessed = false;
			for (int i = 0; i < matrixElementFilters.Count; i++)
			{
				matrixElementFilters[i].RT_ResetOutputBuffers();
			}
            for (int i = 0; i < inputStrips.Count; i++)
            {
                inputStrips[i].RT_ResetOutputBuffers();
            }

        }

		/// <summary>
		/// In each pass, every input strip's sub chain runs before any matrix element. The buffer
		/// each call returns is overwritten by the next call, and the out parameter is always null.
		/// </summary>
		public void RT_ProcessBuffer(StreamService.AudioBuffer inputBuffer, out StreamService.AudioBuffer outputBuffer)
		{
			StreamService.AudioBuffer outputAudioBuffer = null;
			if (!outputBufferRefIsProcessed)
			{
                for (int i = 0; i < inputStrips.Count; i++)
                {
                    inputStrips[i].subChain.RT_ProcessBuffer(inputBuffer, out outputAudioBuffer);
                }
                for (int i = 0; i < matrixElementFilters.Count; i++)
				{
					matrixElementFilters[i].RT_ProcessBuffer(inputBuffer, out outputAudioBuffer);
				}
				outputBufferRefIsProcessed = true;
			}

            outputBuffer = null;
		}

		public void getTransfertFunction(double[] frequencies, out PolarComplex[] transfert)
		{
			// Any call throws; the matrix offers no transfer function.
			throw new Exception("Error : no sense");
		}

        public event EventHandler OnIsDirty;
        /// <summary>
        /// Raises OnIsDirty, then marks the parent Config dirty when one is attached.
        /// </summary>
        public void IsDirty()
        {
            if (OnIsDirty != null)
                {
                OnIsDirty(this, EventArgs.Empty);
                }
            if (parentConfig != null)
                {
                parentConfig.IsDirty = true;
                }
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            // Returning null is the usual answer for IXmlSerializable.GetSchema.
            return null;
        }

        /// <summary>
        /// Expects InputStrips, OutputStrips and Routing in that order, throwing on any other name.
        /// Strips are appended with Add, so the handlers have created one element per output strip
        /// before Routing indexes into them.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            XmlSerializer xmlSerInputStrip = new XmlSerializer(typeof(InputStrip));
            XmlSerializer xmlSerOutputStrip = new XmlSerializer(typeof(OutputStrip));

            // Moves from the wrapper element onto its first child.
            reader.Read();
            if (reader.Name != "InputStrips")
                {
                throw new Exception("File format not valid");
                }
            if (reader.IsEmptyElement == false)
                {
                reader.Read();
                // Deserialize consumes one whole InputStrip element and leaves the reader on the
                // next node, so the loop ends at the closing InputStrips tag.
                while (reader.Name == "InputStrip")
                    {
                    InputStrip inputstrip = (InputStrip)xmlSerInputStrip.Deserialize(reader);
                    this.inputStrips.Add(inputstrip);
                    }
                }

            reader.Read();
            if (reader.Name != "OutputStrips")
                {
                throw new Exception("File format not valid");
                }
            if (reader.IsEmptyElement == false)
                {
                reader.Read();
                while (reader.Name == "OutputStrip")
                    {
                    OutputStrip outputStrip = (OutputStrip)xmlSerOutputStrip.Deserialize(reader);
                    // Each Add fires the output handler, which inserts the matching
                    // MatrixElementFilter that the Routing section writes into.
                    this.outputStrips.Add(outputStrip);
                    }
                }

            // Set the element switchs values
            reader.Read();
            if (reader.Name != "Routing")
                {
                throw new Exception("File format not valid");
                }
            if (reader.IsEmptyElement == false)
                {
                reader.Read();
                // outNumber and inNumber count positions; the "number" attributes are not read,
                // and an empty Out element leaves outNumber unchanged.
                int outNumber = 0;
                while (reader.Name == "Out")
                    {
                    if(reader.IsEmptyElement == false)
                        {
                        int inNumber = 0;
                        reader.Read();
                        while (reader.Name == "In")
                            {
                            // bool.Parse accepts "True" or "False" in any case, matching what
                            // WriteXml emits; a missing link attribute makes it throw.
                            bool b = bool.Parse(reader.GetAttribute("link"));
                            
                            // Get matrix element and set link
                            MatrixElementFilter me;
                            me = this.matrixElementFilters[outNumber];
                            // The third In under the second Out sets
                            // matrixElementFilters[1].switchs[2].
                            me.switchs[inNumber].value = b;
                            inNumber++;
                            reader.Read();
                            }
                        outNumber++;
                        }
                    reader.Read();
                    }
                }

            // These two Reads step past the end tags that remain after the Routing rows.
            reader.Read();
            reader.Read();
        }

        /// <summary>
        /// Mirrors ReadXml's layout; the zero-based number attributes written here are ignored on
        /// reading.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Input strips
            writer.WriteStartElement("InputStrips");
            XmlSerializer xmlSerInputStrip = new XmlSerializer(typeof(InputStrip));
            foreach (InputStrip inputStrip in inputStrips)
            {
                xmlSerInputStrip.Serialize(writer, inputStrip);
            }
                writer.WriteEndElement();

            // Output Strips
            writer.WriteStartElement("OutputStrips");
            XmlSerializer xmlSerOutputStrip = new XmlSerializer(typeof(OutputStrip));
            foreach (OutputStrip outputStrip in outputStrips)
            {
                xmlSerOutputStrip.Serialize(writer, outputStrip);
            }
            writer.WriteEndElement();

            // Matrix element swich values
            writer.WriteStartElement("Routing");
            int outNumber = 0;
            int inNumber = 0;
            foreach (MatrixElementFilter me in matrixElementFilters)
            {
                writer.WriteStartElement("Out");
                writer.WriteAttributeString("number", (outNumber++).ToString());
                inNumber = 0;
                foreach (MatrixElementFilter.Switch _switch in me.switchs)
                {
                    writer.WriteStartElement("In");
                    writer.WriteAttributeString("number", (inNumber++).ToString());
                    // bool.ToString writes "True" or "False".
                    writer.WriteAttributeString("link", _switch.value.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

        }
        #endregion

        #region INotifyPropertyChanged Membres
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler localHandler = PropertyChanged;
            if (localHandler != null)
            {
                localHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region INotifyPropertyChanged Membres
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            // An equal value returns false and raises no notification.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            this.NotifyPropertyChanged(propertyName);
            return true;
        }
        #endregion
	}

}
