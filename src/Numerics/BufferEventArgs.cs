/*
 * Event arguments that carry a byte buffer and a Handled flag, which starts false, so handlers can
 * replace the data or mark it done.
 */
using System;

namespace Numerics {
    internal sealed class BufferEventArgs : EventArgs {
        internal byte[] buffer;
        internal bool handled = false;
        public BufferEventArgs() {
        }
        public byte[] Buffer {
            get { return buffer; }
            set { buffer = value; }
        }
        public bool Handled {
            get { return handled; }
            set { handled = value; }
        }
    }
}
