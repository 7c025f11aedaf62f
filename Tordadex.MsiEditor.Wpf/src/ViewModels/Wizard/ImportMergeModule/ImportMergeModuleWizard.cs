using System;
using System.Collections.Generic;
using Tordadex.MsiEditor.MergeModules;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportMergeModule
{
    /// <summary>
    /// The merge module import, shown in WizardWindow: the settings (directory, feature,
    /// compression), then the modules; Finish merges them into the package.
    /// </summary>
    public class ImportMergeModuleWizard : WizardViewModelBase
    {
        private readonly ImportMergeModuleContext context;

        private readonly List<IWizardStepViewModel> steps;

        public ImportMergeModuleWizard(Msi msi, string defaultDirectory, string defaultFeature)
        {
            WizardWindowTitle = ResxTranslationProvider.TranslateFromResource("WizardMergeModuleTitle");
            // Modules are merged with External compression unless the settings step changes it.
            context = new ImportMergeModuleContext(msi, defaultDirectory, defaultFeature, MergeModuleCompressionType.External);
            // Made once; the settings step comes before the module list.
            steps = new List<IWizardStepViewModel> { new ImportSettingsStep(context), new SelectMergeModulesStep(context) };
        }

        public override Action DoOnFinalize
        {
            get { return context.ImportMergeModulesToMsi; }
        }

        protected override bool CanFinalizeWizard
        {
            // Finish also needs modules the context can merge.
            get { return base.CanFinalizeWizard && context.CanInportMergeModules; }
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
