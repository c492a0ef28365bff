/*
 * Keeps the items list in step with a MatrixFilter's matrixElementFilters collection, one
 * OutputSelectionElement per filter at the same index. Assigning matrixFilter links each existing
 * item to the filter at its index and subscribes to that collection, whose adds, removes and
 * single-item moves are then copied into items. Any replacement of items, or change reported by
 * it, is raised as PropertyChanged "items". matrixFilter is left out of XML, so after loading,
 * items have no filter links until matrixFilter is assigned.
 */
using Fenvitro.Briverel.Misc;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Fenvitro.Briverel.Models
{

    [Serializable()]
    public class OutputSelection : INotifyPropertyChanged
    {
        #region attributes

        MatrixFilter _matrixFilter;
        /// <summary>
        /// Always read and written through the items property so the CollectionChanged subscription
        /// follows whichever collection is current.
        /// </summary>
        TrulyObservableCollection<OutputSelectionElement> _items;

        #endregion


        public OutputSelection()
        {
            // Going through the setter rather than the field subscribes items_CollectionChanged to
            // the new collection.
            items = new TrulyObservableCollection<OutputSelectionElement>();
        }

        [XmlIgnore]
        public MatrixFilter matrixFilter
        {
            get
            {
                return _matrixFilter;
            }
            set
            {
                if (value != _matrixFilter)
                {
                    if (_matrixFilter != null)
                    {
                        // Unsubscribing first stops an old filter collection from still inserting
                        // or removing entries in this list.
                        _matrixFilter.matrixElementFilters.CollectionChanged -= new NotifyCollectionChangedEventHandler(matrixFilter_matrixElementFilters_CollectionChanged);
                    }

                    _matrixFilter = value;

                    if (_matrixFilter != null)
                    {
                        // Links by position: matrixElementFilters must hold at least items.Count
                        // entries or the indexer throws; filters beyond items.Count get no item
                        // here.
                        for (int i = 0; i < items.Count; i++)
                        {
                            items[i].matrixElementFilter = matrixFilter.matrixElementFilters[i];
                        }

                        // Subscribing only after relinking means later changes start from a list
                        // already matched to this filter.
                        _matrixFilter.matrixElementFilters.CollectionChanged += new NotifyCollectionChangedEventHandler(matrixFilter_matrixElementFilters_CollectionChanged);
                    }
                }
            }
        }

        void matrixFilter_matrixElementFilters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add, Remove and single-item Move are mirrored; Replace, Reset or any other
            // action throws, leaving items as they were.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Each new item is linked to the filter already inserted at that index; e.g. two
                // filters added at index 3 create items at 3 and 4.
                for (int i = e.NewStartingIndex; i < e.NewStartingIndex + e.NewItems.Count; i++)
                {
                    OutputSelectionElement outputSelectionElement = new OutputSelectionElement();
                    outputSelectionElement.matrixElementFilter = matrixFilter.matrixElementFilters[i];
                    items.Insert(i, outputSelectionElement);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                for (int i = 0; i < e.OldItems.Count; i++)
                {
                    // Every removal shifts the following items down, so the same start index is
                    // removed once per old item; e.g. two filters removed at 1 means RemoveAt(1)
                    // twice.
                    items.RemoveAt(e.OldStartingIndex);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Move)
            {
                // A move of several filters at once has no mirror here and throws.
                if (e.OldItems.Count != 1)
                {
                    throw new Exception("Action not handled");
                }
                items.Move(e.OldStartingIndex, e.NewStartingIndex);
            }
            else throw new Exception("Action not handled");
        }

        public TrulyObservableCollection<OutputSelectionElement> items
        {
            get
            {
                return _items;
            }
            set
            {
                if (value != _items)
                {
                    if (_items != null)
                    {
                        _items.CollectionChanged -= new NotifyCollectionChangedEventHandler(items_CollectionChanged);
                    }

                    _items = value;

                    if (_items != null)
                    {
                        _items.CollectionChanged += new NotifyCollectionChangedEventHandler(items_CollectionChanged);
                    }

                    NotifyPropertyChanged("items");
                }
            }
        }

        /// <summary>
        /// Re-raises any change of the collection as a change of the items property itself.
        /// </summary>
        void items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged("items");
        }


        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Returns false and raises nothing when the value equals the field under the type's
        /// default equality; otherwise stores it and notifies.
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
