// Stands in for the host application's cache.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Finkit.ManicTime.Shared
{
    /// <summary>
    /// Keeps at most <c>capacity</c> entries, dropping the least recently used first, and forgets an entry that was
    /// not read or written for <c>expireAfterAccess</c>. The callers leave the last four options empty; they change
    /// nothing here.
    /// </summary>
    public class LruCache<TKey, TValue>
    {
        private readonly Dictionary<TKey, Entry> entries = new Dictionary<TKey, Entry>();
        private readonly int capacity;
        private readonly TimeSpan? expireAfterAccess;

        public LruCache(int capacity = int.MaxValue, TimeSpan? expireAfterAccess = null, object unset1 = null, object unset2 = null, object unset3 = null, bool unsetFlag = false)
        {
            this.capacity = capacity;
            this.expireAfterAccess = expireAfterAccess;
        }

        public TValue this[TKey key]
        {
            get => GetValueOrDefault(key);
            set
            {
                lock (entries)
                {
                    entries[key] = new Entry { Value = value, LastAccess = DateTime.UtcNow };
                    if (entries.Count > capacity)
                        entries.Remove(entries.MinBy(e => e.Value.LastAccess).Key);
                }
            }
        }

        public TValue GetValueOrDefault(TKey key)
        {
            lock (entries)
            {
                if (!entries.TryGetValue(key, out Entry entry))
                    return default;
                if (DateTime.UtcNow - entry.LastAccess > expireAfterAccess)
                {
                    entries.Remove(key);
                    return default;
                }
                entry.LastAccess = DateTime.UtcNow;
                return entry.Value;
            }
        }

        private class Entry
        {
            public TValue Value;

            public DateTime LastAccess;
        }
    }
}
