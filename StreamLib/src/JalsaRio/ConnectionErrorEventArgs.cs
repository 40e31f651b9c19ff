/*
 * Wraps a WebException in EventArgs so an event can pass it to handlers; Error returns it
 * unchanged.
 */
using System;
using System.Net;

namespace JalsaRio
{
    public class ConnectionErrorEventArgs : EventArgs
    {
        private readonly WebException error;

        public ConnectionErrorEventArgs(WebException ex)
        {
            this.error = ex;
        }

        public WebException Error { get { return error; } }
    }
}
