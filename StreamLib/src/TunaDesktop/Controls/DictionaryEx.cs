using System;
using System.Collections.Generic;

namespace TunaDesktop.Controls
{
    /// <summary>
    /// Each key maps to a FIFO queue. When filled and drained only through these methods, a key
    /// stays present only while its queue has items.
    /// </summary>
    public static class DictionaryEx
    {
        /// <summary>
        /// Add an item of TVal to the queue of items TVal for the sepcified TKey key. If key isn't existing then create it.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TVal"></typeparam>
        /// <param name="dic"></param>
        /// <param name="key">The key of the queue of items TVal to target</param>
        /// <param name="val">The item to add</param>
        public static void Add<TKey, TVal>(this IDictionary<TKey, Queue<TVal>> dic, TKey key, TVal val)
        {
            Queue<TVal> queue = null;
            // For a missing key, store the new queue before enqueuing, so the first value lands in
            // the stored queue.
            if (!dic.TryGetValue(key, out queue))
            {
                queue = dic[key] = new Queue<TVal>();
            }
            queue.Enqueue(val);
        }

        /// <summary>
        /// Try to get a value for the specified key. If there is no longuer any value to get, remove associated key.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TVal"></typeparam>
        /// <param name="dic"></param>
        /// <param name="key">The key of the queue of items TVal to target</param>
        /// <param name="val">The item to return</param>
        /// <returns>True if an item was returned, false if there was none</returns>
        public static Boolean TryGetNext<TKey, TVal>(this IDictionary<TKey, Queue<TVal>> dic, TKey key, out TVal val)
        {
            Queue<TVal> queue = null;
            if (dic.TryGetValue(key, out queue))
            {
                // A key mapped to null or to an empty queue yields false and stays in the
                // dictionary.
                if (queue != null)
                {
                    // Count is taken before dequeuing, so a count of 1 means the queue is now
                    // empty.
                    int count = queue.Count;
                    if (count > 0)
                    {
                        val = queue.Dequeue();
                        if (count == 1)
                        {
                            // Drop the emptied queue, so a later Add starts a fresh one.
                            dic.Remove(key);
                        }
                        return true;
                    }
                }    
            }
            val = default(TVal);
            return false;
        }
    }
}
