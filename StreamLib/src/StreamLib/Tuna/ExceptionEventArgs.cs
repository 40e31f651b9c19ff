/*
 * Carries one exception as event data so an event can pass it to its handlers through a read-only
 * property.
 */
using System;

namespace StreamLib.Tuna
{
    public class ExceptionEventArgs : EventArgs
    {
        readonly Exception ex;
        public ExceptionEventArgs(Exception ex)
        {
            this.ex = ex;
        }

        public Exception Exception { get { return ex; } }
    }
}
