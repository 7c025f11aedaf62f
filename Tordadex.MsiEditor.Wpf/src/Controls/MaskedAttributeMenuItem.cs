using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tordadex.MsiEditor.Lookup.ConfigurationXmlStructure;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    /// <summary>
    /// One bit of an attributes cell in the list of a masked attributes editor. Items of an
    /// Option group (same OptionGroupName) exclude each other: checking one unchecks the others.
    /// </summary>
    public class MaskedAttributeMenuItem : MenuItem
    {
        public static readonly DependencyProperty OptionGroupNameProperty =
            DependencyProperty.Register("OptionGroupName", typeof(string), typeof(MaskedAttributeMenuItem));

        public int Value { get; set; }

        /// <summary>
        /// The value as the list shows it, e.g. "0x100".
        /// </summary>
        public string HexValue { get; set; }

        public string Description { get; set; }

        public AttributeGroupType OptionGroupType { get; set; }

        public string OptionGroupName
        {
            get { return (string)GetValue(OptionGroupNameProperty); }
            set { SetValue(OptionGroupNameProperty, value); }
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            var list = Parent as ItemsControl;
            if (OptionGroupType != AttributeGroupType.Option || list == null)
            {
                return;
            }

            foreach (var item in list.Items.OfType<MaskedAttributeMenuItem>().Where(item => item != this && item.IsChecked && item.OptionGroupName == OptionGroupName).ToList())
            {
                item.IsChecked = false;
            }
        }
    }
}
