/*
 * Orders CommonLog items by their Type for non-generic sorts such as ArrayList.Sort; any other
 * object, null included, makes Compare throw ArgumentException.
 */
using System;
using System.Collections;
using Tordadex.Sft.Debug;

namespace AppvGenWpf.Classes
{
    public class SortLogsByType : IComparer
    {
        public int Compare(object x, object y)
        {
            if (!(x is CommonLog) || !(y as CommonLog != null))
                throw new ArgumentException("SortLogsByType can only sort CommonLog objects.");

            var p1 = x as CommonLog;
            var p2 = y as CommonLog;

            return p1.Type.CompareTo(p2.Type);
        }
    }
}
