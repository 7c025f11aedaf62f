/*
 * Adds list-editing helpers: removing the matching items from an observable collection, and
 * building an array without one element.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System;

namespace Tordadex.Sft.Helpers
{
    public static class ExtensionMethods
    {
        public static int RemoveAll<T>(this ObservableCollection<T> collection, Func<T, bool> match)
        {
          // Matches are copied out first, because removing from the collection while enumerating
          // it would throw.
          var itemsToRemove = collection.Where(match).ToList();

          foreach (var item in itemsToRemove)
          {
            collection.Remove(item);
          }
          return itemsToRemove.Count;
        }
/// <summary>
/// Returns a new array and leaves source unchanged. Example: [a, b, c] at index 1 copies one
/// element before the index and one after, giving [a, c].
/// </summary>
public static T[] RemoveAt<T>(this T[] source, int index)
{
  T[] dest = new T[source.Length - 1];
  if(index > 0)
    Array.Copy(source, 0, dest, 0, index);

  if(index < source.Length - 1)
    Array.Copy(source, index + 1, dest, index, source.Length - index - 1);

  return dest;
}
    }
}
