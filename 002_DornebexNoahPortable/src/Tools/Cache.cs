using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Dornebex.Noah.Portable.Tools
{
    /// <summary>
    /// The program's in-memory cache (Global.Cache). An entry can depend on names (the Ids in "N"
    /// format, list tags …): invalidating a name drops every entry that depends on it. An entry can
    /// also expire at a time (UTC). Either way, the entry's expired callbacks are called once it is
    /// gone.
    /// </summary>
    public class Cache
    {
        public delegate void dExpired(string key, object value);

        private class Entry
        {
            public object Value;
            public DateTime? ExpiresAt;
            public string[] Dependencies;
            public dExpired OnExpired;
        }

        private readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
        private readonly Timer expirationTimer;

        public Cache()
        {
            expirationTimer = new Timer(o => RemoveExpired(), null, 1000, 1000);
        }

        /// <summary>
        /// Null when the key is not cached or has expired.
        /// </summary>
        public object this[string key]
        {
            get
            {
                lock (entries)
                {
                    return entries.TryGetValue(key, out var entry) && !(entry.ExpiresAt <= DateTime.UtcNow) ? entry.Value : null;
                }
            }
        }

        public void Add(string key, object value, params string[] dependencies)
        {
            Add(key, value, null, null, dependencies);
        }

        public void Add(string key, object value, DateTime expiresAt, params string[] dependencies)
        {
            Add(key, value, expiresAt, null, dependencies);
        }

        public void Add(string key, object value, dExpired onExpired, params string[] dependencies)
        {
            Add(key, value, null, onExpired, dependencies);
        }

        /// <summary>
        /// Replaces any entry under key.
        /// </summary>
        public void Add(string key, object value, DateTime? expiresAt, dExpired onExpired, params string[] dependencies)
        {
            lock (entries)
            {
                entries[key] = new Entry { Value = value, ExpiresAt = expiresAt, OnExpired = onExpired, Dependencies = dependencies ?? new string[0] };
            }
        }

        /// <summary>
        /// The values cached (and not expired) that are a T, each once.
        /// </summary>
        public T[] ValuesOf<T>()
        {
            lock (entries)
            {
                return entries.Values.Where(x => !(x.ExpiresAt <= DateTime.UtcNow)).Select(x => x.Value).OfType<T>().Distinct().ToArray();
            }
        }

        /// <summary>
        /// Adds a callback to the entry under key, if it is cached.
        /// </summary>
        public void AddExpiration(string key, dExpired onExpired)
        {
            lock (entries)
            {
                if (onExpired != null && entries.TryGetValue(key, out var entry))
                    entry.OnExpired += onExpired;
            }
        }

        /// <summary>
        /// Drops every entry that depends on dependency; with notify, the listeners registered in
        /// StaticEventNotifications for it are told.
        /// </summary>
        public void InvalidateDependency(string dependency, bool notify = true)
        {
            Remove(x => x.Value.Dependencies.Contains(dependency));
            if (notify)
                StaticEventNotifications.InvokeCacheInvalidated(null, null, new[] { dependency });
        }

        private void RemoveExpired()
        {
            var now = DateTime.UtcNow;
            Remove(x => x.Value.ExpiresAt <= now);
        }

        private void Remove(Func<KeyValuePair<string, Entry>, bool> match)
        {
            List<KeyValuePair<string, Entry>> removed;
            lock (entries)
            {
                removed = entries.Where(match).ToList();
                foreach (var item in removed)
                    entries.Remove(item.Key);
            }
            foreach (var item in removed)
                item.Value.OnExpired?.Invoke(item.Key, item.Value.Value);
        }
    }
}
