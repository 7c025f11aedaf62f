/*
 * Runs a two-step wizard that imports registry entries into an MSI. Both steps share one
 * ImportRegFilesContext. The key-selection step fills the context's item collection, and the
 * settings step picks the target feature. The context's callbacks set this wizard's busy, progress
 * and cancel state. When the import is large, finishing asks for confirmation before running the
 * context's Finish and closing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using System.Linq;
using Tordadex.Common.Logging;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportRegFile
{
    public class ImportRegFileWizard : WizardViewModelBase
    {
        private readonly ImportRegFilesContext context;
        private readonly List<IWizardStepViewModel> curreantViewModels;

        public ImportRegFileWizard(Msi msi, string defaultFeature, string defaultComponent)
        {
            WizardWindowTitle = ResxTranslationProvider.TranslateFromResource("WizardRegFileTitle");
            // The context gets the wizard's own busy, progress and cancel setters, so steps that
            // hold only the context can update the wizard UI while files are parsed.
            context = new ImportRegFilesContext(msi, defaultFeature, defaultComponent)
            {
                SetIsBusyAction = SetIsBusyValue,
                SetIsVisibleCancelAtProgressAction = SetIsVisibleCancelAtProgress,
                SetProgressMessageAction = SetProgressMessage,
                SetCancelProgressAction = SetCancelProgressAction
            };
            // The order of this list is the step order: keys first, settings second. CreateSteps
            // returns this same list, and OnDispose disposes it.
            curreantViewModels = new List<IWizardStepViewModel>
                {
                    new SelectRegKeysStep(context),
                    new ImportSettingsReg(context)
                };
        }

        public override string CurrentScenarioHeader
        {
            get
            {
                if (CurrentStep == null)
                {
                    return string.Empty;
                }

                return CurrentStep.StepHeader;
            }
        }

        public override Action DoOnFinalize
        {
            get
            {
                return context.Finish;
            }
        }

        protected override bool CanFinalizeWizard
        {
            get
            {
                // Finishing needs both the base conditions and the context reporting that its
                // registry values can be saved.
                return base.CanFinalizeWizard && context.CanSaveRegValuesToMsi;
            }
        }

        public override void SetOnAfterFinishAction(Action action)
        {
            context.Model.SetDoOnFinishAction(action);
        }

        protected override IEnumerable<IWizardStepViewModel> CreateSteps()
        {
            return curreantViewModels;
        }

        protected override void FinalizeWizard()
        {
            if (SendWarningMessage())
            {
                if (DoOnFinalize != null)
                {
                    DoOnFinalize();
                }

                OnRequestClose();
                OnFinish(this);

                // With no current step, CurrentScenarioHeader returns an empty string.
                CurrentStep = null;
            }
        }

        protected override void OnDispose()
        {
            // Steps are disposed first, so they drop their subscriptions to the context's
            // collection and the MSI's lookup maps before the context itself is disposed.
            foreach (var viewModel in curreantViewModels)
            {
                viewModel.Dispose();
            }

            context.Dispose();
            base.OnDispose();
        }

        private bool SendWarningMessage()
        {
            // Fewer than 5000 entries proceed without asking. For example, 4999 returns true at
            // once, while 5000 shows a Yes/No box and only Yes continues.
            if (context.RegItemsCollection.Count < 5000)
            {
                return true;
            }
            var msg = string.Format("Import of {0} registry entries will take 5 min or more. Do you want to continue?", context.RegItemsCollection.Count);

            var result = System.Windows.Forms.MessageBox.Show(msg, "Information", MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                return true;
            }
            return false;
        }
    }
}
