/*
 * Event arguments built around a byte payload given at construction. Handlers may replace the
 * payload through the setter and set Handled, which starts false.
 */
using System;

namespace Numerics {
    internal sealed class HandledPayloadEventArgs : EventArgs {
        internal byte[] payload;
        internal bool handled = false;
        internal HandledPayloadEventArgs(byte[] payload) {
            this.payload = payload;
        }
        public byte[] Payload {
            get { return payload; }
            set { payload = value; }
        }
        public bool Handled {
            get { return handled; }
            set { handled = value; }
        }
    }
}
