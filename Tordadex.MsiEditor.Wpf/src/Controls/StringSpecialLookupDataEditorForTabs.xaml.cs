/*
 * Restyles the inherited SpecialLookup combo box for tabs, setting a tab-specific item template as
 * well as the style, control template and item container style. It then keeps the editable text
 * box of the new template for focusing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public class StringSpecialLookupDataEditorForTabs : StringSpecialLookupDataEditor
    {
        #region Fields

        private MsiTextBox _editableTextBox;

        #endregion

        #region ctor
        public StringSpecialLookupDataEditorForTabs()
        {
            var resDictionary = this.TryFindResource("ResourceDictionaryGen") as ResourceDictionary;

            // If the shared dictionary cannot be found, the control keeps its base appearance and
            // focus behaviour.
            if (resDictionary == null) return;

            ComboBox combo = this.FindName("SpecialLookup") as ComboBox;
            if (combo == null)
            {
                throw new Exception(
                    "Control wih name 'Lookup' doesn't exist in StringLookupDataEditor control.");
            }

            combo.Style = resDictionary["DarkBlueComboBoxStyle"] as Style;
            combo.Template = this.TryFindResource("ComboBoxSpecialLookupTemplateForTabs") as ControlTemplate;
            combo.ItemContainerStyle = resDictionary["DarkBlueComboBoxItemStyle"] as Style;
            combo.ItemTemplate = this.TryFindResource("ComboBoxSpecialLookupItemDataTemplateForTabs") as DataTemplate;

            combo.IsEditable = true;
            // ApplyTemplate must follow the template swap; otherwise FindName would search a
            // template that has not been built yet.
            combo.ApplyTemplate();
            this._editableTextBox = combo.Template.FindName("PART_EditableTextBox", combo) as
                MsiTextBox;
        }

        #endregion

        #region Helpers
        protected override void SetFocus()
        {
            // Base focus runs first, so this text box is the last one focused.
            base.SetFocus();

            if (this._editableTextBox != null)
                this._editableTextBox.Focus();
        } 
        #endregion
    }
}
