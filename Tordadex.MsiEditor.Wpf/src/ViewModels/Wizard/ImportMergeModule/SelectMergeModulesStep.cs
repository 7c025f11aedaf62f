using System.Collections.Generic;
using System.Collections.ObjectModel;
using Tordadex.MsiEditor.Exceptions;
using Tordadex.MsiEditor.MergeModules;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using Microsoft.Win32;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportMergeModule
{
    /// <summary>
    /// Wizard step listing the merge modules to merge: modules are added from .msm files and
    /// removed again; the first activation asks for the files at once.
    /// </summary>
    public class SelectMergeModulesStep : WizardStepViewModelBase, IActivateable
    {
        private readonly ImportMergeModuleContext context;

        private bool isAlreadyActivated;

        public SelectMergeModulesStep(ImportMergeModuleContext context)
        {
            this.context = context;
            AddMergeModulesCommand = new Command(o => AddMergeModules());
            RemoveMergeModuleCommand = new Command(o => RemoveMergeModule(), o => SelectedMergeModule != null);
        }

        public override string DisplayName
        {
            get { return ResxTranslationProvider.TranslateFromResource("MergeModulesStep"); }
        }

        public ObservableCollection<MergeModuleInfo> MergeModules
        {
            get { return context.MergeModules; }
        }

        public MergeModuleInfo SelectedMergeModule { get; set; }

        public override bool IsValid
        {
            get { return context.CanInportMergeModules; }
        }

        public Command AddMergeModulesCommand { get; private set; }

        public Command RemoveMergeModuleCommand { get; private set; }

        public void Activate()
        {
            // Only the first activation can open the file dialog; going Back and Next again does
            // not.
            if (isAlreadyActivated)
                return;

            isAlreadyActivated = true;
            // The dialog opens at once only when there is nothing to merge yet.
            if (!IsValid)
                AddMergeModules();
        }

        /// <summary>
        /// Adds the modules of the chosen files; the files that are no merge modules and the
        /// modules in the list already are named in one message.
        /// </summary>
        private void AddMergeModules()
        {
            var dialog = new OpenFileDialog { Filter = "Merge module (.msm)|*.msm", Multiselect = true };
            if (dialog.ShowDialog() != true)
                return;

            var modules = new List<MergeModuleInfo>();
            var errors = new List<string>();
            foreach (var fileName in dialog.FileNames)
            {
                try
                {
                    // A file that is no merge module gives an MsiException. Its message is kept
                    // and the other files are still read; other exceptions are not caught.
                    modules.Add(new MergeModuleInfo(fileName));
                }
                catch (MsiException e)
                {
                    errors.Add(e.Message);
                }
            }

            // The context returns messages for the modules it did not add; these join the file
            // errors.
            errors.AddRange(context.AddMergeModules(modules));
            // The wizard is refreshed even when some files failed, since others may have been
            // added.
            OnUpdateWizardParams();
            if (errors.Count > 0)
            {
                // All errors show in one window, one per line, sized 500 by 180.
                Helper.ShowWindowInformation(ResxTranslationProvider.TranslateFromResource("Error"), ResxTranslationProvider.TranslateFromResource("Close"), string.Join("\n", errors), 500, 180);
            }
        }

        private void RemoveMergeModule()
        {
            context.RemoveSelectedMergeModule(SelectedMergeModule);
            OnUpdateWizardParams();
        }
    }
}
