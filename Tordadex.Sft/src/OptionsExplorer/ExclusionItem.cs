/*
 * Holds one exclusion, a type and a value, for data binding. It raises PropertyChanged only when a
 * property actually changes.
 */
using System;
using Tordadex.Sft.WpfHelpers;

namespace Tordadex.Sft.OptionsExplorer
{
    public class ExclusionItem : PropertyNotifier
    {

        /// <summary>
        /// Assigns through the properties, so change notifications fire here, before any handler
        /// can be attached.
        /// </summary>
        public ExclusionItem(ExclusionType type, string value)
        {
            Type = type;
            Value = value;
        }

        ExclusionType type;
        public ExclusionType Type
        {
            get
            {
                return type;
            }
            set
            {
                if (type == value)
                    return;
                type = value;
                RaisePropertyChanged("Type");
            }
        }

        string value;
        public string Value
        {
            get { return value; }
            set
            {
                // String comparison here is ordinal and case-sensitive, so a change in letter case
                // alone counts as a change.
                if (this.value != value)
                {
                    this.value = value;
                    RaisePropertyChanged("Value");
                }
            }
        }
    }
}
