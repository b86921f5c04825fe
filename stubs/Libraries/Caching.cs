// Stand-in for the allalor.common.caching library: a cache keyed by a function of its values,
// with secondary key indexes and batch lookups over them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace allalor.common.caching
{
    /// <summary>
    /// Values are stored under the key they had when stored; secondary keys follow Upsert, Remove
    /// and Clear, and are read again from the current values by Refresh.
    /// </summary>
    public class Cache<TValue, TKey> where TValue : class
    {
        private readonly Func<TValue, TKey> keyFunc;
        private readonly Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();
        private readonly List<Index> indexes = new List<Index>();

        public Cache(Func<TValue, TKey> keyFunc)
        {
            if (keyFunc == null) throw new ArgumentNullException("keyFunc");
            this.keyFunc = keyFunc;
        }

        public List<TValue> Values
        {
            get { return values.Values.ToList(); }
        }

        public void Upsert(IEnumerable<TValue> items)
        {
            if (items == null) throw new ArgumentNullException("items");
            foreach (TValue item in items)
            {
                TKey key = keyFunc(item);
                TValue old;
                if (values.TryGetValue(key, out old)) indexes.ForEach(i => i.Remove(old));
                values[key] = item;
                indexes.ForEach(i => i.Add(item));
            }
        }

        public TValue Get(TKey key)
        {
            TValue value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        public bool ContainsKey(TKey key)
        {
            return values.ContainsKey(key);
        }

        public bool ContainsValue(TValue value)
        {
            return values.ContainsValue(value);
        }

        public void Remove(TKey key)
        {
            TValue value;
            if (!values.TryGetValue(key, out value)) return;
            values.Remove(key);
            indexes.ForEach(i => i.Remove(value));
        }

        public void Remove(TValue value)
        {
            foreach (var pair in values)
            {
                if (ReferenceEquals(pair.Value, value))
                {
                    Remove(pair.Key);
                    return;
                }
            }
        }

        public void Remove(IEnumerable<TKey> keys)
        {
            foreach (TKey key in keys.ToList()) Remove(key);
        }

        public void Remove(IEnumerable<TValue> items)
        {
            foreach (TValue item in items.ToList()) Remove(item);
        }

        public void Clear()
        {
            values.Clear();
            indexes.ForEach(i => i.Clear());
        }

        public SecondaryKey<T> AddSecondaryKey<T>(Func<TValue, T> secondaryKeyFunc)
        {
            return AddSecondaryKey(secondaryKeyFunc, value => true);
        }

        /// <summary>
        /// Values that do not pass the filter are left out of the index.
        /// </summary>
        public SecondaryKey<T> AddSecondaryKey<T>(Func<TValue, T> secondaryKeyFunc, Func<TValue, bool> filter)
        {
            var key = new SecondaryKey<T>(this, secondaryKeyFunc, filter);
            indexes.Add(key);
            key.Refresh();
            return key;
        }

        public BatchGet CreateBatch()
        {
            return new BatchGet(this);
        }

        public abstract class Index
        {
            internal abstract void Add(TValue value);
            internal abstract void Remove(TValue value);
            internal abstract void Clear();
        }

        public class SecondaryKey<T> : Index
        {
            private readonly Cache<TValue, TKey> cache;
            private readonly Func<TValue, T> keyFunc;
            private readonly Func<TValue, bool> filter;
            private readonly Dictionary<T, List<TValue>> buckets = new Dictionary<T, List<TValue>>();
            private readonly Dictionary<TValue, T> indexedKeys = new Dictionary<TValue, T>(ReferenceEqualityComparer.Instance);

            internal SecondaryKey(Cache<TValue, TKey> cache, Func<TValue, T> keyFunc, Func<TValue, bool> filter)
            {
                this.cache = cache;
                this.keyFunc = keyFunc;
                this.filter = filter;
            }

            public void Refresh()
            {
                Clear();
                foreach (TValue value in cache.values.Values) Add(value);
            }

            internal List<TValue> Get(T key)
            {
                List<TValue> bucket;
                return key != null && buckets.TryGetValue(key, out bucket) ? bucket : new List<TValue>();
            }

            internal override void Add(TValue value)
            {
                if (!filter(value)) return;
                T key = keyFunc(value);
                if (key == null) return;
                List<TValue> bucket;
                if (!buckets.TryGetValue(key, out bucket)) buckets[key] = bucket = new List<TValue>();
                bucket.Add(value);
                indexedKeys[value] = key;
            }

            internal override void Remove(TValue value)
            {
                T key;
                if (!indexedKeys.TryGetValue(value, out key)) return;
                indexedKeys.Remove(value);
                List<TValue> bucket = buckets[key];
                bucket.RemoveAll(v => ReferenceEquals(v, value));
                if (bucket.Count == 0) buckets.Remove(key);
            }

            internal override void Clear()
            {
                buckets.Clear();
                indexedKeys.Clear();
            }
        }

        /// <summary>
        /// Gathers the values that meet every constraint added to it.
        /// </summary>
        public class BatchGet : IDisposable
        {
            private readonly Cache<TValue, TKey> cache;
            private List<TValue> result;

            internal BatchGet(Cache<TValue, TKey> cache)
            {
                this.cache = cache;
            }

            public void AddConstraint<T>(SecondaryKey<T> secondaryKey, T value)
            {
                if (secondaryKey == null) throw new ArgumentNullException("secondaryKey");
                List<TValue> matches = secondaryKey.Get(value);
                result = result == null ? new List<TValue>(matches) : result.Where(v => matches.Contains(v)).ToList();
            }

            public List<TValue> Result
            {
                get { return result ?? cache.Values; }
            }

            public void Dispose()
            {
                result = null;
            }
        }
    }
}
