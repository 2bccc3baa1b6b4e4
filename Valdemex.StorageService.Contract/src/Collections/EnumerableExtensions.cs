using System.Collections.Generic;

namespace Valdemex.Common.Collections
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Pairs each element with its position: Key is the zero-based index, Value the element.
        /// </summary>
        public static IEnumerable<KeyValuePair<int, T>> GetIndexedEnumerable<T>(this IEnumerable<T> source)
        {
            int index = 0;
            foreach (T item in source)
            {
                yield return new KeyValuePair<int, T>(index++, item);
            }
        }
    }
}
