/*
 * Variant of the lookup cell editor that gives the inherited Lookup combo box a tab-specific
 * style, template and item style, then focuses the text box from that new template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ResourceDictionary = System.Windows.ResourceDictionary;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public class StringLookupDataEditorForTabs : StringLookupDataEditor
    {
        #region Fields

        private MsiTextBox editableTextBox;

        #endregion

        #region ctor

        public StringLookupDataEditorForTabs()
        {
            var resDictionary = this.TryFindResource("ResourceDictionaryGen") as ResourceDictionary;

            // Without the shared dictionary the base appearance is kept unchanged.
            if (resDictionary == null) return;

            var combo = this.FindName("Lookup") as ComboBox;
            if (combo == null)
            {
                throw new Exception(
                    "Control wih name 'Lookup' doesn't exist in StringLookupDataEditor control.");
            }

            combo.Style = resDictionary["DarkBlueComboBoxStyle"] as Style;
            combo.Template = this.TryFindResource("ComboBoxSpecialLookupTemplateForTabs") as ControlTemplate;
            combo.ItemContainerStyle = resDictionary["DarkBlueComboBoxItemStyle"] as Style;

            combo.IsEditable = true;
            // Applying the template again after replacing it creates the new PART_EditableTextBox
            // that is looked up next.
            combo.ApplyTemplate();
            this.editableTextBox = combo.Template.FindName("PART_EditableTextBox", combo) as MsiTextBox;
        } 
        #endregion

        #region Helpers
        protected override void SetFocus()
        {
            // The base call runs first, so the text box of the replaced template ends up with
            // focus.
            base.SetFocus();

            if (this.editableTextBox != null)
                this.editableTextBox.Focus();
        } 
        #endregion
    }
}
