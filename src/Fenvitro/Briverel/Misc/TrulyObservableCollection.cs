/*
 * Extends the observable collection so that a property change on any contained item is reported as
 * a collection change. The collection listens to its own CollectionChanged event to attach its
 * item handler to added items and detach it from removed ones. Each item notification is turned
 * into a Reset event.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Fenvitro.Briverel.Misc
{
    [Serializable]
    public class TrulyObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public TrulyObservableCollection()
            : base()
        {
            CollectionChanged += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
        }

        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Replace lists both old and new items, so the outgoing item is detached and the
            // incoming one attached in the same pass.
            if (e.NewItems != null)
            {
                foreach (Object item in e.NewItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged += new PropertyChangedEventHandler(Item_PropertyChanged);
                }
            }
            if (e.OldItems != null)
            {
                foreach (Object item in e.OldItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged -= new PropertyChangedEventHandler(Item_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Clear raises a Reset that lists no items, so their handlers are detached here first.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (T item in this)
            {
                // A new delegate instance still removes the earlier subscription, because delegate
                // equality compares target and method.
                item.PropertyChanged -= new PropertyChangedEventHandler(Item_PropertyChanged);
            }
            base.ClearItems();
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reset carries no item lists, so when this event reaches Items_CollectionChanged no
            // handlers are attached or removed.
            NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
            OnCollectionChanged(args);
        }
    }
}
