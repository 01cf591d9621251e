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
            return !ignoreCase ? value.Contains(containString) : Enumerable.Contains<string>(value, containString, (IEqualityComparer<string>)StringComparer.OrdinalIgnoreCase);
        }

        public static bool AddUnique<TKey, TValue>(
          this Dictionary<TKey, TValue> list,
          TKey key,
          TValue value)
        {
            if (list.ContainsKey(key))
            {
                if (object.Equals((object)list[key], (object)value))
                    return false;
                list[key] = value;
            }
            else
                list.Add(key, value);
            return true;
        }

        public static bool AddUnique<T>(this List<T> list, T value)
        {
            if (list.Contains(value))
                return false;
            list.Add(value);
            return true;
        }

        public static void AddUnique<T>(this List<T> list, IEnumerable<T> values)
        {
            foreach (T obj in values)
            {
                if (!list.Contains(obj))
                    list.Add(obj);
            }
        }

        public static bool AddUnique(this List<string> list, string value, bool ignoreCase = false)
        {
            if (ignoreCase)
            {
                if (Enumerable.Contains<string>(list, value, (IEqualityComparer<string>)StringComparer.OrdinalIgnoreCase))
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
            bool flag = false;
            foreach (string str in values)
            {
                if (list.AddUnique(str, ignoreCase))
                    flag = true;
            }
            return flag;
        }

        public static TResult[] SelectToArray<T, TResult>(
          this ICollection<T> source,
          Func<T, TResult> func)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            TResult[] objArray = new TResult[source.Count];
            int num = 0;
            foreach (T obj in (IEnumerable<T>)source)
                objArray[num++] = func(obj);
            return objArray;
        }

        public static TSource[] ToArray<TSource>(
          this IEnumerable<TSource> source,
          int count)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (count < 0)
                throw new ArgumentOutOfRangeException("count");
            TSource[] objArray = new TSource[count];
            int num = 0;
            foreach (TSource obj in source)
                objArray[num++] = obj;
            if (num != count)
                throw new ArgumentOutOfRangeException();
            return objArray;
        }

        public static TSource[] SelectToArray<TSource>(
          this ICollection<TSource> source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            int count = source.Count;
            if (count < 0)
                throw new ArgumentOutOfRangeException("count");
            TSource[] objArray = new TSource[count];
            int num = 0;
            using (IEnumerator<TSource> enumerator = ((IEnumerable<TSource>)source).GetEnumerator())
            {
                while (num < count && enumerator.MoveNext())
                    objArray[num++] = enumerator.Current;
            }
            if (num != count)
                throw new ArgumentOutOfRangeException();
            return objArray;
        }

        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
          this IEnumerable<TSource> source,
          Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                    yield return element;
            }
        }

        public static IEnumerable<TSource> DistinctBy<TSource>(
          this IEnumerable<TSource> source,
          IEqualityComparer<TSource> comparer)
        {
            HashSet<TSource> seenKeys = comparer != null ? new HashSet<TSource>(comparer) : new HashSet<TSource>();
            foreach (TSource element in source)
            {
                if (seenKeys.Add(element))
                    yield return element;
            }
        }

        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source, Random rng)
        {
            T[] elements = source.ToArray<T>();
            for (int i = elements.Length - 1; i >= 0; --i)
            {
                int swapIndex = rng.Next(i + 1);
                yield return elements[swapIndex];
                elements[swapIndex] = elements[i];
            }
        }

        public static IEnumerable<IEnumerable<T>> Split<T>(
          this ICollection<T> self,
          int chunkSize)
        {
            List<List<T>> action = new List<List<T>>();
            int num1 = (int)Math.Ceiling((double)self.Count / (double)chunkSize);
            for (int index1 = 0; index1 < num1; ++index1)
            {
                int num2 = index1 * chunkSize;
                int num3 = num2 + chunkSize;
                List<T> objList = new List<T>(chunkSize);
                for (int index2 = num2; index2 < num3 && index2 < self.Count; ++index2)
                    objList.Add(Enumerable.ElementAt<T>((IEnumerable<T>)self, index2));
                action.Add(objList);
            }
            return (IEnumerable<IEnumerable<T>>)action;
        }
    }
}
