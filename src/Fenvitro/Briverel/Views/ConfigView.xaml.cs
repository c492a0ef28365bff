/*
 * Configuration panel that offers a fixed list of sample rates and a list of streaming servers,
 * and keeps its tab selection in step with other views. The constructor builds both lists,
 * subscribes to the equalizer and tab-sync weak events, and hooks DataContextChanged before
 * InitializeComponent runs. Incoming weak events are dispatched by manager type: one jumps to the
 * equalizer tab, the other copies a tab index raised by another view. Changing tabs here raises
 * the tab-sync event with this control as its source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Fenvitro.Briverel.Models;
using Numerics;

namespace Fenvitro.Briverel.Views
{
    public partial class ConfigView : UserControl, INotifyPropertyChanged, IWeakEventListener
    {
        /// <summary>
        /// Entry shown in the streaming server picker; index is the position in the settings list,
        /// or -1 for the "None" entry.
        /// </summary>
        public class StreamingServerItem: INotifyPropertyChanged {
            public StreamingServerItem(){}
            private int _index;
            private string _name;
            public int index
            {
                get { return _index; }
                set { this.SetField(ref _index, value, "index"); }
            }

            public string name
            {
                get { return _name; }
                set { this.SetField(ref _name, value, "name"); }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void NotifyPropertyChanged(String propertyName)
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                if (null != handler)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            /// <summary>
            /// Assigns and raises PropertyChanged only when the value differs, so setting index 3
            /// when it is already 3 returns false and notifies nothing.
            /// </summary>
            protected bool SetField<T>(ref T field, T value, string propertyName)
            {
                if (EqualityComparer<T>.Default.Equals(field, value)) return false;
                field = value;
                NotifyPropertyChanged(propertyName);
                return true;
            }
        }
        private bool _disposed;
        public ConfigView()
        {
            this.SampleRates = new System.Collections.Generic.List<int>(new int[] { 44100, 48000, 88200, 96000, 176400, 192000 });
            this.StreamingServerList = new System.Collections.Generic.List<StreamingServerItem>();
            this.StreamingServerList.Add(new StreamingServerItem
            {
                index = -1,
                name = "None"
            });
            // The counter starts at 0 so server positions line up with streamServerList. For
            // example, servers A and B give None(-1), A(0), B(1).
            int i = 0;
            foreach(string name in StreamingSettings.singleton.streamServerList)
            {
                this.StreamingServerList.Add(new StreamingServerItem
                {
                    index = i++,
                    name = name
                });
            }
            // Weak-event subscriptions: the event sources do not hold strong references to this
            // view, and deliveries arrive through ReceiveWeakEvent.
            Message.ViewEqEventManager.AddListener(Message.singleton.viewEqEventSource, this);
            Message.SyncTabEventManager.AddListener(Message.singleton.syncTabEventSource, this);
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.ConfigView_DataContextChanged);
            this.InitializeComponent();
        }
        private System.Collections.Generic.List<int> _SampleRates;

        /// <summary>
        /// The setter raises no PropertyChanged, so bindings only see a list that is in place when
        /// they read it; this is why the constructor assigns both lists before InitializeComponent.
        /// </summary>
        public System.Collections.Generic.List<int> SampleRates
        {
            get { return _SampleRates; }
            set{ _SampleRates = value; }
        }
        private System.Collections.Generic.List<StreamingServerItem> _StreamingServerList;
        public System.Collections.Generic.List<StreamingServerItem> StreamingServerList
        {
            get { return _StreamingServerList; }
            set { _StreamingServerList = value; }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// A new delegate for the same instance and method compares equal to the one added, so this
        /// removes the constructor's handler. Removal happens only on the first Dispose(true). A
        /// finalizer call only marks the object disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this._disposed && disposing)
            {
                this.DataContextChanged -= new DependencyPropertyChangedEventHandler(this.ConfigView_DataContextChanged);
            }
            this._disposed = true;
        }
        // Use C# destructor syntax for finalization code.
        ~ConfigView()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }
        /// <summary>
        /// With no data context, the view resets to the first tab and shows ContentBorder. Any
        /// non-null context hides it.
        /// </summary>
        private void ConfigView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext == null)
            {
                this.MainTabs.SelectedIndex = 0;
                this.ContentBorder.Visibility = Visibility.Visible;
            }
            else
            {
                this.ContentBorder.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Casts the arguments according to the manager type. It returns true for every manager,
        /// including ones it does not recognise.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(Message.ViewEqEventManager))
            {
                this.viewEq_handler(sender, (Message.ViewEqEventSource.ViewEqEventArgs)e);
            }
            else if (managerType == typeof(Message.SyncTabEventManager))
            {
                this.syncTab_handler(sender, (Message.SyncTabEventSource.SyncTabEventArgs)e);
            }
            return true;
        }
        private void viewEq_handler(object source, Message.ViewEqEventSource.ViewEqEventArgs args)
        {
            this.MainTabs.SelectedItem = this.EqualizerTab;
        }

        private void syncTab_handler(object source, Message.SyncTabEventSource.SyncTabEventArgs args)
        {
            // Skips events this control raised itself, so its own tab changes are not applied back
            // to it.
            if (args.source != this)
            {
                this.MainTabs.SelectedIndex = args.index;
            }
        }

        // Create the NotifyPropertyChanged method to raise the event
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(String propertyName)
        {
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

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes this control as the source so that syncTab_handler here can recognise and
            // ignore its own event.
            Message.singleton.syncTabEventSource.Raise(this, this.MainTabs.SelectedIndex);
        }
    }
}
