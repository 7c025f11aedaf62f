namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core
{
    /// <summary>
    /// A step as the wizard's step list shows it: passed (Done, Failed when no longer valid) or
    /// the current one.
    /// </summary>
    public class WizardStepViemModelInfo
    {
        public WizardStepViemModelInfo(IWizardStepViewModel step, bool done, bool current)
        {
            Step = step;
            Done = done;
            Failed = done && !step.IsValid;
            Current = current;
        }

        public IWizardStepViewModel Step { get; private set; }

        public string DisplayName
        {
            get { return Step.DisplayName; }
        }

        public bool Done { get; private set; }

        public bool Failed { get; private set; }

        public bool Current { get; private set; }
    }
}
