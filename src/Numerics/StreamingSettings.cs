/*
 * Keeps the stream server names read from StreamServerDirectory, plus one reference-counted slot
 * per name, in a single shared instance. AcquireServer opens a ServerConnection on the first
 * acquire and gives that same connection to later callers. ReleaseServer closes it when the last
 * holder lets go, so each successful acquire needs one release with the same index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using Fenvitro.Briverel.StreamService;

namespace Numerics {
    internal sealed class StreamingSettings : INotifyPropertyChanged {
        private ObservableCollection<string> streamServers = new ObservableCollection<string>();
        private List<ServerSlot> serverSlots = new List<ServerSlot>();
        private sealed class ServerSlot {
            public int referenceCount;
            public ServerConnection connection;
        }
        public StreamingSettings() {
            string[] serverNames = StreamServerDirectory.GetServerNames();
            foreach (string serverName in serverNames) {
                streamServers.Add(serverName);
            }
            // One slot per name, in the same order, so an index picks the matching name and slot;
            // the list is not rebuilt later.
            for (int loop = 0; loop < streamServers.Count; loop++) {
                serverSlots.Add(new ServerSlot {referenceCount = 0, connection = null});
            }
        }
        private static StreamingSettings _singleton;
        public static StreamingSettings singleton {
            get {
                // The instance, and the server list it reads, are created on first access only.
                if (_singleton == null) {
                    _singleton = new StreamingSettings();
                }
                return _singleton;
            }
        }
        public ObservableCollection<string> streamServerList {
            get {
                return streamServers;
            }
        }
        public IAsioDriver AcquireServer(int index) {
            if (index<0||index>=streamServers.Count) {
                return null;
            }
            ServerSlot slot = serverSlots[index];
            // If opening throws, the count stays zero and the connection null, so this call
            // returns null, a later acquire tries again, and a release does nothing.
            if (slot.referenceCount == 0) {
                try {
                    slot.connection = new ServerConnection(streamServers[index]);
                    slot.referenceCount++;
                }
                catch {
                    slot.connection = null;
                }
            }
            else {
                slot.referenceCount++;
            }
            // Null comes back for an out-of-range index or a failed open.
            return slot.connection;
        }
        public void ReleaseServer(int index) {
            if (index<0||index>=streamServers.Count) {
                return;
            }
            ServerSlot slot = serverSlots[index];
            // Releases beyond the number of acquires are ignored, because the count never drops
            // below zero.
            if (slot.referenceCount>0) {
                slot.referenceCount--;
                if (slot.referenceCount == 0) {
                    slot.connection.Close();
                    slot.connection = null;
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler!=null) {
                handler(this,new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// With field 3 and value 3 this returns false and raises no event; with value 4 it stores
        /// 4, raises PropertyChanged and returns true.
        /// </summary>
        protected bool SetField<T>(ref T field,T value,string propertyName) {
            if (EqualityComparer<T>.Default.Equals(field,value)) {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
