using System;

namespace JalsaRio {
    /// <summary>
    /// Thrown when the maximum number of retries on a request is exceeded.
    /// </summary>
    public class MaxRetriesExceededException : Exception {
        /// <summary>
        /// Carries no message; callers tell it apart by type alone.
        /// </summary>
        public MaxRetriesExceededException() : base() { }
    }
}
