using System;
using System.Windows.Threading;

namespace TunaDesktop.Controls.MarqueeSearch.SubControls
{
    public static class DispatcherEx
    {
        /// <summary>
        /// Runs the action at once when called on the dispatcher's own thread, else invokes it
        /// there and waits for it.
        /// </summary>
        public static void InvokeOrExecute(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(DispatcherPriority.Normal, action);
        }
    }
}
