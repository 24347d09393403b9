using System;
using System.Collections.Generic;
using System.Text;

namespace Talrotro.FunctionBuilder.Common.ExtensionMethods
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }

        /// <summary>Calls <paramref name="action"/> with each item and its index.</summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T, int> action)
        {
            int index = 0;
            foreach (T item in source)
            {
                action(item, index++);
            }
        }

        /// <summary>The item before <paramref name="item"/>; default when it is the first or not in the list.</summary>
        public static T PrecedingItem<T>(this IList<T> list, T item)
        {
            int index = list.IndexOf(item);
            return index > 0 ? list[index - 1] : default(T);
        }

        /// <summary>Appends each item with <paramref name="appendItem"/>, with <paramref name="delimiter"/> between items.</summary>
        public static void AppendItemsDelimited<T>(this StringBuilder b, IEnumerable<T> items, string delimiter, Action<StringBuilder, T> appendItem)
        {
            bool isFirst = true;
            foreach (T item in items)
            {
                if (!isFirst)
                {
                    b.Append(delimiter);
                }
                appendItem(b, item);
                isFirst = false;
            }
        }

        /// <summary>Sets <paramref name="value"/> to the entry under <paramref name="key"/> when there is one of type <typeparamref name="TValue"/>.</summary>
        public static bool TryGetValue<TKey, TValue>(this IDictionary<TKey, object> dictionary, TKey key, ref TValue value)
        {
            object found;
            if (dictionary.TryGetValue(key, out found) && found is TValue)
            {
                value = (TValue)found;
                return true;
            }
            return false;
        }
    }
}
