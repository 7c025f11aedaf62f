/*
 * Log entry pairing a DebugInfoType with a step text, sortable by type.
 */
using System;
using Tordadex.Sft.Utils;
using log4net;

namespace Tordadex.Sft.Debug
{
    public class CommonLog : IComparable
    {
        #region Properties

        public DebugInfoType Type { get; set; }

        public string Step { get; set; }
        #endregion

        #region .cnts

        public CommonLog(DebugInfoType type, string step)
        {
            Type = type;
            Step = step;
        }

        public int CompareTo(object obj)
        {
            if(!(obj is CommonLog))
            {
                throw new ArgumentException("SortLogsByType can only sort CommonLog objects.");
            }
            CommonLog other = obj as CommonLog;

            // Compares the other entry's Type to this one, so sorting gives descending Type order.
            // A null or non-CommonLog argument fails the is-check and throws ArgumentException.
            return other.Type.CompareTo(Type);
        }

        #endregion
    }
}
