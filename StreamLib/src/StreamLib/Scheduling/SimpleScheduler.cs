/*
 * Runs actions once after a delay on thread-pool timers and keeps each pending timer in a locked
 * set. A timer can be cancelled alone through the returned token, or all together through
 * CancelAll or Dispose. Each timer removes and disposes itself before running its action.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace StreamLib.Scheduling
{
    public class SimpleScheduler : IDisposable
    {
        private readonly HashSet<Timer> timers = new HashSet<Timer>();
        private readonly object timersLock = new object();
        private volatile bool disposed;
    
        public IDisposable In(int delay, Action action)
        {
            Timer t = null;
            // Created stopped so the callback cannot fire before t is assigned and registered,
            // which a delay of 0 would otherwise allow.
            t = new Timer((_ =>
                {
                    // Stopping first takes the timer out of the set, so a later CancelAll no
                    // longer reaches it.
                    StopTimer(t);
                    action();
                }), null, Timeout.Infinite, Timeout.Infinite);
            lock(timersLock)
            {
                timers.Add(t);	
            }

            // A delay of Timeout.Infinite (-1) never fires and stays registered until cancelled;
            // other negative values throw.
            t.Change(delay, Timeout.Infinite);
            // Disposing the token after the action ran is harmless: the set no longer holds t, and
            // a second Timer.Dispose has no effect.
            return new DisposeActionToken((() => this.StopTimer(t)));
        }

        private void StopTimer(Timer timer)
        {
            lock(timersLock)
            {
                this.timers.Remove(timer);
            }
            
            try
            {
                timer.Dispose();
            }
            catch (ObjectDisposedException) { }
         }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~SimpleScheduler()
        {
            Dispose(false);
        }
        private void Dispose(bool disposing)
        {
            if (!disposing || disposed)
            {
                return;
            }

            disposed = true;
            lock (this.timersLock)
            {
                // ToList copies the set because StopTimer removes from it. StopTimer's nested lock
                // on the same object succeeds because Monitor locks are reentrant.
                foreach (var timer in this.timers.ToList())
                {
                    StopTimer(timer);
                }
            }
        }

        public void CancelAll()
        {
            lock (timersLock)
            {
                foreach (var timer in this.timers.ToList())
                {
                    StopTimer(timer);
                }
            }
        }
    }
}
