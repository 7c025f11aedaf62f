using System;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core
{
    /// <summary>
    /// Base of a wizard step. The wizard sets WantsNextStep and WantsPrevStep, so that a step can
    /// move on by itself, and listens to UpdateWizardParams, which a step raises through
    /// OnUpdateWizardParams when its values change what the wizard offers.
    /// </summary>
    public abstract class WizardStepViewModelBase : ViewModelBase, IWizardStepViewModel
    {
        protected WizardStepViewModelBase()
        {
            CanCancel = true;
            CanGoBack = true;
            SkipOnBack = () => false;
            SkipOnForward = () => false;
        }

        public event System.EventHandler UpdateWizardParams;

        public string BusinessStepCaption { get; set; }

        public bool CanCancel { get; protected set; }

        public bool CanGoBack { get; protected set; }

        public abstract string DisplayName { get; }

        public string ErrorMessage { get; protected set; }

        public virtual bool IsValid
        {
            get { return true; }
        }

        public Action<IWizardStepViewModel, Exception> OnUnhandledException { get; set; }

        public Func<bool> SkipOnBack { get; protected set; }

        public Func<bool> SkipOnForward { get; protected set; }

        public virtual string StepHeader
        {
            get { return DisplayName; }
        }

        public Action WantsNextStep { get; set; }

        public Action WantsPrevStep { get; set; }

        public virtual void Reset()
        {
        }

        public virtual void ApplyOnFinalize()
        {
        }

        public virtual void StopWorking()
        {
        }

        public void Dispose()
        {
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }

        protected void OnUpdateWizardParams()
        {
            var handler = UpdateWizardParams;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
