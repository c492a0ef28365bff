/*
 * Wraps an HttpWebRequest as event data so handlers can read it through the public Request
 * property.
 */
using System;
using System.Net;

namespace Numerics
{
    internal sealed class WebRequestEventArgs : EventArgs
    {
        internal HttpWebRequest HttpRequest;

        internal WebRequestEventArgs(HttpWebRequest HttpRequest)
        {
            this.HttpRequest = HttpRequest;
        }
            
        /// <summary>
        /// Returns the field's current value, not a copy made at construction.
        /// </summary>
        public HttpWebRequest Request
        {
            get { return HttpRequest; }
        }
    }
}
