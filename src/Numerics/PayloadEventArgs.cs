/*
 * Carries one byte array to event handlers, which may replace it through Payload or set Cancel.
 * The raising code can then read both back from the same instance.
 */
using System;

namespace Numerics
{
    internal sealed class PayloadEventArgs : EventArgs
    {
        #region Public

        internal byte[] payload;
        internal bool cancelFlag = false;

        internal PayloadEventArgs(byte[] payload)
        {
            this.payload = payload;
        }

        public byte[] Payload
        {
            get
            {
                return payload;
            }
            set
            {
                payload = value;
            }
        }

        public bool Cancel
        {
            get
            {
                return cancelFlag;
            }
            set
            {
                cancelFlag = value;
            }
        }

        #endregion
    }
}
