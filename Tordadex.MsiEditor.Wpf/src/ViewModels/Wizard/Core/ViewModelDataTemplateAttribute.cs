using System;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core
{
    /// <summary>
    /// Marks a view as the one that shows a view model type; the wizard window makes a data
    /// template of each marked view.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ViewModelDataTemplateAttribute : Attribute
    {
        public ViewModelDataTemplateAttribute(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; private set; }
    }
}
