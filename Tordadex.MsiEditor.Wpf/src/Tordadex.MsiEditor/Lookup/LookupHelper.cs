using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tordadex.MsiEditor.Lookup.ConfigurationXmlStructure;
using Tordadex.MsiEditor.Lookup.SpecialLookups;

namespace Tordadex.MsiEditor.Lookup
{
    public enum SpecialLookupType
    {
        ComponentName,
        DirectoryName
    }

    /// <summary>
    /// What the cell editors of a package look up (Msi.LookupHelper): the special lookup lists,
    /// the choices inside a formatted value, and the attribute lists of an AttributesMask column.
    /// </summary>
    public class LookupHelper
    {
        private readonly Msi msi;

        internal LookupHelper(Msi msi)
        {
            this.msi = msi;
            SpecialLookupStorage = new SpecialLookupStorage(msi);
        }

        /// <summary>
        /// Whether the lookup maps it reads are loaded.
        /// </summary>
        public bool IsLoaded
        {
            get { return msi.LookupMaps.IsLoaded; }
        }

        public SpecialLookupStorage SpecialLookupStorage { get; private set; }

        /// <summary>
        /// The attributes of the groups in order, an item without a name (a separator) before each
        /// group but the first.
        /// </summary>
        public static ObservableCollection<MaskedAttributeCollectionItem> GenerateMaskedAttributesCollection(IEnumerable<AttributeGroup> attributeGroups)
        {
            var items = new ObservableCollection<MaskedAttributeCollectionItem>();
            foreach (var group in attributeGroups)
            {
                if (items.Count > 0)
                {
                    items.Add(new MaskedAttributeCollectionItem { AttributeGroup = group.Name, GroupType = group.GroupType });
                }

                foreach (var attribute in group.Attributes)
                {
                    items.Add(new MaskedAttributeCollectionItem
                        {
                            AttributeName = attribute.Name,
                            AttributeValue = attribute.Value,
                            AttributeDescription = attribute.Description,
                            AttributeGroup = group.Name,
                            GroupType = group.GroupType
                        });
                }
            }

            return items;
        }

        /// <summary>
        /// The choices for the reference typed so far in a formatted value, e.g. "[#" or "[#ma":
        /// files for [# and [!, components for [$, environment variables for [%, properties and
        /// folders for [. Null when the text starts no reference ("[" first) or for [~.
        /// </summary>
        public ObservableCollection<SpecialLookupCollectionItem> OnFormattedValueChanged(string key)
        {
            if (string.IsNullOrEmpty(key) || key[0] != '[')
            {
                return null;
            }

            var maps = msi.LookupMaps;
            IEnumerable<SpecialLookupCollectionItem> items;
            switch (key.Length > 1 ? key[1] : ' ')
            {
                case '#':
                case '!':
                    items = maps.FileMap.Select(x => new SpecialLookupCollectionItem(x.Key, x.Value.FileTargetPath));
                    break;
                case '$':
                    items = maps.ComponentMap.Select(x => new SpecialLookupCollectionItem(x.Key, x.Value.ComponentInfo));
                    break;
                case '%':
                    items = Environment.GetEnvironmentVariables().Cast<DictionaryEntry>()
                                       .Select(x => new SpecialLookupCollectionItem((string)x.Key, (string)x.Value));
                    break;
                case '~':
                    return null;
                default:
                    items = LookupMaps.LookupMaps.Rows(msi, "Property").Select(row => new SpecialLookupCollectionItem(row["Property"].ToString(), row["Value"].ToString()))
                        .Concat(maps.DirectoryMap.Select(x => new SpecialLookupCollectionItem(x.Key, x.Value.FullTargetPath)));
                    break;
            }

            return new ObservableCollection<SpecialLookupCollectionItem>(items.OrderBy(item => item.Text, StringComparer.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// An attribute of an AttributesMask column as the editors list it; one without a name stands
    /// for a separator.
    /// </summary>
    public class MaskedAttributeCollectionItem
    {
        public string AttributeName { get; set; }

        public int AttributeValue { get; set; }

        public string AttributeDescription { get; set; }

        /// <summary>
        /// The group's name; in Control.Attributes the control types it is for.
        /// </summary>
        public string AttributeGroup { get; set; }

        public AttributeGroupType GroupType { get; set; }
    }
}
