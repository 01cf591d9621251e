/*
 * Wraps a List<T> so that each member runs under a lock on that private list, which no outside
 * code can take. Reads go through Count, the indexer and enumeration, and the list changes only
 * through Add, Remove and Clear.
 */
using System.Collections;
using System.Collections.Generic;

namespace Prinotix.Sweep
{
    /// <summary>
    /// A list whose members lock it; enumeration walks a copy taken under the lock.
    /// </summary>
    public class ThreadSafeList<T> : IEnumerable<T>
    {
        private readonly List<T> _list = new List<T>();

        public int Count
        {
            get { lock (_list) return _list.Count; }
        }

        public T this[int index]
        {
            get { lock (_list) return _list[index]; }
        }

        public void Add(T item)
        {
            lock (_list) _list.Add(item);
        }

        public bool Remove(T item)
        {
            lock (_list) return _list.Remove(item);
        }

        public bool Contains(T item)
        {
            lock (_list) return _list.Contains(item);
        }

        public void Clear()
        {
            lock (_list) _list.Clear();
        }

        /// <summary>
        /// The copy is made inside the lock, so a foreach sees the list as it was at that moment
        /// and is not broken by Add, Remove or Clear on other threads.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            lock (_list) return new List<T>(_list).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
