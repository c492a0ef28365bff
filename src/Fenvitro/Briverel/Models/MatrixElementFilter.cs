/*
 * Mixes a set of input strips into one output strip, with one Switch per input deciding whether
 * that input is included. The external input list is copied into a private list at construction,
 * and its later edits reach that copy only through CollectionChanged, which also keeps a switch at
 * the same index. RT_ProcessBuffer sums the enabled inputs' buffers, runs the sum through the
 * output strip and caches the result until RT_ResetOutputBuffers starts a new cycle.
 * getTransfertFunction builds the frequency response the same way: it adds the enabled inputs'
 * responses as complex numbers, multiplies by the output strip's response and unwraps the phase.
 * Setting lockObject passes one lock to the output strip and the switches, and IsDirty raises
 * OnIsDirty and then forwards to every parent.
 */
using System;
using System.Collections.Generic;
using Fenvitro.Briverel;
using System.Xml.Serialization;
using System.ComponentModel;
using Fenvitro.Briverel.StreamService;
using Fenvitro.Briverel.Misc;
using System.Collections.ObjectModel;
using System.Windows;

namespace Fenvitro.Briverel.Models
{
    /// <summary>
    /// Implements IFilter, so a parent can hold this mix like any other filter, and registers
    /// itself in its output strip's parents list.
    /// </summary>
    public class MatrixElementFilter : IFilter, ITransfer, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// One gate per input strip, at the same index as that input; value true adds the input
        /// into the mix.
        /// </summary>
        public class Switch : INotifyPropertyChanged
        {
            private bool _value = false;
            public bool value
            {
                get
                {
                    return _value;
                }
                set
                {
                    // Only a real change takes the lock and raises PropertyChanged; writing the
                    // current value returns without notifying.
                    if (value != _value)
                    {
                        // The write is made while holding the shared lock, when one is set, and
                        // the event is raised only after the lock is released.
                        if(lockObject != null) System.Threading.Monitor.Enter( lockObject );
                        _value = value;
                        if (lockObject != null) System.Threading.Monitor.Exit(lockObject);
                        NotifyPropertyChanged("value");
                    }
                    else
                    {
                        return;
                    }
                }
            }// true to add that input to the matric output
            /// <summary>
            /// Stays null until the filter's lockObject setter runs or the add handler creates the
            /// switch with a lock.
            /// </summary>
            private LockObject lockObject_ = null;
            public LockObject lockObject { get { return lockObject_; } set { lockObject_ = value; } }

            #region INotifyPropertyChanged Members

            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void NotifyPropertyChanged(String propertyName)
            {
                if (null != PropertyChanged)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            /// <summary>
            /// Returns false without raising PropertyChanged when the new value equals the old one.
            /// </summary>
            protected bool SetField<T>(ref T field, T value, string propertyName)
            {
                if (EqualityComparer<T>.Default.Equals(field, value)) return false;
                field = value;
                NotifyPropertyChanged(propertyName);
                return true;
            }
            #endregion
        }
        /// <summary>
        /// Kept parallel to internalMatrixInputsStrips_: switchs[k] gates
        /// internalMatrixInputsStrips_[k]. Both loops index switchs by the input list's count, so
        /// the two lists must keep the same length and order.
        /// </summary>
        TrulyObservableCollection<Switch> switchs_;
        public TrulyObservableCollection<Switch> switchs
        {
            get { return switchs_; }
            set { SetField(ref switchs_, value, "switchs"); }
        }
        OutputStrip outputStrip_;
        public OutputStrip outputStrip
        {
            get { return outputStrip_; }
            private set { SetField(ref outputStrip_, value, "outputStrip"); }
        }
        /// <summary>
        /// The shared external list, watched through CollectionChanged. The private copy below
        /// changes only inside that handler, where each edit is made under the lock.
        /// </summary>
        ObservableCollection<InputStrip> matrixInputStrips_;
        ObservableCollection<InputStrip> internalMatrixInputsStrips_;

        /// <summary>
        /// Scratch buffer for a sum of two or more inputs; its data array is reallocated whenever
        /// bufferSize is set.
        /// </summary>
        AudioBuffer internalAudioBuffer_;
        /// <summary>
        /// The output strip's last result, returned again by repeat calls in the same cycle.
        /// </summary>
        AudioBuffer currentAudioBuffer_;

        /// <summary>
        /// Set by the first RT_ProcessBuffer of a cycle and cleared by RT_ResetOutputBuffers.
        /// </summary>
        bool currentBufferHasBeenCalculated;

		LockObject lockObject_;


        public MatrixElementFilter(ObservableCollection<InputStrip> matrixInputStrips, OutputStrip outputStrip)
        {
            this.outputStrip = outputStrip;
            // Adds this filter to the output strip's parents list; Dispose removes it again.
            this.outputStrip.parents.Add(this);

            /////////////////////////////////////////////////////////

            internalMatrixInputsStrips_ = new ObservableCollection<InputStrip>();

            // Copies the current inputs one by one, so the private list starts with the same order
            // as the external one.
            for (int k = 0; k < matrixInputStrips.Count; k++)
            {
                internalMatrixInputsStrips_.Add(matrixInputStrips[k]);
            }

            matrixInputStrips_ = matrixInputStrips;
            // From here on, edits to the external list are mirrored into the private copy and the
            // switch list by onMatrixInputStripsCollectionChanged.
            matrixInputStrips_.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(onMatrixInputStripsCollectionChanged);

            /////////////////////////////////////////////////////////////
            
            this.switchs = new TrulyObservableCollection<Switch>();
            // One switch per input, all off. These have no lock yet, because lockObject is
            // assigned only after construction.
            foreach (InputStrip tag in internalMatrixInputsStrips_)
            {
                Switch sw = new Switch() { value = false };
                switchs.Add(sw);
            }

            // Attached after the initial adds, so building the list raises no dirty notification.
            switchs.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(onCollectionChanged);

            /////////////////////////////////////////////////////////
            internalAudioBuffer_ = new AudioBuffer();
            currentAudioBuffer_ = null;
            
            currentBufferHasBeenCalculated = false;

        }


        //--------------------------------------------------- COLLECTION MANAGMENT -------------------------------------------------------
        void onCollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only a Reset of the switch list marks the filter dirty; other actions on that list
            // do not.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                this.IsDirty();
            }
        }

        /// <summary>
        /// Undoes the constructor's three registrations; the strips themselves are not disposed.
        /// </summary>
        public void Dispose()
        {
            switchs.CollectionChanged -= onCollectionChanged;
            matrixInputStrips_.CollectionChanged -= onMatrixInputStripsCollectionChanged;
            outputStrip.parents.Remove(this);
        }

        /// <summary>
        /// Mirrors Add, Remove and Move of the external list into both private lists so their
        /// indexes stay aligned. Any other action throws.
        /// </summary>
        void onMatrixInputStripsCollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                // Items added at index i fill i to i+N-1. For example, 2 items at index 1 insert
                // switches at 1 and 2, and each strip is read from the external list at the same
                // index, which already holds it.
                for (int k = e.NewStartingIndex; k < e.NewStartingIndex + e.NewItems.Count; k++)
                {
                    // A newly added input starts switched off, guarded by the cell's lock.
                    Switch switchData = new Switch() { value = false, lockObject = lockObject };

                    // Both inserts happen inside one hold of the lock, so code that takes the same
                    // lock never sees the two lists at different lengths.
                    if( lockObject != null ) System.Threading.Monitor.Enter( lockObject );

                    switchs.Insert(k, switchData);
                    internalMatrixInputsStrips_.Insert(k, matrixInputStrips_[k]);

                    if (lockObject != null) System.Threading.Monitor.Exit(lockObject);
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                // Removes at the same start index once per removed item, because each removal
                // shifts later items down. Removing 3 items from index 2 calls RemoveAt(2) three
                // times on each list.
                for (int k = 0; k < e.OldItems.Count; k++)
                {
                    if (lockObject != null) System.Threading.Monitor.Enter(lockObject);

                    switchs.RemoveAt(e.OldStartingIndex);
                    internalMatrixInputsStrips_.RemoveAt(e.OldStartingIndex);

                    if (lockObject != null) System.Threading.Monitor.Exit(lockObject);
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Move)
            {
                // Only single-item moves are handled; a move of more than one item throws.
                if (e.OldItems.Count != 1)
                {
                    throw new Exception("Action not handled");
                }

                if (lockObject != null) System.Threading.Monitor.Enter(lockObject);

                switchs.Move(e.OldStartingIndex, e.NewStartingIndex);
                internalMatrixInputsStrips_.Move(e.OldStartingIndex, e.NewStartingIndex);

                if (lockObject != null) System.Threading.Monitor.Exit(lockObject);
                
            }
            else
            {
                // Replace and Reset on the external list end here.
                throw new Exception("Action not handled");
            }

        }
        //------------------------------------------------------------------------------------------------------------------------

        List<IFilter> parents_ = new List<IFilter>();
        /// <summary>
        /// Filters that get IsDirty forwarded from this one; the private setter ignores its value.
        /// </summary>
        [XmlIgnore]
        public List<IFilter> parents { get { return parents_; } private set { } }

        /// <summary>
        /// Pushes the lock to the output strip and to every current switch. Switches added later
        /// receive it in the add handler.
        /// </summary>
        [XmlIgnore]
        public LockObject lockObject { get { return lockObject_ ; } set { lockObject_ = value; 

                                                                            outputStrip.lockObject = lockObject_;
                                                                            for (int k = 0; k < switchs.Count; k++)
                                                                            {
                                                                                switchs[k].lockObject = lockObject;
                                                                            }
            } }

        int sampleRate_;
        int bufferSize_;

        [XmlIgnore]
        public int sampleRate
        {
            get { return sampleRate_; }
            set
            {
                sampleRate_ = value;
                // Stored here and forwarded to the output strip.
                outputStrip.sampleRate = this.sampleRate_;
            }
        }
        [XmlIgnore]
        public int bufferSize
        {
            get { return bufferSize_; }
            set
            {
                bufferSize_ = value;
                outputStrip.bufferSize = this.bufferSize_;
                // Allocates a new scratch array of bufferSize_ samples, so it must be set before a
                // cycle mixes two or more inputs.
                internalAudioBuffer_.data = new Double[bufferSize_];
            }
        }
        [XmlIgnore]
        public StreamInputBuffers RT_inputBuffers
        {
            set
            {
                // Only forwarded to the output strip; these buffers are not kept here.
                outputStrip.RT_inputBuffers = value;
            }
        }
        [XmlIgnore]
        public StreamOutputBuffers RT_outputBuffers
        {
            set
            {
                outputStrip.RT_outputBuffers = value;
            }
        }

        [XmlIgnore]
        public FilterState.State state { set { outputStrip.state = value; } }

        ObservableCollection<AudioIODescriptor> audioInputs_;

        [XmlIgnore]
        public ObservableCollection<AudioIODescriptor> audioInputs
        {
            get { return audioInputs_; }
            set
            {
                audioInputs_ = value;
                outputStrip.audioInputs = audioInputs_;
            }
        }

        ObservableCollection<AudioIODescriptor> audioOutputs_;

        [XmlIgnore]
        public ObservableCollection<AudioIODescriptor> audioOutputs
        {
            get { return audioOutputs_; }
            set
            {
                audioOutputs_ = value;
                outputStrip.audioOutputs = audioOutputs_;
            }
        }

        public void RT_ResetOutputBuffers()
        {
            // Clearing the flag makes the next RT_ProcessBuffer recompute instead of returning the
            // cached buffer.
            currentBufferHasBeenCalculated = false;
           
            outputStrip.RT_ResetOutputBuffers();
        }

        /// <summary>
        /// Each enabled input strip receives the same inputBuffer. With no non-null result, null
        /// goes to the output strip; with one, that buffer is passed on without copying. Enabled
        /// inputs giving X, Y and Z make the second branch write X+Y into internalAudioBuffer_, and
        /// the third calls AddBuffer(Z, internalAudioBuffer_). Later calls in the same cycle ignore
        /// inputBuffer and return the cached result.
        /// </summary>
        public void RT_ProcessBuffer(AudioBuffer inputBuffer, out AudioBuffer outputBuffer)
        {
            AudioBuffer outputBufferTemp = null;
            AudioBuffer outputBufferTemp2 = null;
            bool isFirstNonNullBuffer = true;

            if (currentBufferHasBeenCalculated == false)
            {
                outputBufferTemp2 = null;

                for (int k = 0; k < internalMatrixInputsStrips_.Count; k++)
                {
                    if (switchs[k].value == true)
                    {
                        
                        internalMatrixInputsStrips_[k].RT_ProcessBuffer(inputBuffer, out outputBufferTemp);
                        
                        if (outputBufferTemp != null)
                        {
                            if (outputBufferTemp2 == null)
                            {
                                isFirstNonNullBuffer = true;
                                outputBufferTemp2 = outputBufferTemp;
                            }
                            else if (isFirstNonNullBuffer)
                            {
                                isFirstNonNullBuffer = false;
                                // cannot self add, so add tow into "internal and copy to currentbufferOut 
                                AudioBuffer.AddTwoBuffersAndCopyToDest(outputBufferTemp2, outputBufferTemp, internalAudioBuffer_);
                                // currentbufferOut is now in "internal
                                outputBufferTemp2 = internalAudioBuffer_;
                            }
                            else
                            {
                                //use only the "fast add" method
                                AudioBuffer.AddBuffer(outputBufferTemp, internalAudioBuffer_);
                            }
                        }
                    }
                }
                // The mix, possibly null, runs through the output strip, and its result is kept
                // for the rest of the cycle.
                outputStrip.RT_ProcessBuffer(outputBufferTemp2, out currentAudioBuffer_);

                currentBufferHasBeenCalculated = true;
            }
            outputBuffer = currentAudioBuffer_;
        }

        /// <summary>
        /// Amplitudes and phases are polar, with phase in degrees. Each enabled input adds as a
        /// complex number to a sum that starts at 0, the sum is multiplied by the output strip's
        /// response, and the phase is unwrapped across frequencies.
        /// </summary>
        public void getTransfertFunction(double[] frequencies, out PolarComplex[] out_transfer)
        {
                int numFreq = frequencies.Length;
                PolarComplex[] transfertTemp2 = new PolarComplex[numFreq];
                

                for (int kFreq = 0; kFreq < numFreq; kFreq++)
                {
                    transfertTemp2[kFreq].amplitude = 0.0;
                    transfertTemp2[kFreq].phase = 0.0;
                }

                for (int k = 0; k < internalMatrixInputsStrips_.Count; k++)
                {
                    if (switchs[k].value == true)
                    {
                        PolarComplex[] transferTemp;
                        
                        internalMatrixInputsStrips_[k].getTransfertFunction(frequencies, out transferTemp);

                        for (int kFreq = 0; kFreq < numFreq; kFreq++)
                        {
                            double a = transfertTemp2[kFreq].amplitude;
                            // An input strip that returns no transfer array counts as gain 1 at
                            // phase 0.
                            double a2 = transferTemp != null ? transferTemp[kFreq].amplitude : 1.0;
                            double b = transfertTemp2[kFreq].phase;
                            double b2 = transferTemp != null ? transferTemp[kFreq].phase : 0.0;

                            // Converts both values to rectangular form, adds them and converts
                            // back. For example, 1 at 0 degrees plus 1 at 90 degrees gives E=1 and
                            // F=1, so G is about 1.414 and H is 45 degrees.
                            double A = a * Math.Cos(b * Math.PI / 180.0);
                            double B = a2 * Math.Cos(b2 * Math.PI / 180.0);
                            double C = a * Math.Sin(b * Math.PI / 180.0);
                            double D = a2 * Math.Sin(b2 * Math.PI / 180.0);
                            double E = A + B;
                            double F = C + D;
                            double G = Math.Sqrt(E * E + F * F);
                            double H = Math.Atan2(F, E);
                            H = H * 180.0 / Math.PI;

                            transfertTemp2[kFreq].amplitude = G;
                            transfertTemp2[kFreq].phase = H;
                        }
                    }
                }
           

            PolarComplex[] transferTemp3;

            outputStrip.getTransfertFunction(frequencies, out transferTemp3);

            PolarComplex[] transferOut = new PolarComplex[numFreq];
            
            for (int kFreq = 0; kFreq < numFreq; kFreq++)
            {
                // Polar multiplication multiplies the amplitudes and adds the phases; without an
                // output response the sum passes through unchanged.
                if (transferTemp3 != null)
                {
                    transferOut[kFreq].amplitude = transfertTemp2[kFreq].amplitude * transferTemp3[kFreq].amplitude;
                    transferOut[kFreq].phase = transfertTemp2[kFreq].phase + transferTemp3[kFreq].phase;
                }
                else
                {
                    transferOut[kFreq].amplitude = transfertTemp2[kFreq].amplitude * 1.0;
                    transferOut[kFreq].phase = transfertTemp2[kFreq].phase + 0.0;
                }
            }

            // Running offset of whole turns added to each phase to remove jumps larger than 180
            // degrees between neighbours. Phases 170 then -170 differ by -340, so the offset
            // becomes +360 and the second phase becomes 190.
            double offsetPhase = 0.0;

            for (int k = 1; k < transferOut.Length; k++)
            {
                // Compares against the previous phase after its own adjustment, so the offset
                // builds up along the array by at most 360 per step.
                if (transferOut[k].phase + offsetPhase - transferOut[k-1].phase > 180.0 )
                {
                    offsetPhase -= 360.0;
                }
                else
                {
                    if (transferOut[k].phase + offsetPhase - transferOut[k-1].phase  < -180.0)
                    {
                        offsetPhase += 360.0;
                    }
                }

                transferOut[k].phase = transferOut[k].phase + offsetPhase;
            }
            out_transfer = transferOut;
        }

        /// <summary>
        /// Raises this filter's own event first and then calls IsDirty on each parent, so the
        /// notification climbs through every level of parents.
        /// </summary>
        public void IsDirty()
        {
           
            if (OnIsDirty != null)
            {
                OnIsDirty(this, EventArgs.Empty);
            }
            foreach (IFilter current in parents)
            {
                current.IsDirty();
            }
        }
        public event EventHandler OnIsDirty;

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Returns false without raising PropertyChanged when the new value equals the old one.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }
        #endregion
    }
}
