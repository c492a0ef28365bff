/*
 * Keeps an observable list of filters and pushes one set of shared processing settings down to
 * every member: sample rate, buffer size, lock object, stream buffers, run state and audio I/O
 * descriptors. Each settings setter stores its value and copies it to all current items, and
 * InsertItem seeds a newly inserted item from the stored values. Insert, move, remove and clear
 * hold the lock object, when one is set, around the base list change. Afterwards they call IsDirty
 * to notify the owning filter. Each item's parents list records which owners hold it, and
 * ClearItems uses it to decide when to detach an item.
 */
namespace Fenvitro.Briverel.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Fenvitro.Briverel.StreamService;

    // T: must be a class derived from IFilter (T:IFilter)
    [Serializable]
    public class FiltersCollection<T> : ObservableCollection<T> where T : IFilter
    {
        /// <summary>
        /// Backing values that the setters copy to every current item and that InsertItem copies
        /// into items that have no parent yet.
        /// </summary>
        private int _samplerate;
        private int _buffersize;
        private LockObject _lockObject;
        private StreamInputBuffers _inputChannels;
        private StreamOutputBuffers _outputChannels;
        private FilterState.State _state;
        private ObservableCollection<AudioIODescriptor> _audioInputs;
        private ObservableCollection<AudioIODescriptor> _audioOutputs;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor, and every settings property is
        /// XmlIgnore, so they start at their defaults after deserialization.
        /// </summary>
        public FiltersCollection()
        {
        }

        /// <summary>
        /// InsertItem adds this value to each inserted item's parents list, and RemoveItem and
        /// ClearItems take it out again. IsDirty also forwards to it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IFilter parentOfChildren { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public int sampleRate
        {
            get { return _samplerate; }
            set
            {
                // The value is stored before the loop, so items inserted later receive the same
                // value that current items get here.
                _samplerate = value;
                foreach (IFilter i in this.Items)
                {
                    i.sampleRate = _samplerate;
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int bufferSize
        {
            get { return _buffersize; }
            set
            {
                _buffersize = value;
                foreach (IFilter i in this.Items)
                {
                    i.bufferSize = _buffersize;
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public LockObject lockObject
        {
            get { return _lockObject; }
            set
            {
                _lockObject = value;
                foreach (IFilter i in this.Items)
                {
                    i.lockObject = _lockObject;
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public StreamInputBuffers inputChannels
        {
            get { return _inputChannels; }
            set
            {
                // Assigning the same buffers again does nothing, so an item that was given other
                // buffers directly keeps them unless a different reference is set here.
                if (value != _inputChannels) 
                {
                    _inputChannels = value;
                    foreach (IFilter i in this.Items)
                    {
                        i.RT_inputBuffers = _inputChannels;
                    }
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public StreamOutputBuffers outputChannels
        {
            get { return _outputChannels; }
            set
            {
                if (value != _outputChannels) 
                {
                    _outputChannels = value;
                    foreach (IFilter i in this.Items)
                    {
                        i.RT_outputBuffers = _outputChannels;
                    }
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public FilterState.State state
        {
            // The getter is private, so only InsertItem and MoveItem read the stored state.
            private get { return _state; }
            set
            {
                _state = value;
                foreach (IFilter i in this.Items)
                {
                    i.state = _state;
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public ObservableCollection<AudioIODescriptor> audioInputs
        {
            get { return this._audioInputs; }
            set
            {
                this._audioInputs = value;
                foreach (IFilter i in this.Items)
                {
                    i.audioInputs = this._audioInputs;
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public ObservableCollection<AudioIODescriptor> audioOutputs
        {
            get { return this._audioOutputs; }
            set
            {
                this._audioOutputs = value;
                foreach (IFilter i in this.Items)
                {
                    i.audioOutputs = this._audioOutputs;
                }
            }
        }

        protected override void InsertItem(int index, T item)
        {
            // If this is a new element then init to our parameters:
            if (item.parents.Count == 0)
            {
                // Values are copied even if they were never set. For example, sampleRate is 0 and
                // the lock object is null on a fresh collection.
                item.sampleRate = this.sampleRate;
                item.bufferSize = this.bufferSize;
                item.RT_inputBuffers = this.inputChannels;
                item.RT_outputBuffers = this.outputChannels;
                item.state = this.state;
                item.audioInputs = this.audioInputs;
                item.audioOutputs = this.audioOutputs;
                item.lockObject = this.lockObject;
            }

            // The parent is added after the Count check, so that check sees only owners from
            // before this insert.
            item.parents.Add(this.parentOfChildren);

            // Without a lock object the insert runs unsynchronised. The same holds for move,
            // remove and clear. The lock is released even when a handler throws.
            if (this.lockObject != null)
            {
                System.Threading.Monitor.Enter(this.lockObject);
            }
            try
            {
                base.InsertItem(index, item);
            }
            finally
            {
                if (this.lockObject != null)
                {
                    System.Threading.Monitor.Exit(this.lockObject);
                }
            }

            // The owner is notified after the lock is released, so its IsDirty handling does not
            // run while the lock is held.
            IsDirty();
        }

        protected override void SetItem(int index, T item)
        {
            // Index assignment always throws. Items can only enter through InsertItem and leave
            // through RemoveItem or ClearItems, which keep the parents lists in step.
            throw new Exception("Action not supported");
        }

        /// <summary>
        /// Every step is stopped while the order changes and then given back the collection's
        /// state, so a stopped chain stays stopped after a move.
        /// </summary>
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (this.lockObject != null)
            {
                System.Threading.Monitor.Enter(this.lockObject);
            }
            try
            {
                foreach (IFilter i in this.Items)
                {
                    i.state = FilterState.State.Stopped;
                }

                base.MoveItem(oldIndex, newIndex);

                foreach (IFilter i in this.Items)
                {
                    // Every item gets the collection's stored state back, not its own earlier
                    // state. So an item whose state was set directly takes the collection's value
                    // after any move.
                    i.state = this.state;
                }
            }
            finally
            {
                if (this.lockObject != null)
                {
                    System.Threading.Monitor.Exit(this.lockObject);
                }
            }

            IsDirty();
        }

        protected override void RemoveItem(int index)
        {
            // The element is read before removal so its parents list can still be updated after
            // the base list drops it.
            T elm = this[index];
            // Handlers run before the lock is taken and while the item is still at this index. The
            // sender passed is null.
            OnItemRemoving_Invoke(index);

            if (this.lockObject != null)
            {
                System.Threading.Monitor.Enter(this.lockObject);
            }
            try
            {
                base.RemoveItem(index);
            }
            finally
            {
                if (this.lockObject != null)
                {
                    System.Threading.Monitor.Exit(this.lockObject);
                }
            }

            // Only the parent link is dropped here. Unlike ClearItems, the removed item keeps its
            // lock, state and buffers even when no parents remain.
            elm.parents.Remove(this.parentOfChildren);
            IsDirty();
        }

        protected override void ClearItems()
        {
            // Copy before suspention as parents of the actual members will change so that target is never found
            T[] itemCopy = this.Items.ToArray();

            if (this.lockObject != null)
            {
                System.Threading.Monitor.Enter(this.lockObject);
            }
            try
            {
                base.ClearItems();
            }
            finally
            {
                if (this.lockObject != null)
                {
                    System.Threading.Monitor.Exit(this.lockObject);
                }
            }

            // Each former item loses this owner. Items left with no owner are stopped and detached
            // from the lock, buffers and I/O descriptors, while sampleRate and bufferSize stay as
            // they were.
            foreach (T i in itemCopy)
            {
                IFilter flt = i;

                flt.parents.Remove(this.parentOfChildren);

                // For example, a filter held by two collections still has one parent after one of
                // them clears, so it keeps running with its settings.
                if (flt.parents.Count == 0)
                {
                    flt.lockObject = null;
                    flt.state = FilterState.State.Stopped;
                    flt.RT_inputBuffers = null;
                    flt.RT_outputBuffers = null;
                    flt.audioInputs = null;
                    flt.audioOutputs = null;
                }
            }

            IsDirty();
        }

        /// <summary>
        /// Dirtiness is forwarded to the owning filter. With no owner set, nothing happens.
        /// </summary>
        public void IsDirty() 
        {
            if (this.parentOfChildren != null)
            {
                this.parentOfChildren.IsDirty(); 
            }
        }

        public event EventHandler<ItemArgs> OnItemRemoving;

        /// <summary>
        /// Carries the index of the item about to be removed. The index is read before removal, so
        /// it still points at that item.
        /// </summary>
        public class ItemArgs : EventArgs
        {
            private int index;

            public ItemArgs(int index)
            {
                this.index = index;
            }

            public int Index
            {
                get { return this.index; }
                set { this.index = value; }
            }
        }

    
        private void OnItemRemoving_Invoke(int index)
        {            
            // The delegate is copied to a local so that a handler unsubscribing between the null
            // check and the call cannot cause a null invocation.
            EventHandler<ItemArgs> handler = OnItemRemoving;
            if (handler != null)
            {
                handler(null, new ItemArgs(index));
            }
        }
    
    }

}
