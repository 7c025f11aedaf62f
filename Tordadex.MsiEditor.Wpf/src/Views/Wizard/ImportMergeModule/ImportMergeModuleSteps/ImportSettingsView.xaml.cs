/*
 * Code-behind for the merge module import settings view, tagged with ImportSettingsStep. When the
 * view loads, it calls Activate on its DataContext if that implements IActivateable.
 */
using System.Windows.Controls;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportMergeModule;

namespace Tordadex.MsiEditor.Wpf.Views.Wizard.ImportMergeModule.ImportMergeModuleSteps
{
    [ViewModelDataTemplate(typeof(ImportSettingsStep))]
    public partial class ImportSettings : UserControl
    {
        public ImportSettings()
        {
            InitializeComponent();
            // DataContext is read only when Loaded fires. Loaded can fire again when the view
            // re-enters the tree, so Activate may run more than once.
            Loaded += (s, e) =>
            {
                var activateable = DataContext as IActivateable;
                if (activateable != null)
                {
                    activateable.Activate();
                }
            };
        }
    }
}
