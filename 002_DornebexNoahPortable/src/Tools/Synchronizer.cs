using System.Collections.Concurrent;

namespace Dornebex.Noah.Portable.Tools
{
    /// <summary>
    /// One lock object per key, so that work on one key does not wait for work on another:
    /// lock (Locker.Lock(key)) { … }.
    /// </summary>
    public class Synchronizer<T>
    {
        private readonly ConcurrentDictionary<T, object> locks = new ConcurrentDictionary<T, object>();

        public object Lock(T key)
        {
            return locks.GetOrAdd(key, _ => new object());
        }
    }
}
