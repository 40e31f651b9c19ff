/*
 * Tracks one operation in a single integer state that leaves pending only once per Reset, through
 * a compare-exchange. The first SetAsCompleted stores the exception, signals the wait handle if
 * one exists and calls the callback on the completing thread. The wait handle is made lazily under
 * a lock and starts signalled when completion came first, so a late waiter is not stuck. EndInvoke
 * waits if needed and rethrows any stored exception.
 */
using System;
using System.Threading;

namespace StreamLib.Async
{
    /// <summary>
    /// An IAsyncResult that is completed once, from any thread, with an optional exception. The
    /// callback runs on completion; EndInvoke waits for it and rethrows the stored exception.
    /// </summary>
    public class AsyncResultNoResult : IAsyncResult
    {
        private const int StatePending = 0;
        private const int StateCompletedSynchronously = 1;
        private const int StateCompletedAsynchronously = 2;

        private int completedState = StatePending;
        private ManualResetEvent asyncWaitHandle;
        private Exception exception;

        public AsyncCallback AsyncCallback { get; set; }

        public Object AsyncState { get; set; }

        public void SetAsCompleted(Exception exception, Boolean completedSynchronously)
        {
            // Only the first completion counts; a later one is ignored.
            var newState = completedSynchronously ? StateCompletedSynchronously : StateCompletedAsynchronously;
            // The exchange only succeeds from pending, so of two racing completions exactly one
            // gets past here.
            if (Interlocked.CompareExchange(ref completedState, newState, StatePending) != StatePending)
            {
                return;
            }
            this.exception = exception;

            // Pairs with the lock in AsyncWaitHandle: either the handle exists and is set here, or
            // it is created later with IsCompleted already true.
            lock (this)
            {
                if (asyncWaitHandle != null)
                {
                    asyncWaitHandle.Set();
                }
            }

            var callback = AsyncCallback;
            if (callback != null)
            {
                // The callback runs on whichever thread called SetAsCompleted.
                callback(this);
            }
        }

        public void EndInvoke()
        {
            // Skipping the wait for a finished operation means no event is ever created for it.
            if (!IsCompleted)
            {
                AsyncWaitHandle.WaitOne();
            }
            if (exception != null)
            {
                throw exception;
            }
        }

        public virtual void Reset()
        {
            exception = null;
            Interlocked.Exchange(ref completedState, StatePending);
            lock (this)
            {
                if (asyncWaitHandle != null)
                {
                    // An existing handle is unsignalled so later waiters block until the next
                    // completion.
                    asyncWaitHandle.Reset();
                }
            }
        }

        public Boolean CompletedSynchronously
        {
            get { return Thread.VolatileRead(ref completedState) == StateCompletedSynchronously; }
        }

        public Boolean IsCompleted
        {
            get { return Thread.VolatileRead(ref completedState) != StatePending; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (this)
                {
                    if (asyncWaitHandle == null)
                    {
                        asyncWaitHandle = new ManualResetEvent(IsCompleted);
                    }
                    return asyncWaitHandle;
                }
            }
        }
    }
}
