using System;
using System.Collections.Generic;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportFiles
{
    /// <summary>
    /// The import-files wizard: destination, files, settings and detected COM; Finish imports the
    /// files into the package (ImportFilesWizardContext.ImportFilesToMsi). A default directory,
    /// feature or component fixes that choice.
    /// </summary>
    public class ImportFilesWizard : WizardViewModelBase
    {
        private readonly ImportFilesWizardContext context;

        /// <summary>
        /// Made once and returned by every CreateSteps, so all steps share one context and keep
        /// their state.
        /// </summary>
        private readonly List<IWizardStepViewModel> steps;

        public ImportFilesWizard(Msi msi, string defaultDirectory, string defaultFeature, string defaultComponent)
        {
            WizardWindowTitle = ResxTranslationProvider.TranslateFromResource("AddFilesWindowTitle");
            context = new ImportFilesWizardContext(msi, defaultDirectory, defaultFeature, defaultComponent);
            // The order of this list is the order of the steps in the wizard.
            steps = new List<IWizardStepViewModel>
                {
                    new DestinationStep(context),
                    new SelectFilesStep(context),
                    new SettingsStep(context),
                    new DetectedComStep(context)
                };
        }

        public override Action DoOnFinalize
        {
            get { return context.ImportFilesToMsi; }
        }

        protected override bool CanFinalizeWizard
        {
            // Finish also needs files the context can import.
            get { return base.CanFinalizeWizard && context.CanImportFiles; }
        }

        protected override IEnumerable<IWizardStepViewModel> CreateSteps()
        {
            return steps;
        }

        protected override void OnDispose()
        {
            // Disposes the steps this wizard made.
            steps.ForEach(step => step.Dispose());
        }
    }
}
