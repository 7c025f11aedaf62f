using System.Linq;
using System.Windows.Data;
using AppvGenWpf.AdditionalForms;
using Tordadex.Sft.Process;

namespace AppvGenWpf.Helper.Registry
{
    public static class RegHelper
    {
        /// <summary>
        /// Shows the value editor with the proposed name and data and returns the value it
        /// describes, or null when it is cancelled: a new value, which the caller puts into its key
        /// in place of any value of that name, or with isEdit the value of that name in values,
        /// changed.
        /// </summary>
        public static SftValueEntity GetRegValue(ListCollectionView values, RegistryDataType type, string name, string value, ModifyOsdRegValWindow dialog, bool isEdit)
        {
            dialog.RegName = name;
            dialog.RegValue = value;
            if (dialog.ShowDialog() != true)
            {
                return null;
            }

            var regValue = isEdit ? values.OfType<SftValueEntity>().FirstOrDefault(v => v.Name == name) : null;
            regValue = regValue ?? new SftValueEntity
            {
                Name = dialog.RegName,
                ValueType = type,
                entryType = RegistryEntryType.RegistryValue,
                attributes = VRDAttribs.Reserved2 | VRDAttribs.HasValue | VRDAttribs.NonDefaultValue
            };
            regValue.ValueStr = dialog.RegValue;
            return regValue;
        }
    }
}
