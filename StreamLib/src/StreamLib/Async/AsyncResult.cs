/*
 * Adds a typed result to AsyncResultNoResult: completion stores the value, then completes the
 * base, and EndInvoke returns the value after the base EndInvoke returns.
 */
using System;

namespace StreamLib.Async
{
    public class AsyncResult<TResult> : AsyncResultNoResult
    {
        private TResult m_result = default(TResult);

        public AsyncResult() { }

        public void SetAsCompletedAsync(TResult result) { SetAsCompleted(result, false); }

        public new void SetAsCompleted(TResult result) { SetAsCompleted(result, true); }


        public void SetAsCompleted(TResult result, Boolean completedSynchronously)
        {
            m_result = result;
            base.SetAsCompleted(null, completedSynchronously);
        }

        public new TResult EndInvoke()
        {
            base.EndInvoke();
            return m_result;
        }

        public override void Reset()
        {
            base.Reset();
            // Clears the stored value so a reused instance does not return the previous result.
            m_result = default(TResult);
        }

    }
}
