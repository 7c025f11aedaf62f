using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Tordadex.MsiEditor.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Runs the action for each item in order, on the calling thread (a ParallelQuery too).
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
