/*
 * Small collection helpers: case-aware membership tests, insert-if-absent for lists and
 * dictionaries, array builders sized from a known count, order-preserving DistinctBy, lazy
 * shuffling and fixed-size chunking. Each method stands alone, and none keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Prinotix.Sweep
{
    public static class ListExtensions
    {
        public static bool Contains(
          this IEnumerable<string> value,
          string containString,
          bool ignoreCase)
        {
            if (value == null || containString == null)
                return false;
            // A null source or a null search string gives false rather than an exception. With
            // ignoreCase, the comparison is ordinal case-insensitive, so "ABC" matches "abc".
            return !ignoreCase ? value.Contains(containString) : Enumerable.Contains<string>(value, containString, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true whenever the dictionary changed. An existing key is overwritten only when
        /// its value differs by object.Equals, so re-adding the same pair returns false.
        /// </summary>
        public static bool AddUnique<TKey, TValue>(
          this Dictionary<TKey, TValue> list,
          TKey key,
          TValue value)
        {
            if (list.ContainsKey(key))
            {
                if (object.Equals(list[key], value))
                    return false;
                list[key] = value;
            }
            else
                list.Add(key, value);
            return true;
        }

        /// <summary>
        /// The membership check scans the list, so each call costs O(n).
        /// </summary>
        public static bool AddUnique<T>(this List<T> list, T value)
        {
            if (list.Contains(value))
                return false;
            list.Add(value);
            return true;
        }

        /// <summary>
        /// Items repeated inside values are also added once, because each is in the list before the
        /// next one is checked.
        /// </summary>
        public static void AddUnique<T>(this List<T> list, IEnumerable<T> values)
        {
            foreach (T value in values)
            {
                if (!list.Contains(value))
                    list.Add(value);
            }
        }

        /// <summary>
        /// With ignoreCase, "Abc" is refused when "abc" is already present; the first spelling is
        /// kept.
        /// </summary>
        public static bool AddUnique(this List<string> list, string value, bool ignoreCase = false)
        {
            if (ignoreCase)
            {
                if (Enumerable.Contains<string>(list, value, StringComparer.OrdinalIgnoreCase))
                    return false;
            }
            else if (list.Contains(value))
                return false;
            list.Add(value);
            return true;
        }
        
        public static bool AddUnique(
          this List<string> list,
          IEnumerable<string> values,
          bool ignoreCase = false)
        {
            // True if at least one string was added.
            bool added = false;
            foreach (string value in values)
            {
                if (list.AddUnique(value, ignoreCase))
                    added = true;
            }
            return added;
        }

        public static TResult[] SelectToArray<T, TResult>(
          this ICollection<T> source,
          Func<T, TResult> func)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            // Sized from Count, so the enumeration must yield exactly that many items.
            TResult[] results = new TResult[source.Count];
            int index = 0;
            foreach (T item in source)
                results[index++] = func(item);
            return results;
        }

        public static TSource[] ToArray<TSource>(
          this IEnumerable<TSource> source,
          int count)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (count < 0)
                throw new ArgumentOutOfRangeException("count");
            // source must yield exactly count items. Fewer items fail the index check below.
            TSource[] items = new TSource[count];
            int index = 0;
            foreach (TSource item in source)
                items[index++] = item;
            if (index != count)
                throw new ArgumentOutOfRangeException();
            return items;
        }

        public static TSource[] SelectToArray<TSource>(
          this ICollection<TSource> source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            int count = source.Count;
            if (count < 0)
                throw new ArgumentOutOfRangeException("count");
            TSource[] items = new TSource[count];
            int index = 0;
            using (IEnumerator<TSource> enumerator = source.GetEnumerator())
            {
                // Stops at Count, so extra items are ignored, while fewer items throw below.
                while (index < count && enumerator.MoveNext())
                    items[index++] = enumerator.Current;
            }
            if (index != count)
                throw new ArgumentOutOfRangeException();
            return items;
        }

        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
          this IEnumerable<TSource> source,
          Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                // HashSet.Add returns false for a key already seen, so the first element per key
                // is kept and source order is preserved. Evaluation is lazy.
                if (seenKeys.Add(keySelector(element)))
                    yield return element;
            }
        }

        public static IEnumerable<TSource> DistinctBy<TSource>(
          this IEnumerable<TSource> source,
          IEqualityComparer<TSource> comparer)
        {
            // A null comparer falls back to default equality.
            HashSet<TSource> seenKeys = comparer != null ? new HashSet<TSource>(comparer) : new HashSet<TSource>();
            foreach (TSource element in source)
            {
                if (seenKeys.Add(element))
                    yield return element;
            }
        }

        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source, Random rng)
        {
            // The source is materialised when enumeration starts, not when Shuffle is called.
            T[] elements = source.ToArray<T>();
            for (int i = elements.Length - 1; i >= 0; --i)
            {
                // Fisher–Yates done lazily: pick from the i+1 unpicked slots, yield that item,
                // then move slot i into it. For [a,b,c], i=2 picking 0 yields a and leaves
                // [c,b,c]; later picks see only c and b.
                int swapIndex = rng.Next(i + 1);
                yield return elements[swapIndex];
                elements[swapIndex] = elements[i];
            }
        }

        public static IEnumerable<IEnumerable<T>> Split<T>(
          this ICollection<T> self,
          int chunkSize)
        {
            List<List<T>> chunks = new List<List<T>>();
            // Rounds up, so 7 items with chunkSize 3 give chunks of 3, 3 and 1. The chunks are
            // built eagerly despite the IEnumerable return type.
            int chunkCount = (int)Math.Ceiling((double)self.Count / chunkSize);
            for (int chunkIndex = 0; chunkIndex < chunkCount; ++chunkIndex)
            {
                int start = chunkIndex * chunkSize;
                int end = start + chunkSize;
                List<T> chunk = new List<T>(chunkSize);
                for (int index = start; index < end && index < self.Count; ++index)
                    chunk.Add(Enumerable.ElementAt<T>(self, index));
                chunks.Add(chunk);
            }
            return chunks;
        }
    }
}
