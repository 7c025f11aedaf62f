/*
 * Code-behind for the merge module file selection view, tagged with SelectMergeModulesStep. When
 * the view loads, it calls Activate on its DataContext if that implements IActivateable.
 */
using System.Windows.Controls;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportMergeModule;

namespace Tordadex.MsiEditor.Wpf.Views.Wizard.ImportMergeModule.ImportMergeModuleSteps
{
    [ViewModelDataTemplate(typeof(SelectMergeModulesStep))]
    public partial class ImportFilesView : UserControl
    {
        public ImportFilesView()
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
