namespace Tordadex.MsiEditor.Wpf.Controls
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Masked Attributes Data Editor is a custom control used for selecting and editing the flags
    /// of Masked attributes is used in Customization tab.
    /// </summary>
    public class MaskedAttributesDataEditorForTabs : MaskedAttributesDataEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MaskedAttributesDataEditorForTabs" /> class.
        /// </summary>
        public MaskedAttributesDataEditorForTabs()
        {
            // Without the shared resource dictionary, the button keeps its default style.
            var resourceDictionary = this.TryFindResource("ResourceDictionaryGen") as ResourceDictionary;
            if (resourceDictionary == null)
            {
                return;
            }

            // The button is declared in the base class XAML, so renaming it there makes this
            // constructor throw.
            var attributesButton = this.FindName("AttributesButton") as Button;
            if (attributesButton == null)
            {
                throw new Exception("Control wih name 'AttributesButton' doesn't exist in MaskedAttributesDataEditor control.");
            }

            attributesButton.Style = resourceDictionary["CommonButtonStyle"] as Style;
        }
    }
}
